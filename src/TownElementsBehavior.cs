using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The town's buildings and badges: the gold mine and ember harvester, the tavern (quests), the
/// academy (research), the world map gate, the shop, the news board, the guild hall with its
/// banner, the arena, the rituals, the squad, the inbox, the inventory and the limited-time offer
/// badge. Each building is a button that opens its feature.
/// </summary>
public class TownElementsBehavior : MonoBehaviour
{
    public const string GOLD_MINE = "e_harvester_goldmine";
    public const string EMBER_HARVESTER = "e_harvester_ember";
    public const string EMBER_RESEARCH = "e_research_cmd_emberrate_1";

    public tk2dButton GoldMineButton;
    public tk2dButton EmberHarvesterButton;
    public tk2dButton TavernButton;
    public tk2dButton AcademyButton;
    public tk2dButton WorldMapButton;
    public tk2dButton ShopButton;
    public tk2dButton NewsButton;
    public tk2dButton SettingsButton;
    public tk2dButton GuildHallButton;
    public tk2dButton ArenaButton;
    public tk2dButton RitualsButton;
    public tk2dButton SquadButton;
    public tk2dButton InboxButton;
    public tk2dButton InventoryButton;
    public GameObject NewsBadge;
    public GameObject QuestReadyBadge;
    public GameObject GuildBannerAnchor;
    public HarvestButton EmberHarvestButton;
    public ArenaButtonEnergyFill ArenaEnergyFill;
    public DailyBonusTownButton DailyBonusButton;
    public LtoTownBadge LtoBadge;

    /// <summary>
    /// Wires the buildings and brings every badge up to date; the town calls it each time it shows.
    /// </summary>
    public void Setup()
    {
        Wire(GoldMineButton, "OnGoldMineClicked", false);
        Wire(EmberHarvesterButton, "OnEmberHarvesterClicked", false);
        Wire(TavernButton, "OnTavernClicked", false);
        Wire(AcademyButton, "OpenResearch", false);
        Wire(WorldMapButton, "OnWorldMapClicked", true);
        Wire(ShopButton, "OnShopClicked", true);
        Wire(NewsButton, "OnNewsClicked", false);
        Wire(SettingsButton, "OnSettingsClicked", false);
        Wire(GuildHallButton, "OnGuildClicked", false);
        Wire(ArenaButton, "OnArenaClicked", false);
        Wire(RitualsButton, "OnRitualsClicked", false);
        Wire(SquadButton, "OnSquadClicked", false);
        Wire(InboxButton, "OnInboxClicked", false);
        Wire(InventoryButton, "OnInventoryClicked", false);

        EmberHarvesterButton.gameObject.SetActive(GameState.Player.IsResearchUnlocked(EMBER_RESEARCH));
        checkForAnimatedHarvestButton(null);
        ArenaEnergyFill.UpdateEnergyFill();
        SetupGuildBannerIcon();
        CheckForMOTDButton();
        OnQuestClosed();
        SetupLtoBadge();
    }

    private void Wire(tk2dButton button, string messageName, bool passSelf)
    {
        button.targetObject = gameObject;
        button.messageName = messageName;
        button.PastSelfAsArg = passSelf;
    }

    public void OnGoldMineClicked()
    {
        OpenHarvester(GOLD_MINE);
    }

    public void OnEmberHarvesterClicked()
    {
        OpenHarvester(EMBER_HARVESTER);
    }

    private void OpenHarvester(string harvesterName)
    {
        HarvestComponent harvester = ServiceLocator.EntityTemplates.getEntityTemplateByName(harvesterName).GetComponent<HarvestComponent>();
        HarvestPopup popup = HarvestPopup.Open();
        tk2dButton action = popup.ActionButton.GetComponent<tk2dButton>();
        action.targetObject = popup.gameObject;
        action.messageName = "OnCollectClicked";
        popup.dungeonName = harvester.DungeonName;
        popup.callbackGO = EmberHarvestButton.gameObject;
        popup.InitWithHarvester(harvester, gameObject, "OnMineReclaimClicked");
    }

    /// <summary>
    /// The harvest popup closed: the ember harvester glows once it holds a quarter of its store.
    /// </summary>
    public void checkForAnimatedHarvestButton(GameObject harvestButton)
    {
        HarvestComponent ember = ServiceLocator.EntityTemplates.getEntityTemplateByName(EMBER_HARVESTER).GetComponent<HarvestComponent>();
        EmberHarvestButton.SetEmberPFXVisibility(EmberHarvesterButton.gameObject.activeSelf && ember.GetPercentFull() >= 0.25);
    }

    /// <summary>
    /// A mine taken by bandits (the harvest entity's mission) is won back in its dungeon: the
    /// details of the gold mine's map, to enter it.
    /// </summary>
    public void OnMineReclaimClicked(string harvestEntity)
    {
        ServiceLocator.Stats.Count("Mine.Reclaim", harvestEntity);
        HarvestComponent mine = ServiceLocator.EntityTemplates.getEntityTemplateByName(GOLD_MINE).GetComponent<HarvestComponent>();
        DungeonDetailsPopup.Instance.Show(mine.DungeonName, null, null, null, harvestEntity);
    }

