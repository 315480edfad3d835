/*
 * Runs the shop. Open reads the shop configuration entity, loads its live data and its bundles,
 * then shows a tab. ShowTab maps the tab to a shelf, falling back to the store front when the
 * shelf is missing. It then records the shelf's category version as seen, rebuilds the entries and
 * refreshes the tab badges. BuildShelf picks each entry's prefab from the item's components,
 * checked in a fixed order. Purchases go through the IAP service or the quick-buy popup, which
 * calls RefreshShelf back. CleanUp ejects the bundles and can notify an exit target.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shop: one tab per shelf of the shop configuration (entity e_system_shop_configuration),
/// with the live events' card packs put on the hero shelf. Gem packs are those the platform's
/// store lists, offers those on sale now, card packs open their reveal; anything else is bought
/// with a quick buy.
/// </summary>
public class ShopPopup : PopupBehavior
{
    public const string SHOP_CONFIGURATION = "e_system_shop_configuration";
    public const string DEFAULT_TAB = "StoreFront";

    public tk2dTextMesh TitleText;
    public tk2dButton CloseButton;
    public tk2dButton StoreFrontTab;
    public tk2dButton TreasuresTab;
    public tk2dButton HeroesTab;
    public tk2dButton ItemsTab;
    public tk2dButton GearTab;
    public GameObject TreasuresBadge;
    public GameObject HeroesBadge;
    public GameObject ItemsBadge;
    public GameObject GearBadge;
    public GameObject ShelfRoot;

    /// <summary>
    /// When both ExitTarget and ExitMessage are set, CleanUp sends the message to the target as the
    /// shop closes. A target without a receiver is ignored.
    /// </summary>
    public GameObject ExitTarget;
    public string ExitMessage;

    /// <summary>
    /// Holds the tab name, e.g. "Heroes", not the shelf name. RefreshShelf and RefreshCardPacks
    /// show it again.
    /// </summary>
    public string CurrentTab;
    public ShopConfigurationComponent Configuration;
    /// <summary>
    /// One bundle per configured key, each loaded once and ejected in CleanUp.
    /// </summary>
    public Dictionary<string, CompositeBundle> Bundles = new Dictionary<string, CompositeBundle>();
    /// <summary>
    /// The current shelf's entry objects. They are destroyed on each rebuild, and their count sets
    /// where the next entry goes.
    /// </summary>
    public List<GameObject> Entries = new List<GameObject>();

    public override string PopupName { get { return "ShopPopup"; } }

    public override bool ShowHUD { get { return true; } }

    void Start()
    {
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        // Each tab passes itself to OnTabClicked, which strips "Tab" from the button's object
        // name. A button object named "HeroesTab" therefore opens "Heroes".
        foreach (tk2dButton tab in new tk2dButton[] { StoreFrontTab, TreasuresTab, HeroesTab, ItemsTab, GearTab })
        {
            tab.targetObject = gameObject;
            tab.messageName = "OnTabClicked";
            tab.PastSelfAsArg = true;
        }
    }

    public static ShopPopup Open()
    {
        return Open(DEFAULT_TAB);
    }

    public static ShopPopup Open(string tab)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("ShopPopup");
        ShopPopup popup = go.GetComponent<ShopPopup>();
        popup.Configuration = ServiceLocator.EntityTemplates.getEntityTemplateByName(SHOP_CONFIGURATION).GetComponent<ShopConfigurationComponent>();
        // Live data is loaded before the bundles and the shelves are read from the configuration.
        popup.Configuration.LoadLiveData();
        popup.LoadBundles();
        ServiceLocator.Popups.OpenPopup(popup);
        popup.ShowTab(tab);
        // Callers that open the shop behind the loading screen leave it to the shop to lift it.
        ServiceLocator.LoadingScreen.BeginHide();
        return popup;
    }

    private void LoadBundles()
    {
        foreach (KeyValuePair<string, string> bundle in Configuration.GetBundlesRequired())
        {
            // A key that is already loaded is skipped, so repeated keys load one bundle.
            if (!Bundles.ContainsKey(bundle.Key))
            {
                Bundles[bundle.Key] = new CompositeBundle(bundle.Value);
                Bundles[bundle.Key].Load(null);
            }
        }
    }

    /// <summary>
    /// The shelf a tab shows: "Treasures" the gem packs, "Heroes" the card packs, "Items" the
    /// consumables, "Gear" the gear packs; a shelf's own name also works; anything else is the front.
    /// </summary>
    public static string ShelfForTab(string tab)
    {
        switch (tab)
        {
            case "Treasures":
                return ShopConfigurationComponent.SHELF_TREASURES;
            case "Heroes":
                return ShopConfigurationComponent.SHELF_CARDPACKS;
            case "Items":
                return ShopConfigurationComponent.SHELF_ITEMS;
            case "Gear":
                return ShopConfigurationComponent.SHELF_GEARPACKS;
            default:
                return tab;
        }
    }

    public void ShowTab(string tab)
    {
        string shelfName = ShelfForTab(tab);
        // A tab whose shelf does not exist falls back to the front. ShowTab("Sale") maps to shelf
        // "Sale", and if the configuration has no such shelf, the store front is shown under the
        // "StoreFront" tab.
        if (Configuration.GetShelfData(shelfName) == null)
        {
            tab = DEFAULT_TAB;
            shelfName = ShopConfigurationComponent.STOREFRONT;
        }
        CurrentTab = tab;
        // Counted on every call, including rebuilds after purchases and stock changes.
        ServiceLocator.Stats.Count("Shop.Tab", tab);
        // The title key uses the lower-cased tab name, e.g. "Heroes" gives "shop_tab_heroes".
        TitleText.text = HB.Loc("shop_tab_" + tab.ToLower(), "General");
        TitleText.Commit();
        // The category is marked seen before CheckForIconBadges runs, so the open tab's badge
        // turns off at once.
        SetCategorySeen(shelfName);
        BuildShelf(Configuration.GetShelfData(shelfName));
        CheckForIconBadges();
    }

    public void OnTabClicked(tk2dButton tab)
    {
        ShowTab(tab.name.Replace("Tab", ""));
    }

    private void BuildShelf(ShelfData shelf)
    {
        foreach (GameObject entry in Entries)
        {
            Destroy(entry);
        }
        Entries.Clear();
        // A null list from the IAP service is treated as empty, which hides every gem pack entry.
        List<InAppPurchaseComponent> storeProducts = ServiceLocator.IAP.GetAvailablePurchases() ?? new List<InAppPurchaseComponent>();
        foreach (EntryData data in shelf.Contents)
        {
            GameObject item = ServiceLocator.EntityTemplates.getEntityTemplateByName(data.EntityId, true);
            // Entities without a template are skipped and leave no gap.
            if (item == null)
            {
                continue;
            }
            GameObject entry = null;
            LimitedTimeOfferComponent lto = item.GetComponent<LimitedTimeOfferComponent>();
            InAppPurchaseComponent iap = item.GetComponent<InAppPurchaseComponent>();
            MarketComponent market = item.GetComponent<MarketComponent>();
            // Only the first matching kind is used: limited-time offer, then store product, then
            // card pack, then market item. An offer that is not surfaced adds nothing, even if the
            // same item is also a store product.
            if (lto != null)
            {
                if (ServiceLocator.LtoManager.SurfacedLtos.Contains(lto))
                {
                    entry = ServiceLocator.ResourceCache.Create("LtoTreasureItemEntry");
                    entry.GetComponent<LtoTreasureItemEntry>().ParentPopup = this;
                    entry.GetComponent<LtoTreasureItemEntry>().SetLto(lto);
                }
            }
            else if (iap != null)
            {
                if (storeProducts.Contains(iap))
                {
                    entry = ServiceLocator.ResourceCache.Create("IAPBundleButton");
                    entry.GetComponent<IAPBundleButtonBehavior>().Show(iap);
                    SetEntryButton(entry, "OnBuyProductClicked");
                }
            }
            else if (item.GetComponent<CardPackComponent>() != null)
            {
                // A card pack without a MarketComponent is always shown. One with a
                // MarketComponent is shown only when its visible requirements are met.
                if (market == null || market.VisibleRequirementsMet)
                {
                    entry = ServiceLocator.ResourceCache.Create("ShopCardPackEntry");
                    entry.GetComponent<ShopCardPackEntry>().Setup(item, this);
                }
            }
            else if (market != null && market.VisibleRequirementsMet)
            {
                entry = ServiceLocator.ResourceCache.Create("ShopItemEntry");
                entry.AddComponent<tk2dTextMesh>().text = item.GetMarketName() + "  " + market.GetMarketPurchaseValue();
                SetEntryButton(entry, "OnBuyItemClicked");
            }
            if (entry != null)
            {
                // The entry is named after the entity id. OnBuyItemClicked passes that name to the
                // quick-buy popup.
                entry.name = data.EntityId;
                entry.transform.parent = ShelfRoot.transform;
                // The position comes from the number of entries placed so far, so skipped items
                // leave no holes: the third entry shown sits at y -200.
                entry.transform.localPosition = new Vector3(0, -100 * Entries.Count, 0);
                Entries.Add(entry);
            }
        }
    }

    private void SetEntryButton(GameObject entry, string messageName)
    {
        tk2dButton button = entry.GetComponent<tk2dButton>();
        // An entry prefab that already has a button keeps it, and only its message is rewired.
        if (button == null)
        {
            button = entry.AddComponent<tk2dButton>();
        }
        button.targetObject = gameObject;
        button.messageName = messageName;
        button.PastSelfAsArg = true;
    }

    public void OnBuyProductClicked(tk2dButton button)
    {
        InAppPurchaseComponent iap = button.GetComponent<IAPBundleButtonBehavior>().Item;
        // The delegate captures the product, so the completion handler grants exactly what was
        // bought.
        ServiceLocator.IAP.BeginPurchase(iap, delegate(IAPResult result) { OnProductPurchaseComplete(iap, result); }, null);
    }

    /// <summary>
    /// When the store has charged for the product, its contents are the player's.
    /// </summary>
    private void OnProductPurchaseComplete(InAppPurchaseComponent iap, IAPResult result)
    {
        // A purchase that fails or is cancelled grants nothing and is only logged.
        if (!result.Successful)
        {
            GameLog.info("Shop purchase ended unpaid: " + result.Message);
            return;
        }
        List<string> texts = new List<string>();
        List<string> icons = new List<string>();
        foreach (Grant grant in iap.Contents)
        {
            // Each grant is applied with the source "Shop" and adds one flyup line, e.g. "+1,200".
            // Every line uses the product's icon.
            grant.DoGrant(null, "Shop");
            texts.Add("+" + grant.Quantity.ToString("N0"));
            icons.Add(iap.IconName);
        }
        FlyupStatusText.MultiShow(texts, icons, new Vector3(GameConstants.SCREEN_CENTER, GameConstants.SCREEN_CENTERY, -1500));
    }

    public void OnBuyItemClicked(tk2dButton button)
    {
        // The quick-buy popup is given this object and the "RefreshShelf" message, so the shelf
        // can be rebuilt after a purchase.
        ImpulseBuyPopup.Open(button.name, gameObject, "RefreshShelf");
    }

    public void RefreshShelf()
    {
        // Unity's destroyed-object check: the shop may have closed before the quick-buy popup
        // calls back.
        if (this != null)
        {
            ShowTab(CurrentTab);
        }
    }

    public void SetupHeroesPage()
    {
        ShowTab("Heroes");
    }

    /// <summary>
    /// Card packs of these drop tables changed stock: the hero shelf is shown again when it is open.
    /// </summary>
    public void RefreshCardPacks(List<string> linkedDropTables)
    {
        // The current tab is rebuilt only when it maps to the card pack shelf, so "Heroes" or that
        // shelf's own name both qualify.
        if (ShelfForTab(CurrentTab) == ShopConfigurationComponent.SHELF_CARDPACKS)
        {
            ShowTab(CurrentTab);
        }
    }

    /// <summary>
    /// A tab shows its badge while its shelf's category version is newer than the one the player
    /// last saw (player flag "Shop[Category]Version").
    /// </summary>
    public void CheckForIconBadges()
    {
        // With configuration version 4 and a saved flag of 3, the treasures badge shows. Once the
        // flag reaches 4, it hides.
        TreasuresBadge.SetActive(Configuration.ShopTreasureCategoryVersion > GameState.Player.GetFlagValue("ShopTreasureCategoryVersion"));
        HeroesBadge.SetActive(Configuration.ShopHeroCategoryVersion > GameState.Player.GetFlagValue("ShopHeroCategoryVersion"));
        ItemsBadge.SetActive(Configuration.ShopItemCategoryVersion > GameState.Player.GetFlagValue("ShopItemCategoryVersion"));
        GearBadge.SetActive(Configuration.ShopGearCategoryVersion > GameState.Player.GetFlagValue("ShopGearCategoryVersion"));
    }

    private void SetCategorySeen(string shelfName)
    {
        if (shelfName == ShopConfigurationComponent.SHELF_TREASURES)
        {
            SetSeen("ShopTreasureCategoryVersion", Configuration.ShopTreasureCategoryVersion);
        }
        else if (shelfName == ShopConfigurationComponent.SHELF_CARDPACKS)
        {
            SetSeen("ShopHeroCategoryVersion", Configuration.ShopHeroCategoryVersion);
        }
        else if (shelfName == ShopConfigurationComponent.SHELF_ITEMS)
        {
            SetSeen("ShopItemCategoryVersion", Configuration.ShopItemCategoryVersion);
        }
        else if (shelfName == ShopConfigurationComponent.SHELF_GEARPACKS)
        {
            SetSeen("ShopGearCategoryVersion", Configuration.ShopGearCategoryVersion);
        }
    }

    private void SetSeen(string flagName, int version)
    {
        // The flag is only ever raised. If the configuration version drops below a saved flag, the
        // flag stays higher and the badge stays off until the version passes it again.
        if (GameState.Player.GetFlagValue(flagName) < version)
        {
            GameState.Player.setFlag(flagName, version);
        }
    }

    public void OnCloseClicked()
    {
        StatsLogClose();
        Close();
    }

    public override void CleanUp()
    {
        foreach (CompositeBundle bundle in Bundles.Values)
        {
            bundle.Eject();
        }
        // The exit message is sent after the bundles are ejected and before the base cleanup.
        if (ExitTarget != null && !string.IsNullOrEmpty(ExitMessage))
        {
            ExitTarget.SendMessage(ExitMessage, SendMessageOptions.DontRequireReceiver);
        }
        base.CleanUp();
    }
}
