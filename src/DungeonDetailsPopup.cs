using UnityEngine;

/// <summary>
/// Details of a dungeon map before entering it: its name, its mission and the recommended
/// commander levels, coloured by how hard the map is for the player's commander. Enter takes the
/// player into the map.
/// </summary>
public class DungeonDetailsPopup : PopupBehavior
{
    public static readonly Color IMPOSSIBLE_COLOR = new Color(0.8f, 0f, 0f);
    public static readonly Color HARD_COLOR = new Color(1f, 0.5f, 0f);
    public static readonly Color NORMAL_COLOR = new Color(1f, 1f, 1f);
    public static readonly Color EASY_COLOR = new Color(0.38f, 0.61f, 0.07f);
    public static readonly Color TRIVIAL_COLOR = new Color(0.6f, 0.6f, 0.6f);

    public tk2dTextMesh TitleText;
    public tk2dTextMesh MissionText;
    public tk2dTextMesh RecommendedLevelText;
    public tk2dSprite DifficultyBar;
    public GameObject IconAnchor;
    public tk2dButton EnterButton;
    public tk2dButton CloseButton;

    private static DungeonDetailsPopup s_Instance;

    private string m_MapName;
    private GuildAssaultMapPopup m_AssaultPopup;

    /// <summary>
    /// The popup, created when none is shown.
    /// </summary>
    public static DungeonDetailsPopup Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = ServiceLocator.ResourceCache.Create("DungeonDetailsPopup").GetComponent<DungeonDetailsPopup>();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Shows a map. The bundle, when given, holds the map's details icon (event maps); the guild
    /// events tab and assault map are given when the map is a guild event's.
    /// </summary>
    public void Show(string mapName, CompositeBundle iconBundle, GuildEventsInterior eventsInterior, GuildAssaultMapPopup assaultPopup, string missionName)
    {
        m_MapName = mapName;
        m_AssaultPopup = assaultPopup;
        EnterButton.targetObject = gameObject;
        EnterButton.messageName = "OnEnterClicked";
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";

        MapComponent map = ServiceLocator.EntityTemplates.getEntityTemplateByName(mapName).GetComponent<MapComponent>();
        TitleText.text = HB.Loc(mapName, "Maps");
        TitleText.Commit();
        MissionText.text = string.IsNullOrEmpty(missionName) ? string.Empty : HB.Loc(missionName, "Maps");
        MissionText.Commit();
        ShowRecommendedLevel(map);

        foreach (Transform child in IconAnchor.transform)
        {
            Destroy(child.gameObject);
        }
        if (!string.IsNullOrEmpty(map.DetailsIconName))
        {
            GameObject icon = iconBundle != null ? iconBundle.CreateObject(map.DetailsIconName) : ServiceLocator.ResourceCache.Create(map.DetailsIconName);
            if (icon != null)
            {
                icon.transform.parent = IconAnchor.transform;
                icon.transform.localPosition = Vector3.zero;
            }
        }
        ServiceLocator.Popups.OpenPopup(this);
    }

    private void ShowRecommendedLevel(MapComponent map)
    {
        int minLevel = map.MinLevelRecommended;
        int maxLevel = map.MaxLevelRecommended;
        RecommendedLevelText.gameObject.SetActive(minLevel > 0 && maxLevel > 0);
        if (minLevel <= 0 || maxLevel <= 0)
        {
            return;
        }
        int level = GameState.Deck.CommanderLevel;
        if (level < minLevel - 5)
        {
            DifficultyBar.color = IMPOSSIBLE_COLOR;
        }
        else if (level < minLevel)
        {
            DifficultyBar.color = HARD_COLOR;
        }
        else if (level > maxLevel + 5)
        {
            DifficultyBar.color = TRIVIAL_COLOR;
        }
        else if (level > maxLevel)
        {
            DifficultyBar.color = EASY_COLOR;
        }
        else
        {
            DifficultyBar.color = NORMAL_COLOR;
        }
        string levels = minLevel == maxLevel ? minLevel.ToString() : minLevel + "-" + maxLevel;
        RecommendedLevelText.text = HB.LocWithParams("dungeon_recommended_level", Hash.Create("0", levels));
        RecommendedLevelText.Commit();
    }

    /// <summary>
    /// Enters the map behind the loading screen; a player already in a map goes back to it.
    /// </summary>
    public void OnEnterClicked()
    {
        ServiceLocator.Stats.Count("Node," + m_MapName + ",Enter");
        Close();
        if (m_AssaultPopup != null)
        {
            m_AssaultPopup.Close();
        }
        if (GameState.Player.CurrentMap == null)
        {
            GameState.CrossSceneState.ScenarioRequested = m_MapName;
        }
        ServiceLocator.LoadingScreen.BeginShow(delegate()
        {
            ServiceLocator.SceneManager.showMapScene();
        });
    }

    public void OnCloseClicked()
    {
        StatsLogCancel();
        Close();
    }

    public override bool ShowHUD { get { return true; } }

    public override string PopupName { get { return "DungeonDetailsPopup"; } }
}