    /// <summary>
    /// The ember harvester (Sanjit) joins the town once its research is done.
    /// </summary>
    public void DisplaySanjit()
    {
        EmberHarvesterButton.gameObject.SetActive(true);
        checkForAnimatedHarvestButton(null);
    }

    public void OnTavernClicked()
    {
        QuestTavernPopup.Open();
    }

    /// <summary>
    /// A quest popup closed: the tavern's badge shows while a quest waits to be claimed.
    /// </summary>
    public void OnQuestClosed()
    {
        QuestReadyBadge.SetActive(ServiceLocator.QuestManager.HasQuestToClaim());
    }

    public void OpenResearch()
    {
        ResearchManagementPopup.Open(this);
    }

    public void OnWorldMapClicked(tk2dButton button)
    {
        ServiceLocator.SceneManager.showScene("WorldMapScene");
    }

    public void OnShopClicked(tk2dButton button)
    {
        ShopPopup.Open();
    }

    /// <summary>
    /// Opens the news with its buttons talking to it, as its prefab has them; the action button's
    /// message is the shown entry's action. No entry is selected until the news shows one.
    /// </summary>
    public void OnNewsClicked()
    {
        MOTDPopupBehavior news = MOTDPopupBehavior.Open();
        news.ActiveButton = null;
        foreach (GameObject button in new GameObject[] { news.ActionButton, news.ExpandedActionButton, news.CloseButton, news.ReadMoreButton })
        {
            button.GetComponent<tk2dButton>().targetObject = news.gameObject;
        }
        news.CloseButton.GetComponent<tk2dButton>().messageName = "OnCloseClicked";
        news.ReadMoreButton.GetComponent<tk2dButton>().messageName = "ShowExpandedView";
    }

    public void OnSettingsClicked()
    {
        SettingsPopup.Open();
    }

    /// <summary>
    /// The guild hall: the player's own guild for a member, the guild search and creation otherwise.
    /// </summary>
    public void OnGuildClicked()
    {
        if (GameState.Player.Guild == null)
        {
            GuildEditPopup.Open(false);
        }
        else
        {
            GuildManagementPopup.Open(GameState.Player.Guild);
        }
    }

    public void OnArenaClicked()
    {
        ServiceLocator.SceneManager.showScene("PreCombatScene");
    }

    /// <summary>
    /// The rituals scene lifts the loading screen once its elements are loaded.
    /// </summary>
    public void OnRitualsClicked()
    {
        ServiceLocator.LoadingScreen.BeginShow(delegate
        {
            ServiceLocator.SceneManager.showScene("HeroManagementScene");
        });
    }

    public void OnSquadClicked()
    {
        SquadManagementPopup.Instance.Show();
    }

    public void OnInboxClicked()
    {
        InboxPopup.Open();
    }

    public void OnInventoryClicked()
    {
        InventoryPopupBehavior.Open();
    }

    /// <summary>
    /// The news board's badge shows while a live news entry is unread.
    /// </summary>
    public void CheckForMOTDButton()
    {
        NewsBadge.SetActive(HasUnreadNews());
    }

    /// <summary>
    /// A news entry live now whose id is not in the seen list MOTDButton keeps.
    /// </summary>
    private bool HasUnreadNews()
    {
        string seen = PlayerPrefs.GetString("MOTD_SEEN_CSV", string.Empty);
        foreach (Dictionary<string, object> entry in SettingsPopup.LiveNewsEntries())
        {
            if (!("," + seen + ",").Contains("," + entry["id"].ToString() + ","))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The player's guild banner flies over the guild hall; without a guild there is none.
    /// </summary>
    public void SetupGuildBannerIcon()
    {
        foreach (Transform child in GuildBannerAnchor.transform)
        {
            Destroy(child.gameObject);
        }
        if (GameState.Player.Guild == null)
        {
            GuildBannerAnchor.SetActive(false);
            return;
        }
        GuildBannerAnchor.SetActive(true);
        string herald = GameState.Player.Guild.Herald;
        CompositeBundle banners = new CompositeBundle("Guilds-Banners");
        banners.Load(delegate(CompositeBundle bundle)
        {
            GameObject banner = bundle.CreateObject("GuildBanner_" + herald);
            if (banner != null && GuildBannerAnchor != null)
            {
                banner.transform.parent = GuildBannerAnchor.transform;
                banner.transform.localPosition = Vector3.zero;
            }
            bundle.Eject();
        });
    }

    private void SetupLtoBadge()
    {
        LimitedTimeOfferComponent lto = ServiceLocator.LtoManager.CurrentLto;
        LtoBadge.gameObject.SetActive(lto != null);
        if (lto != null)
        {
            LtoBadge.parent = this;
            LtoBadge.SetLto(lto);
        }
    }
}
