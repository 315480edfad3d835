/*
 * Shows a limited-time offer as a popup and runs its purchase. Open creates the popup from the
 * resource cache and opens it through the popup service. It then assigns the offer and calls init,
 * which resolves the linked in-app purchase, fills the price and discount labels, builds fly-up
 * icons and text from the purchase contents, and lays out the popup according to the offer's
 * Config string. OnPurchaseClicked disables the buy button and starts the store purchase. On
 * success, ltoPurchaseComplete pays out each grant, and ShowFlyupText plays the fly-up and closes
 * the popup, sometimes after opening a hero reveal. Update refreshes the countdown every half
 * second.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LtoPopup : PopupBehavior {
	
    public tk2dTextMesh ExpiryText;
	public tk2dTextMesh TitleText;
	public tk2dTextMesh BannerText;
	public tk2dTextMesh OldPrice;
	public tk2dTextMesh PurchaseValueText;
    public tk2dTextMesh DiscountPercentageText;
    public tk2dTextMesh UsuallyText;
    /// <summary>
    /// Markup prefix put before the expiry label in Update for every Config except runtime_sale;
    /// the flashsale layout switches it to white.
    /// </summary>
    public string ExpiryColor = "<black>";
    
 
    /// <summary>
    /// Offer shown by this popup. Open sets it before calling init, and init, Update and the
    /// purchase path all read it, so it must be set before any of them run.
    /// </summary>
    private LimitedTimeOfferComponent lto = null;
    /// <summary>
    /// Resolved in init from the offer's LinkedIap template. Its Contents drive both the popup
    /// layout and the grants paid out after purchase.
    /// </summary>
    private InAppPurchaseComponent iap = null;
    /// <summary>
    /// Seconds left until Update next rewrites the expiry text. It starts at zero, so the first
    /// frame refreshes at once.
    /// </summary>
    private double m_updateCooldown = 0;

    public GameObject BuyButton;
    public GameObject LtoBackground;
    public tk2dSprite SaleSticker;
    public List<GameObject> BundleAmounts;
    public tk2dTextMesh ExtraText;
    public GameObject EventPowerup;

    /// <summary>
    /// Sum of premium gem quantities seen while building fly-ups, read by the newbuyer banner. For
    /// bundles it only grows inside the icon fetch callbacks, not during the loop itself.
    /// </summary>
    public int premiumCurrency = 0;    
    /// <summary>
    /// Fly-up labels such as "+1,500" ("N0" adds thousands separators). Each label is added
    /// together with its icon, into FlyupIcons for bundles or FlyupIconStrings for a single grant.
    /// ShowFlyupText picks the icon list by whether FlyupIcons is null.
    /// </summary>
    protected List<string> FlyUpText = null;
    protected List<string> FlyupIconStrings = null;
    protected List<GameObject> FlyupIcons = null;
    /// <summary>
    /// Card preview objects created for multi-card grants. OnCloseClicked destroys them after a
    /// delay.
    /// </summary>
    protected List<GameObject> CleanupAssets = new List<GameObject>();
    /// <summary>
    /// Bundle grants without a template id, or with a counter or ticker type. init collects them
    /// here instead of building icons for them.
    /// </summary>
    protected List<Grant> ExtraGrants = null;
    /// <summary>
    /// Passed to each Grant.DoGrant after a successful purchase. ShowFlyupText checks its
    /// cardEntities list to decide whether to open a hero reveal.
    /// </summary>
    protected Dictionary<string, object> m_extraData;

    public List<GameObject> BundleContents;
    public List<tk2dTextMesh> BundleLabels;
    public List<GameObject> BundleChicletBGs;
    public List<GameObject> BundleChicletRims;

    
    public override string PopupName { get { return "LtoPopup"; } }

    /// <summary>
    /// Requires lto to be set. FlyUpText and premiumCurrency are built before the Config switch,
    /// because the switch reads premiumCurrency for the newbuyer banner and may hide or move
    /// widgets filled earlier.
    /// </summary>
    public void init() {
        GameObject iapPackage = ServiceLocator.EntityTemplates.getEntityTemplateByName(lto.LinkedIap);
        iap = iapPackage.GetComponent<InAppPurchaseComponent>();
        // Counts each opening of this offer's popup when the offer names a counter.
        if (!string.IsNullOrEmpty(lto.PopupCounterGrant))
        {
            GameState.Player.incrementCounter(lto.PopupCounterGrant);
        }

        DiscountPercentageText.text = HB.LocWithParams("lto_popup_discount_off", 
                "General", 
                Hash.Create("amount", lto.DiscountPercentage.ToString()));
        DiscountPercentageText.Commit();
        
        string offerUsualPrice = lto.GetOfferUsualPrice(iap);

        // An empty usual price hides the old-price label instead of showing it blank.
        if (String.IsNullOrEmpty(offerUsualPrice))
        {
            OldPrice.gameObject.SetActive(false);
        }
        else 
        {
            OldPrice.text = HB.LocWithParams("lto_popup_offer_usually_label", "General", Hash.Create("price", offerUsualPrice));
            OldPrice.Commit();
        }

        PurchaseValueText.text = iap.FormattedPrice;
        PurchaseValueText.Commit();

        string bgArtSpriteName = lto.SurfacingSpriteNames["town_popup"];
        // The offer's town_popup art is used as the background only if the background sprite's own
        // collection contains it; a lookup result of -1 means the name is missing.
        if (LtoBackground.GetComponent<tk2dSprite>().Collection.GetSpriteIdByName(bgArtSpriteName) != -1)
        {
            LtoBackground.SetActive(true);
            LtoBackground.GetComponent<tk2dSprite>().SetSprite(bgArtSpriteName);
        }
        else
        {
            LtoBackground.SetActive(false);
            // Otherwise, in the town scene only, the art is built from the event's promo bundle.
            // It goes at the background's position on the popup's layer, so it renders alongside
            // the popup.
            if (ServiceLocator.SceneManager.ActiveScene == "TownScene")
            {
                GameObject ltoBundle = GameState.CrossSceneState.EventPromoBundles[lto.Event].CreateObject(bgArtSpriteName);
                gameObject.AddChild(ltoBundle);
                ltoBundle.layer = gameObject.layer;
                ltoBundle.transform.localPosition = LtoBackground.transform.localPosition;
            }

        }

        FlyUpText = new List<string>();

        // More than one grant takes the bundle path, which builds icon GameObjects. A single grant
        // only records its icon sprite name.
        if (iap.Contents.Count > 1)
        { // bundle
            FlyupIcons = new List<GameObject>();
            ExtraGrants = new List<Grant>();

            int index = 0;
            foreach (Grant grant in iap.Contents) {
                // Per-iteration local, replaced below by the converted grant for event runes. The
                // fetch callback captures this variable, so each callback sees its own grant.
                Grant currentGrant = grant;

                // Event rune grants are turned into resource grants, so they pass the filter below
                // and get a resource icon.
                if (currentGrant.GrantType == "EventRuneGrant") {
                    currentGrant = Grant.CreateFromData(EventRuneGrant.ConvertToResourceGrant(grant));
                }

                // we only want resource grants and card grants on the popup
                if(!string.IsNullOrEmpty(currentGrant.EntityTemplateId) && 
                    !currentGrant.GrantType.Contains("Counter") && 
                    !currentGrant.GrantType.Contains("Ticker")) {
                    
                    string grantEntityId = currentGrant.EntityTemplateId;
                    GameObject grantEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(grantEntityId);

                    // Amount labels fill the BundleAmounts slots in grant order, and grants past
                    // the last slot get no label. Premium gems show a bare number, such as "500";
                    // other items get an x, such as "3x".
                    if(index < BundleAmounts.Count) {
                        BundleAmounts[index].GetComponent<tk2dTextMesh>().text = currentGrant.Quantity.ToString("N0") + (grantEntityId=="e_resource_premiumgem" ? "" : "x");
                        BundleAmounts[index].GetComponent<tk2dTextMesh>().Commit();
                        index++;
                    }
                    
                    if (currentGrant.GrantType != "CardGrant"){ //Exclude card grants
                        string spriteName = grantEntity.GetComponent<IconComponent>().Default;
                        // Rune sprites are looked up in the CardPackRareSprite prefab's
                        // collection. If found, the icon is added at once and continue skips the
                        // fetch and the gem tally. If not, the temporary object is destroyed and
                        // the normal fetch runs.
                        if (spriteName.Contains("Rune"))
                        {
                            GameObject flyupIcon = ServiceLocator.ResourceCache.Create("CardPackRareSprite");
                            if (flyupIcon.GetComponent<tk2dSprite>().Collection.GetSpriteIdByName(spriteName) != -1)
                            {
                                flyupIcon.GetComponent<tk2dSprite>().SetSprite(spriteName);
                                FlyupIcons.Add(flyupIcon);
                                FlyUpText.Add("+" + currentGrant.Quantity.ToString("N0"));
                                continue;
                            }
                            else
                            {
                                Destroy(flyupIcon);
                            }
                        }

                        // Icon and label are appended in the same callback, so FlyupIcons and
                        // FlyUpText stay the same length. Their order follows when each callback
                        // runs.
                        ServiceLocator.ResourceCache.FetchIconComponentAsset(spriteName, gameObject, delegate (GameObject flyupIcon) {
                            FlyupIcons.Add(flyupIcon);
                            FlyUpText.Add("+" + currentGrant.Quantity.ToString("N0"));

                            if (grantEntityId == "e_resource_premiumgem")
                            {
                                premiumCurrency += (int)currentGrant.Quantity;
                            }
                        });
                    }

                    else if (currentGrant.Quantity > 1)
                    { //For card grants with more than one (in Flash Sale) Try using card preview chiclet to show preview instead
                        FlyUpText.Add("+" + currentGrant.Quantity.ToString("N0"));
                        // The preview's Chiclet child is used as the fly-up icon. The whole
                        // preview object goes into CleanupAssets so it can be destroyed on close.
                        GameObject chicletPreview = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
                        chicletPreview.GetComponent<CardPreviewChiclet>().ShowStats = false;
                        chicletPreview.GetComponent<CardPreviewChiclet>().LoadChiclet(currentGrant.EntityTemplateId, delegate () { });
                        FlyupIcons.Add(chicletPreview.GetComponent<CardPreviewChiclet>().Chiclet);
                        CleanupAssets.Add(chicletPreview);
                    }

                } else {
                    // Not displayed as icons or amounts.
                    ExtraGrants.Add(currentGrant);
                }
            }
        }
        else
        {
            // Single-grant offers keep only a sprite name, and FlyupIcons stays null, which steers
            // ShowFlyupText to FlyupIconStrings.
            Grant currentGrant = iap.Contents[0];
            FlyupIconStrings = new List<string>();
            
            GameObject grantEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentGrant.EntityTemplateId);
            FlyupIconStrings.Add(grantEntity.GetComponent<IconComponent>().Default);
            FlyUpText.Add("+" + currentGrant.Quantity.ToString("N0"));

            if (currentGrant.EntityTemplateId == "e_resource_premiumgem")
            {
                premiumCurrency += (int)currentGrant.Quantity;
            }
        }
        
        // Config picks a fixed layout. Values not listed keep the prefab's positions and texts.
        switch (lto.Config) {
            case "newbuyer": { //For new buyer sale
                    LtoBackground.transform.setLocalY(-35);
                    SaleSticker.transform.localPosition = new Vector3(-128, -16, -5);

                    // Hides the parent of the amount labels, so newbuyer offers show no per-item
                    // amounts.
                    BundleAmounts[0].transform.parent.gameObject.SetActive(false);
                    TitleText.text = HB.LocWithParams("lto_popup_title", "General", Hash.Create("amount", lto.DiscountPercentage.ToString()));

                    // Example: 1,200 gems at the store's formatted price fill "amount" with
                    // "1,200" and "price" with that price string.
                    Dictionary<string, string> locArgs = Hash.Create("amount", premiumCurrency.ToString("N0"), "price", iap.FormattedPrice);
                    BannerText.text = HB.LocWithParams("lto_popup_banner_for_only", "General", locArgs);
                }
                break;
            case "starter": { //For starter pack
                    LtoBackground.transform.setLocalY(5);
                    SaleSticker.transform.localPosition = new Vector3(-240, 16, -5);

                    // Positions the first four amount labels, so the starter and bundle layouts
                    // need at least four BundleAmounts entries.
                    BundleAmounts[0].transform.localPosition = new Vector3(0, 0, -1);
                    BundleAmounts[1].transform.localPosition = new Vector3(120, -108, -1);
                    BundleAmounts[2].transform.localPosition = new Vector3(120, 0, -1);
                    BundleAmounts[3].transform.localPosition = new Vector3(30, -108, -1);

                    TitleText.text = HB.Loc("starter_pack_bang", "General");
                    BannerText.text = HB.Loc("starter_pack_desc", "General");
                    ExtraText.text = HB.Loc("starter_pack_owlbear", "General");
                    ExtraText.Commit();
                }
                break;
            case "bundle":
            case "eventbundle": { //For weekly/event bundles 
                    LtoBackground.transform.setLocalY(25);
                    SaleSticker.transform.localPosition = new Vector3(-220, -56, -5);

                    BundleAmounts[0].transform.localPosition = new Vector3(0, -64, -1);
                    BundleAmounts[1].transform.localPosition = new Vector3(126, -88, -1);
                    BundleAmounts[2].transform.localPosition = new Vector3(36, 12, -1);
                    BundleAmounts[3].transform.localPosition = new Vector3(126, 12, -1);

                    TitleText.text = HB.Loc("lto_bundle_sale", "General");
                    BannerText.text = HB.Loc("lto_bundle_week", "General");
                }
                break;
            case "flashsale": { //For Flash Sale popup
                    // Flash sale hides this offer's own amounts, old price and buy button. It
                    // instead adds one LtoFlashSaleItem for every flashsale offer the manager
                    // returns.
                    BundleAmounts[0].transform.parent.gameObject.SetActive(false);
                    OldPrice.gameObject.SetActive(false);
                    BuyButton.SetActive(false);
                    LtoBackground.GetComponent<tk2dSprite>().SetSprite("bg_popup_sale");
                    LtoBackground.transform.setLocalY(-29);

                    SaleSticker.transform.localPosition = new Vector3(-216, 154, -5);
                    TitleText.text = HB.Loc("lto_flash_sale_title", "General");
                    BannerText.text = HB.Loc("lto_flash_sale_banner", "General");
                    ExpiryText.transform.setLocalY(108);
                    ExpiryColor = "<white>";
                    

                    List<LimitedTimeOfferComponent> checkLtos = ServiceLocator.LtoManager.GetLtosByConfig("flashsale");

                    for (int i = 0; i < checkLtos.Count; i++)
                    {
                        LimitedTimeOfferComponent currentLto = checkLtos[i];
                        
                        GameObject child = ServiceLocator.ResourceCache.Create("LtoFlashSaleItem");
                        child.GetComponent<LtoFlashSaleItem>().SetLto(currentLto);


                        child.transform.parent = LtoBackground.transform;
                        child.SetLayerRecursively(gameObject.layer);
                        // Items sit 250 units apart around x = 0: for three offers, indices 0, 1
                        // and 2 land at -250, 0 and 250.
                        child.transform.localPosition = new Vector3((i-1)*250, -40, -10);


                    }

                    ServiceLocator.SoundManager.PlayClip("UI_select_ability_01");
                }
                break;
            case "runtime_sale":
                // Title and description come straight from the offer's fields rather than
                // localization keys, and both price labels are restyled.
                TitleText.text = lto.ltoName;
                BannerText.text = lto.ltoDesc;

                OldPrice.transform.localPosition = new Vector3(30, -170, -10);
                OldPrice.color = new Color(1,1,1);
                OldPrice.Outline = true;
                OldPrice.effectStrength = 1.0f;
                OldPrice.text = lto.GetOfferUsualPrice(iap);
                PurchaseValueText.FontName = OldPrice.FontName = "Flavored2-Font";
                OldPrice.FontSize = 28;
                OldPrice.Commit();

                UsuallyText.gameObject.SetActive(true);
                PurchaseValueText.transform.setLocalY(0);
                PurchaseValueText.FontSize = 36;
                PurchaseValueText.Shadow = false;
                PurchaseValueText.Outline = true;
                PurchaseValueText.effectStrength = 1.0f;
                PurchaseValueText.Commit();

                ExpiryText.transform.setLocalY(-128f);
                ExpiryText.FontSize = 23;

                SaleSticker.transform.localPosition = new Vector3(-248, 42, -5);

                // Only resource and card grants are listed, in content order.
                List<Grant> displayGrants = iap.Contents.FindAll(x => x.GrantType == "ResourceGrant" || x.GrantType == "CardGrant");

                int grantCount = displayGrants.Count;
                // Icons shrink as the list grows. One or two grants use 0.5, three use 0.40, and
                // four use 0.35.
                float iconScale = (grantCount < 3) ? 0.5f : (0.55f - grantCount * 0.05f);

                // Walks four fixed slots and hides those past grantCount. BundleContents,
                // BundleLabels, BundleChicletBGs, BundleChicletRims and BundleAmounts each need at
                // least four entries.
                for (int i = 0; i < 4; ++i) {
                    GameObject bg = BundleContents[i];
                    BundleAmounts[i].SetActive(false);
                    if (i < grantCount) {          
                        Grant currentGrant = displayGrants[i];
                        GameObject grantEntity = ServiceLocator.EntityTemplates.getEntityTemplateByName(currentGrant.EntityTemplateId);
                        bg.SetActive(true);
                        // The background width follows the count; for example, three grants use
                        // LineitemBGShort3.
                        bg.GetComponent<tk2dSprite>().SetSprite("LineitemBGShort" + grantCount.ToString());
                        // Rows start at grantCount*10+20 and step down by 150*i/grantCount, using
                        // integer division. Three grants give y = 50, 0, -50, four give 60, 23,
                        // -15, -52, and a single grant sits at 5.
                        float y = grantCount > 1 ? (grantCount * 10 + 20 - 150 * i / grantCount) : 5.0f;
                        bg.transform.setLocalY(y);
                        tk2dTextMesh label = BundleLabels[i];
                        label.text = currentGrant.Quantity+"x "+grantEntity.GetFriendlyName();
                        label.Commit();
                        // Entities with an animation get a quarter-scale chiclet on an affinity
                        // backdrop with a rarity rim. Otherwise the Icon100 sprite, or Default
                        // when Icon100 is empty, is attached at the same offset and scaled by
                        // iconScale.
                        if (grantEntity.HasComponent<AnimationComponent>()) {
                            GameObject portraitBG = BundleChicletBGs[i];
                            GameObject rarityRim = BundleChicletRims[i];
                            portraitBG.SetActive(true);
                            rarityRim.SetActive(true);
                            // Read before the callback so the callback can pick the backdrop and
                            // rim sprites from it.
                            StatisticsComponent sc = grantEntity.GetComponent<StatisticsComponent>();
                            grantEntity.GetComponent<AnimationComponent>().createChiclet(delegate(GameObject chiclet, AnimationComponent ac){
                                chiclet.layer = gameObject.layer;
                                chiclet.transform.parent = bg.transform;
                                chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleY = chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleX = 0.25f;
                                chiclet.GetComponent<tk2dSprite>().MakePixelPerfect();
                                chiclet.transform.localPosition = new Vector3(-88, 0, -1);
                                portraitBG.GetComponent<tk2dSprite>().SetSprite(sc.Affinity);
                                rarityRim.GetComponent<tk2dSprite>().SetSprite("ChickletRim_"+sc.RarityNameInternal);
                            });
                        } else if (grantEntity.HasComponent<IconComponent>()) {
                            var icon = grantEntity.GetComponent<IconComponent>();
                            string spriteName = string.IsNullOrEmpty(icon.Icon100) ? icon.Default : icon.Icon100;

                            ServiceLocator.ResourceCache.FetchIconComponentAsset(spriteName, gameObject, delegate(GameObject go){
                                bg.AddChild(go);
                                go.transform.localPosition = new Vector3(-88, 0, -1);
                                go.GetComponent<tk2dSprite>().scale = Vector3.one*iconScale;
                            });
                        }
                    } else {
                        bg.SetActive(false);
                    }
                }
            break;
            default:
                break;
        }

        // Runs after the switch, so an eventbundle keeps the shared bundle layout but overrides
        // the sticker position and banner. The banner key is lto_popup_banner_ followed by the
        // lowercased AssetBundle name.
        if (lto.Config == "eventbundle") {
            SaleSticker.transform.localPosition = new Vector3(-240, 64, -5);
            string bannerName = "lto_popup_banner_" + lto.AssetBundle.ToLower();
            BannerText.text = HB.Loc(bannerName, "General");
            EventPowerup.SetActive(true);
        }

        // Title and banner are committed once here for every layout; the cases above only set
        // their text.
        TitleText.Commit();
        BannerText.Commit();
    }

    /// <summary>
    /// Opens the popup before assigning lto and calling init, so init runs on a popup that is
    /// already open.
    /// </summary>
    public static LtoPopup Open(LimitedTimeOfferComponent lto) {
	
        GameObject popupPrefab = ServiceLocator.ResourceCache.Create("LtoPopup");

        LtoPopup pb = popupPrefab.GetComponent<LtoPopup>();
        ServiceLocator.Popups.OpenPopup(pb);
        pb.lto = lto;	
		pb.init();

        GameLog.info("#LtoBackend : LimitedTimeOfferPopup::Open : ltoId = " + lto.GetEntityTemplateId());
        return pb;
    }

    /// <summary>
    /// Destroys fly-up icons and chiclet previews after 4 seconds. ShowFlyupText closes the popup
    /// right after starting a fly-up, so the delay keeps those objects alive while it shows.
    /// </summary>
    public void OnCloseClicked()
    {
        if (FlyupIcons != null) {
            foreach (GameObject icon in FlyupIcons){
                Destroy(icon, 4.0f);
            }
        }
        foreach (GameObject asset in CleanupAssets) {
            Destroy(asset, 4.0f);
        }        
        Close();
        CleanUp();
    }

    /// <summary>
    /// For each card grant, creates one card entity per unit of quantity from the purchase's card
    /// template. Their ids go to the store under cardEntityIds, while the objects stay in
    /// m_extraData for DoGrant and the hero reveal. overrideSku reports the purchase under the
    /// offer's id.
    /// </summary>
    public void OnPurchaseClicked()
    {
        List<Grant> grants = iap.Contents;
        m_extraData = new Dictionary<string, object>();
        m_extraData["cardEntityIds"] = new List<string>(); //Create list of card entity ids, needed for the hero reveal popup
        Dictionary<string, object> IapExtraData = new Dictionary<string, object>();
        // Create fake card entities, once purchase complete populate them in IapManager.CompletePurchase
        m_extraData = new Dictionary<string, object>();
        IapExtraData["overrideSku"] = lto.GetEntityTemplateId();

        GameObject buyButton = PurchaseValueText.transform.parent.gameObject;
        buyButton.GetComponent<tk2dButton>().enabled = false; //Disable button to prevent multiple IAP
        buyButton.GetComponent<tk2dSprite>().LightGrayOut();

        foreach (Grant grant in grants) {
            if (grant.GrantType == "CardGrant") { //Support if bundle has a Card Grant
                if (!m_extraData.ContainsKey("cardEntities")) {
                    m_extraData["cardEntities"] = new List<GameObject>();
                    IapExtraData["cardEntityIds"] = new List<string>();
                }

                for (int i = 0; i < grant.Quantity; i++) {
                    GameObject card = ServiceLocator.EntityTemplates.createEntityByName(iap.CardGrantTemplateId);
                    (IapExtraData["cardEntityIds"] as List<string>).Add(card.GetEntityId());
                    (m_extraData["cardEntities"] as List<GameObject>).Add(card);
                }
            }
        }        
        
        // ltoPurchaseComplete receives the store result.
        ServiceLocator.IAP.BeginPurchase(iap, ltoPurchaseComplete, IapExtraData); 
    }
    
    void ltoPurchaseComplete(IAPResult result) { 
        // Only a successful result pays out every grant, shows the fly-up and notifies the offer
        // manager.
        if (result.Successful && iap != null)
        {
            ServiceLocator.Stats.Count("LtoPopup.IAPSuccess", iap.GetEntityTemplateId());
            foreach (Grant g in iap.Contents){
                g.DoGrant(m_extraData, "LTO"); 
            }
            ShowFlyupText();
            ServiceLocator.LtoManager.ltoPurchased();            
        }           
    }

    /// <summary>
    /// Starts the fly-up at screen centre, using icon objects for bundles or sprite names for
    /// single grants, and replays the purchase stinger from a stopped state.
    /// </summary>
    public void ShowFlyupText()
    {
        if (FlyupIcons != null)
        {
            FlyupStatusText.MultiShow(FlyUpText, FlyupIcons, new Vector3(GameConstants.SCREEN_CENTER, GameConstants.SCREEN_CENTERY, -1500));
        }
        else
        {
            FlyupStatusText.MultiShow(FlyUpText, FlyupIconStrings, new Vector3(GameConstants.SCREEN_CENTER, GameConstants.SCREEN_CENTERY, -1500));
        }

        ServiceLocator.SoundManager.StopClip("HB Store Purchase Stinger");
        ServiceLocator.SoundManager.PlayClip("HB Store Purchase Stinger");

        if (m_extraData != null && m_extraData.ContainsKey("cardEntities")) { //Open hero reveal popup for single card purchases
            List<GameObject> cardEntities = m_extraData["cardEntities"] as List<GameObject>;
            
            // Exactly one purchased card opens its hero reveal after a delay of FlyupIcons.Count -
            // 1, for example 2 with three icons, and then closes. Several cards or none close at
            // once.
            if (cardEntities.Count == 1) {
                GameObject cardEntity = cardEntities[0];
                this.SetTimeout(FlyupIcons.Count-1, () => {
                    HeroRevealPopup.Open(cardEntity);
                    OnCloseClicked();
                });                
            } else {
                OnCloseClicked();
            }
        } else {
            OnCloseClicked();
        }
    }

    public override void HandleEscapeIntent()
    {
        OnCloseClicked();
    }

    /// <summary>
    /// Refreshes the countdown at most every 0.5 seconds: the cooldown falls by frame time, and
    /// once it is at or below zero the text is rebuilt and the cooldown reset. Runtime sales use a
    /// fixed black prefix and a different last FormatTime flag; other configs use ExpiryColor. An
    /// expired offer clears the text.
    /// </summary>
    public void Update() {
        
        if (m_updateCooldown > 0) { 
            m_updateCooldown -= Time.deltaTime;
        }
        if (m_updateCooldown <= 0) {
            double offerRemainingInSec = ServiceLocator.LtoExpiryObserver.LtoAvailableUntil(lto);

            if (offerRemainingInSec > 0)
            {
                if (lto.Config == "runtime_sale") {
                    ExpiryText.GetComponent<tk2dTextMesh>().text = "<black>"+HB.LocWithParams("lto_runs_out", "General", Hash.Create("time", Util.FormatTime(offerRemainingInSec, true, false)));
                    ExpiryText.GetComponent<tk2dTextMesh>().Commit();
                } else {
                    ExpiryText.text = ExpiryColor + HB.LocWithParams("lto_popup_offer_expires_label", "General", Hash.Create("time", Util.FormatTime(offerRemainingInSec, true, true)));
                }
            }
            else
            {
                ExpiryText.text = string.Empty;
            }            
            
            ExpiryText.Commit();            
            m_updateCooldown = 0.5d;
        }
    }
}
