/*
 * Shows an event's rules. Start loads the event's EventsComponent into ec, builds the rules
 * backing from the promo bundle, and fills each rule, tip and tag text only when its localisation
 * key exists, so a label with no key keeps its prefab text. For generic events it also shows prize
 * previews from the first leaderboard reward, a sample hero from the primary card pack, and,
 * unless the subtype is "portal", a sample gear icon from the primary gear pack. These assets
 * arrive through callbacks, and each callback checks whether the popup has been destroyed: if so
 * it discards the asset, and if not it parents the asset to the popup at a fixed position. The
 * hero passes from CharLoaded through a zero-delay timeout to AlignHero1ToContainer, which scales
 * and places the rig.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventRulesPopup : PopupBehavior
{
    private const int MAX_WIDTH = 200;
    private const int MAX_HEIGHT = 160;

    public string EventName;
    public GameObject TitleText;
    public GameObject BackingContainerGO;
    private CompositeBundle EventPromoBundle;
    public GameObject RewardSplash1;
    public GameObject RewardSplash2;
    public tk2dTextMesh LeftHeader;
    public tk2dTextMesh MidHeader;
    public tk2dTextMesh RightHeader;
    public tk2dTextMesh LeftTopRow;
    public tk2dTextMesh MidTopRow;
    public tk2dTextMesh RightTopRow;
    public tk2dTextMesh LeftBottomRow;
    public tk2dTextMesh MidBottomRow;
    public tk2dTextMesh RightBottomRow;
    public tk2dTextMesh TipText;
    /// <summary>
    /// Set in Start and read by every loading and alignment method below, so those methods rely on
    /// Start having run first.
    /// </summary>
    private EventsComponent ec;

    public GameObject HeroEntity1;
    public GameObject HeroChicletEntity1;
    public GameObject HeroChicletEntity2;
    public GameObject HeroChicletQuantity1;
    public GameObject HeroChicletQuantity2;

    public AnimationComponent Rig1;
    public GameObject GearIcon;

    void Start()
    {
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(EventName, false);

        ec = template.GetComponent<EventsComponent>();
        

        // The bundle is looked up by the template id, and the backing name is the part of
        // EventRulesBacking after its first colon, e.g. "bundle:RulesBacking" gives
        // "RulesBacking". A value with no colon makes index 1 out of range.
        GameObject backingGo = GameState.CrossSceneState.EventPromoBundles[ec.GetEntityTemplateId()].CreateObject(ec.EventRulesBacking.Split(':')[1], false);
        BackingContainerGO.AddChild(backingGo);
        backingGo.transform.localPosition = Vector3.zero;
        BackingContainerGO.SetLayerRecursively(GameConstants.DIALOG_2_LAYER);

        TitleText.GetComponent<tk2dTextMesh>().text = HB.Loc(ec.LocPrefix + "_rules_header", "Events");
        TitleText.GetComponent<tk2dTextMesh>().Commit();

        if (HB.HasKey(ec.LocPrefix + "_rules_rule1_title", "Events")) { LeftHeader.text = HB.Loc(ec.LocPrefix + "_rules_rule1_title", "Events"); LeftHeader.Commit(); }
        if (HB.HasKey(ec.LocPrefix + "_rules_rule2_title", "Events")) { MidHeader.text = HB.Loc(ec.LocPrefix + "_rules_rule2_title", "Events"); MidHeader.Commit(); }
        if (HB.HasKey(ec.LocPrefix + "_rules_rule3_title", "Events")) { RightHeader.text = HB.Loc(ec.LocPrefix + "_rules_rule3_title", "Events"); RightHeader.Commit(); }

        if (HB.HasKey(ec.LocPrefix + "_rules_rule1_sub", "Events")) { LeftTopRow.text = HB.Loc(ec.LocPrefix + "_rules_rule1_sub", "Events"); LeftTopRow.Commit(); }
        if (HB.HasKey(ec.LocPrefix + "_rules_rule2_sub", "Events")) { MidTopRow.text = HB.Loc(ec.LocPrefix + "_rules_rule2_sub", "Events"); MidTopRow.Commit(); }
        if (HB.HasKey(ec.LocPrefix + "_rules_rule3_sub", "Events")) { RightTopRow.text = HB.Loc(ec.LocPrefix + "_rules_rule3_sub", "Events"); RightTopRow.Commit(); }

        if (HB.HasKey(ec.LocPrefix + "_rules_tips_sub1", "Events")) { LeftBottomRow.text = HB.Loc(ec.LocPrefix + "_rules_tips_sub1", "Events"); LeftBottomRow.Commit(); }
        if (HB.HasKey(ec.LocPrefix + "_rules_tips_sub2", "Events")) { MidBottomRow.text = HB.Loc(ec.LocPrefix + "_rules_tips_sub2", "Events"); MidBottomRow.Commit(); }
        // Only the third tip takes parameters. For pvp events "amount" is megaBattleCost formatted
        // with group separators and no decimals, e.g. 25000 becomes "25,000" in an English
        // culture. Other event types pass an empty dictionary.
        if (HB.HasKey(ec.LocPrefix + "_rules_tips_sub3", "Events")) 
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            if (ec.EventType == "pvp")
            {
                paramDict["amount"] = ServiceLocator.GameTuningManager.megaBattleCost.ToString("N0");
            }
            RightBottomRow.text = HB.LocWithParams(ec.LocPrefix + "_rules_tips_sub3", "Events", paramDict);
            RightBottomRow.Commit(); 
        }

        if (HB.HasKey(ec.LocPrefix + "_rules_tips_title", "Events")) { TipText.text = HB.Loc(ec.LocPrefix + "_rules_tips_title", "Events"); TipText.Commit(); }
        // The reward tags are set only when their keys exist, so each splash otherwise keeps what
        // the prefab holds.
        if (HB.HasKey(ec.LocPrefix + "_rules_rule3_tag1", "Events")) { RewardSplash1.Loc(ec.LocPrefix+"_rules_rule3_tag1", "Events"); }
        if (HB.HasKey(ec.LocPrefix + "_rules_rule3_tag2", "Events")) { RewardSplash2.Loc(ec.LocPrefix+"_rules_rule3_tag2", "Events"); }

        // Only generic events load the reward previews, the sample hero and, outside portal
        // events, the gear icon.
        if (ec.IsGeneric)
        {
            LoadRewardImages();
            LoadSampleHeroImages();
            if (ec.EventSubType!="portal")
                SetupExampleGear();
        }
    }

    /// <summary>
    /// Follows ec.PrimaryGearPack to its GearPackComponent and its flagship gear. It stops without
    /// showing anything if the pack name is null, the component is missing or the gear id is empty.
    /// </summary>
    public virtual void SetupExampleGear()
    {
        if (ec.PrimaryGearPack != null)
        {
            GameObject gearPackTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.PrimaryGearPack, false);
            GearPackComponent pack = gearPackTemplate.GetComponent<GearPackComponent>();

            if (pack != null)
            {
                string gearId = pack.GetFlagshipGear();
                if (!string.IsNullOrEmpty(gearId))
                {
                    SetupGear(gearId);
                }
            }
        }
    }

    /// <summary>
    /// Takes the icon asset name from the gear template's IconComponent and requests it, passing a
    /// null parent; the fetched icon is handled in OnGearIconFetched.
    /// </summary>
    public virtual void SetupGear(string gearId)
    {
        GameObject gearTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(gearId, false);
        string iconAssetName = gearTemplate.GetComponent<IconComponent>().Default;
        ServiceLocator.ResourceCache.FetchIconComponentAsset(iconAssetName, null, OnGearIconFetched);
    }

    /// <summary>
    /// The "this != null" test uses Unity's object equality, which is false once the popup has been
    /// destroyed. In that case the fetched icon is destroyed instead of being attached to a dead
    /// object.
    /// </summary>
    protected void OnGearIconFetched(GameObject icon)
    {
        if (this != null)
        {
            icon.transform.parent = this.gameObject.transform;
            icon.layer = GameConstants.DIALOG_2_LAYER;
            // Both pixel-perfect scales are set to 0.75 before MakePixelPerfect, so the sprite is
            // sized from those values.
            icon.GetComponent<tk2dSprite>().pixelPerfectScaleX = icon.GetComponent<tk2dSprite>().pixelPerfectScaleY = 0.75f;
            icon.GetComponent<tk2dSprite>().MakePixelPerfect();
            icon.transform.localPosition = new Vector3(620, 266, -50);
            // The icon is kept in GearIcon only after it has been placed.
            GearIcon = icon;
        }
        else
        {
            GameObject.Destroy(icon);
        }
    }

    /// <summary>
    /// Guild events fill the second slot with a guild resource icon; every other event type fills
    /// it with a second card.
    /// </summary>
    public void LoadRewardImages()
    {
        if (ec.EventType == "guild") 
        {
            LoadGuildRewardImages();
        } else 
        { 
            LoadSinglePlayerRewardImages();
        }
    }

    /// <summary>
    /// Reads only the first LeaderboardReward of ec.Prizes1. The first CardGrant fills slot 1 and
    /// the first GuildResourceGrant fills slot 2, and later grants of either type are skipped. For
    /// example, grants [card A x2, card B x1, resource R x50] show A x2 and R x50, and B is not
    /// shown.
    /// </summary>
    public void LoadGuildRewardImages()
    {
        GameObject prizesTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.Prizes1, false);
        LeaderboardRewardsComponent reward1Data = prizesTemplate.GetComponent<LeaderboardRewardsComponent>();

        if (reward1Data != null)
        {
            LeaderboardReward reward1 = reward1Data.Rewards[0];

            if (reward1!=null)
            {
                string reward1Template = null;
                int reward1Quantity = 0;
                string reward2Template = null;
                int reward2Quantity = 0;

                for (int i=0; i<reward1.RewardGrants.Count; i++)
                {
                    Grant grant = reward1.RewardGrants[i];
                    if (grant.GrantType == "CardGrant")
                    {
                        if (reward1Template == null)
                        {
                            reward1Template = grant.EntityTemplateId;
                            // Quantity is cast to int, which drops any fractional part.
                            reward1Quantity = (int)grant.Quantity;
                        }
                    }
                    else if (grant.GrantType == "GuildResourceGrant")
                    {
                        if (reward2Template == null)
                        {
                            reward2Template = grant.EntityTemplateId;
                            reward2Quantity = (int)grant.Quantity;
                        }
                    }
                }

                if (reward1Template != null)
                {
                    int quantity = reward1Quantity;
                    // The chiclet is created at once but is parented and placed only in the
                    // LoadChiclet callback, while the quantity label is set right away.
                    GameObject Chiclet1 = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
                    // hide stats such that we just load the chiclet image
                    Chiclet1.GetComponent<CardPreviewChiclet>().ShowStats = false;
                    Chiclet1.GetComponent<CardPreviewChiclet>().LoadChiclet(reward1Template, delegate()
                        {
                            // If the popup was destroyed before the chiclet finished loading, the
                            // chiclet is destroyed so that it is not left behind in the scene.
                            if (this == null)
                            {
                                UnityEngine.Object.Destroy(Chiclet1);
                                return;
                            }

                            Chiclet1.transform.parent = this.gameObject.transform;
                            Chiclet1.transform.localPosition = new Vector3(830, 470, -50);
                        }
                        );

                    HeroChicletQuantity1.SetActive(true);
                    HeroChicletQuantity1.GetComponent<tk2dTextMesh>().text = "x" + quantity;
                    HeroChicletQuantity1.GetComponent<tk2dTextMesh>().Commit();

                    // The layer is set here on the new chiclet, whether or not its load callback
                    // has already run.
                    Chiclet1.SetLayerRecursively(this.gameObject.layer);
                }
                else
                {
                    // With no card grant, the slot 1 quantity label is hidden and no chiclet is
                    // made.
                    HeroChicletQuantity1.SetActive(false);
                }

                if (reward2Template != null)
                {
                    GameObject iconTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(reward2Template, false);
                    string iconAssetName = iconTemplate.GetComponent<IconComponent>().Default;
                    // The resource icon is fetched with the popup as its second argument, and the
                    // callback places it at x 940, the same spot the single-player path uses for
                    // its second card.
                    ServiceLocator.ResourceCache.FetchIconComponentAsset(iconAssetName, this.gameObject, delegate(GameObject prefab)
                    {
                        if (this == null)
                        {
                            UnityEngine.GameObject.Destroy(prefab);
                            return;
                        }
                        prefab.transform.parent = this.gameObject.transform;
                        prefab.transform.localPosition = new Vector3(940, 470, -50);
                        prefab.SetLayerRecursively(this.gameObject.layer);
                    });

                    HeroChicletQuantity2.SetActive(true);
                    HeroChicletQuantity2.GetComponent<tk2dTextMesh>().text = "x" + reward2Quantity;
                    HeroChicletQuantity2.GetComponent<tk2dTextMesh>().Commit();
                }
                else
                {
                    HeroChicletQuantity2.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Like the guild path, this reads only the first reward, but here the first two CardGrants
    /// fill slots 1 and 2 and every other grant type is skipped. For example, [gold x100, card A
    /// x1, card B x3, card C x1] shows A x1 at x 830 and B x3 at x 940, and C is dropped.
    /// </summary>
    public void LoadSinglePlayerRewardImages()
    {
        GameObject prizesTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.Prizes1, false);
        LeaderboardRewardsComponent reward1Data = prizesTemplate.GetComponent<LeaderboardRewardsComponent>();

        if (reward1Data != null)
        {
            LeaderboardReward reward1 = reward1Data.Rewards[0];

            if (reward1 != null)
            {
                string reward1Template = null;
                int reward1Quantity = 0;
                string reward2Template = null;
                int reward2Quantity = 0;

                for (int i = 0; i < reward1.RewardGrants.Count; i++)
                {
                    Grant grant = reward1.RewardGrants[i];
                    if (grant.GrantType == "CardGrant")
                    {
                        if (reward1Template == null)
                        {
                            reward1Template = grant.EntityTemplateId;
                            reward1Quantity = (int)grant.Quantity;
                        }
                        else if (reward2Template == null)
                        {
                            reward2Template = grant.EntityTemplateId;
                            reward2Quantity = (int)grant.Quantity;
                        }

                    }
                }

                
                if (reward1Template != null)
                {
                    int quantity = reward1Quantity;
                    GameObject Chiclet1 = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");

                    // hide stats such that we just load the chiclet image
                    Chiclet1.GetComponent<CardPreviewChiclet>().ShowStats = false;
                    Chiclet1.GetComponent<CardPreviewChiclet>().LoadChiclet(reward1Template, delegate()
                        {
                            if (this == null)
                            {
                                UnityEngine.Object.Destroy(Chiclet1);
                                return;
                            }

                            Chiclet1.transform.parent = this.gameObject.transform;
                            Chiclet1.transform.localPosition = new Vector3(830, 470, -50);
                        }
                        );

                    HeroChicletQuantity1.SetActive(true);
                    HeroChicletQuantity1.GetComponent<tk2dTextMesh>().text = "x" + quantity;
                    HeroChicletQuantity1.GetComponent<tk2dTextMesh>().Commit();

                    Chiclet1.SetLayerRecursively(this.gameObject.layer);
                }
                else
                {
                    HeroChicletQuantity1.SetActive(false);
                }

                if (reward2Template != null)
                {
                    // The second card uses the same chiclet prefab and destroy-if-gone check as
                    // the first, placed at x 940.
                    int quantity = reward2Quantity;
                    GameObject Chiclet2 = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
                    
                    // hide stats such that we just load the chiclet image
                    Chiclet2.GetComponent<CardPreviewChiclet>().ShowStats = false;
                    Chiclet2.GetComponent<CardPreviewChiclet>().LoadChiclet(reward2Template, delegate()
                    {
                        if (this == null)
                        {
                            UnityEngine.Object.Destroy(Chiclet2);
                            return;
                        }
                        Chiclet2.transform.parent = this.gameObject.transform;
                        Chiclet2.transform.localPosition = new Vector3(940, 470, -50);
                    }
                    );

                    HeroChicletQuantity2.SetActive(true);
                    HeroChicletQuantity2.GetComponent<tk2dTextMesh>().text = "x" + quantity;
                    HeroChicletQuantity2.GetComponent<tk2dTextMesh>().Commit();

                    Chiclet2.SetLayerRecursively(this.gameObject.layer);
                }
                else
                {
                    HeroChicletQuantity2.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Follows ec.PrimaryCardPack to its CardPackComponent and its first flagship card. It does
    /// nothing if the pack name is null, the component is missing or the card id is empty.
    /// </summary>
    public virtual void LoadSampleHeroImages()
    {
        if (ec.PrimaryCardPack != null)
        {
            GameObject cardPackTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.PrimaryCardPack, false);
            CardPackComponent pack = cardPackTemplate.GetComponent<CardPackComponent>();

            if (pack != null)
            {
                string cardId = pack.GetFlagshipCard1();
                if (!string.IsNullOrEmpty(cardId))
                {
                    SetupActiveCard(cardId);
                }
            }
        }
    }

    // load in the sample character and position it
    public void SetupActiveCard(string cardEntityTemplateId)
    {
        // Creates a live entity rather than reading the template, keeps it in HeroEntity1 and
        // Rig1, and builds the character at 1.8 times the rig's X scale, with CharLoaded as the
        // completion callback.
        HeroEntity1 = ServiceLocator.EntityTemplates.createEntityByName(cardEntityTemplateId, false);
        Rig1 = HeroEntity1.GetComponent<AnimationComponent>();
        Rig1.RenderShadow = false;
        Rig1.createCharacter(Rig1.RigScaleX * 1.8f, 1, CharLoaded);
    }

    public void CharLoaded(AnimationComponent rig)
    {
        // AlignHero1ToContainer reads HeroEntity1 rather than this rig argument, so the deferred
        // alignment applies to the entity made by SetupActiveCard.
        rig.gameObject.SetActive(false); // turn off to avoid initial bad draw

        // wait to make sure that animation starts before we try to move stuff around and align it properly
        ServiceLocator.CoroutineEngine.SetTimeout(0, AlignHero1ToContainer);
    }

    /// <summary>
    /// Runs one deferred tick after CharLoaded. It re-shows the rig, then scales and places it;
    /// if the popup is gone by then, the rig is cleared instead.
    /// </summary>
    public void AlignHero1ToContainer()
    {
        AnimationComponent rig = HeroEntity1.GetComponent<AnimationComponent>();
        if (this == null)
        {
            rig.ClearCharacterRig();
            return;
        }
        rig.gameObject.SetActive(true);

        rig.AnimationPrefab.renderer.castShadows = false; // for some reason the rig is casting shadows
        // Dividing by spineHeight/160 scales the rig so that its rendered height becomes about 160
        // units; e.g. a height of 320 halves rigScale.
        float spineHeight = rig.AnimationPrefab.renderer.bounds.size.y;

        rig.Character.rigScale *= (1f/(spineHeight/160));

        // The offset lifts shorter rigs higher: a bounds height of 160 gives (380 - 160) * 0.6 =
        // 132, so the container sits at y 222.
        float offsetY = (380 - rig.AnimationPrefab.renderer.bounds.size.y) * 0.6f;

        rig.AnimationContainer.layer = GameConstants.DIALOG_2_LAYER;
        rig.AnimationContainer.SetLayerRecursively(rig.AnimationContainer.layer);
        rig.AnimationContainer.transform.parent = this.gameObject.transform;
        rig.AnimationContainer.transform.localPosition = new Vector3(363, 90+offsetY, -50);

        // The default x is 363, bounty events and portal subtypes move to 406, and guild events
        // move to 378. The guild check comes last, so a guild event with a portal subtype ends at
        // 378.
        if (ec.EventType == "bounty" || ec.EventSubType == "portal")
        {
            rig.AnimationContainer.transform.localPosition = new Vector3(406, 90 + offsetY, -50);
        }
        if (ec.EventType == "guild")
        {
            rig.AnimationContainer.transform.localPosition = new Vector3(378, 90 + offsetY, -50);
        }

        rig.playAnimation(rig.IdleState, true);

        rig.RenderShadow = false;

        // The shadow slot is made fully transparent when the rig has one, alongside RenderShadow
        // being false.
        Spine.Slot shadowSlot = rig.Character.GetSlotByName("bone_shadow");
        if (shadowSlot != null)
        {
            shadowSlot.A =  0;
        }

        rig.Character.DoTownAnimation = true;

    }

    /// <summary>
    /// Builds the backing from the player's PrimaryEvent rather than ec, and ejects the bundle if
    /// the popup has already been destroyed.
    /// </summary>
    public void onEventPromoLoaded(CompositeBundle bundle)
    {
        if (this != null)
        {
            GameObject backingGo = bundle.CreateObject(GameState.Player.PrimaryEvent.EventRulesBacking.Split(':')[1], false);

            BackingContainerGO.AddChild(backingGo);
            backingGo.transform.localPosition = Vector3.zero;
            BackingContainerGO.SetLayerRecursively(GameConstants.DIALOG_2_LAYER);
        }
        else
        {
            bundle.Eject();
        }
        
    }

    #region Popup Opening

    /// <summary>
    /// Creates the popup instance and sets EventName before opening it, so the value is in place
    /// when Start looks up the template.
    /// </summary>
    public static EventRulesPopup Open(string eventId)
    {

        GameObject viewObject = ServiceLocator.ResourceCache.Create("EventRulesPopup");

        EventRulesPopup popup = viewObject.GetComponent<EventRulesPopup>();
		popup.EventName = eventId;

        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    #endregion Popup Opening

    #region Popup Overrides

    public override void HandleEscapeIntent()
    {
        Close();
    }

    #endregion Popup Overrides

    #region Event Handling

    void OnOkayClicked()
    {
        Close();
    }

    void OnCloseClicked()
    {
        Close();
    }

    #endregion Event Handling

    #region Popup Overrides

    /// <summary>
    /// Ejects EventPromoBundle when it is set, then destroys the popup object together with the rig
    /// container and icons parented under it.
    /// </summary>
    public override void CleanUp()
    {
        if (EventPromoBundle != null)
            EventPromoBundle.Eject();

        UnityEngine.Object.DestroyObject(gameObject);
    }

    public override string PopupName { get { return "EventRulesPopup"; } }


    public override bool ShowHUD
    {
        get
        {
            return ServiceLocator.SceneManager.getActiveScene().HUDEnabled;
        }
    }
    #endregion Popup Overrides
}
