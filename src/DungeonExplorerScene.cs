using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene of a map run ("DungeonExplorerScene"): the player's current map (or the map asked
/// for, CrossSceneState.ScenarioRequested, which the server puts the player on), a tile per node
/// with the party on its node, the party HUD and the map's chests. Tapping a node next to the
/// party's moves the party there, and the node acts: an encounter starts its map battle, a PvP
/// encounter looks for a map PvP opponent, a loot node opens its chest and the end node finishes
/// the map (an event's map ends in the event's wrap-up). While the party is on an event's map,
/// that event is the player's primary one. HUD and user input can be switched off while a popup
/// of the run is up.
/// </summary>
public class DungeonExplorerScene : BaseScene
{
    public static DungeonExplorerScene Instance;

    public bool HUDInteractionEnabled = true;
    public bool UserInteractionEnabled = true;
    public DungeonExplorerHUD HUD;
    public GameObject MapRoot;
    public GameObject PartyMarker;

    private bool m_OnEventMap;
    private string m_PrimaryEventId;

    public PlayerMap CurrentMap
    {
        get { return GameState.Player.CurrentMap; }
    }

    public override bool HUDEnabled { get { return true; } }

    public override void OnShow()
    {
        Instance = this;
        if (ServiceLocator.HUD != null)
        {
            ServiceLocator.HUD.HUDEnabled = HUDEnabled;
        }
        HUD = DungeonExplorerHUD.Show(false);
        HUD.Des = this;
        addObjectToScene(HUD.gameObject);
        HUD.Layout();

        string requested = GameState.CrossSceneState.ScenarioRequested;
        GameState.CrossSceneState.ScenarioRequested = null;
        if (string.IsNullOrEmpty(requested))
        {
            LayoutMap();
            return;
        }
        EnterMapTransaction transaction = new EnterMapTransaction(requested);
        transaction.SuccessCallback = onMapEntered;
        transaction.queue();
    }

    public override void OnHide()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        if (m_OnEventMap)
        {
            m_OnEventMap = false;
            GameState.Player.PrimaryEventId = m_PrimaryEventId;
        }
    }

    /// <summary>
    /// The running event whose mission the map is, or null.
    /// </summary>
    private string MapEventId
    {
        get
        {
            GameObject mission = GameState.Player.CurrentMission;
            MissionComponent mc = mission != null ? mission.GetComponent<MissionComponent>() : null;
            return mc != null && mc.Type == "event" && GameState.Player.IsEventRunning(mc.LinkedEvent) ? mc.LinkedEvent : null;
        }
    }

    private void onMapEntered(BaseTransaction transaction)
    {
        if (!transaction.Successful)
        {
            GameLog.warn("Map not entered: " + transaction.ErrorMessage);
            ServiceLocator.SceneManager.showScene("WorldMapScene");
            return;
        }
        GameState.Player.CurrentMap = new PlayerMap(transaction.ResultsRaw.GetSubtree("currentMap"));
        foreach (MapNode node in CurrentMap.Nodes)
        {
            if (node.TreasureChestLoot != null && !node.TreasureChestLoot.IsOpened)
            {
                PrefetchLoot(CurrentMap, node.TreasureChestLoot.LootTable);
            }
        }
        LayoutMap();
    }

    /// <summary>
    /// A chest's icons that come from a bundle are fetched ahead, one for each item it may hold,
    /// for the chest popup to take.
    /// </summary>
    private static void PrefetchLoot(PlayerMap map, string lootTable)
    {
        GameObject table = ServiceLocator.EntityTemplates.getEntityTemplateByName(lootTable, true);
        LootComponent loot = table != null ? table.GetComponent<LootComponent>() : null;
        if (loot == null || loot.Rolls == null)
        {
            return;
        }
        foreach (string itemId in loot.Rolls)
        {
            IconComponent icon = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemId).GetComponent<IconComponent>();
            string iconName = string.IsNullOrEmpty(icon.Large) ? icon.Default : icon.Large;
            if (iconName != null && iconName.Contains(":"))
            {
                ServiceLocator.ResourceCache.FetchIconComponentAsset(iconName, null, delegate(GameObject item)
                {
                    item.SetActive(false);
                    if (!map.PrefetchedLoot.ContainsKey(iconName))
                    {
                        map.PrefetchedLoot[iconName] = new Stack<GameObject>();
                    }
                    map.PrefetchedLoot[iconName].Push(item);
                });
            }
        }
    }

    /// <summary>
    /// A tile per node of the map, at its grid place, and the party on its node.
    /// </summary>
    private void LayoutMap()
    {
        string eventId = MapEventId;
        if (eventId != null)
        {
            m_OnEventMap = true;
            m_PrimaryEventId = GameState.Player.PrimaryEventId;
            GameState.Player.PrimaryEventId = eventId;
        }
        foreach (MapNode node in CurrentMap.Nodes)
        {
            GameObject tile = new GameObject("Node" + node.XPosition + "_" + node.YPosition);
            tile.transform.parent = MapRoot.transform;
            tile.AddComponent<TerrainChunk>().Setup(node, "map_node_" + node.Type, gameObject, "OnTerrainChunkClicked");
        }
        PlaceParty();
        ServiceLocator.LoadingScreen.BeginHide();
        if (CurrentMap.CurrentNode != null && CurrentMap.CurrentNode.Type == MapNode.NODE_TYPE_ENCOUNTER)
        {
            // A fight left unsettled (the game closed during it) starts again.
            EnterNode(CurrentMap.CurrentNode);
        }
    }

    private void PlaceParty()
    {
        MapNode node = CurrentMap.CurrentNode;
        PartyMarker.SetActive(node != null);
        if (node != null)
        {
            PartyMarker.GetComponent<tk2dSprite>().SetSprite("map_party");
            PartyMarker.transform.parent = node.TerrainChunk.transform;
            PartyMarker.transform.localPosition = new Vector3(0f, 0f, -1f);
        }
    }

    /// <summary>
    /// A tile was tapped: a node next to the party's takes the party there.
    /// </summary>
    public void OnTerrainChunkClicked(MapNode node)
    {
        if (!UserInteractionEnabled || !CurrentMap.CurrentNode.Neighbors.Contains(node))
        {
            return;
        }
        CurrentMap.MoveTo(node);
        PlaceParty();
        EnterNode(node);
    }

    private void EnterNode(MapNode node)
    {
        GameState.CrossSceneState.MapNodePlayerOn = node;
        if (node.Type == MapNode.NODE_TYPE_ENCOUNTER)
        {
            GameState.CrossSceneState.CurrentEncounter = node.MapEncounter;
            ServiceLocator.LoadingScreen.BeginShow(delegate
            {
                BattleScene.StartBattle(BattleScene.BATTLE_TYPE_MAP);
            });
        }
        else if (node.Type == MapNode.NODE_TYPE_PVP_EVENT_ENCOUNTER)
        {
            GameState.CrossSceneState.CurrentEncounter = node.MapEncounter;
            ServiceLocator.PvpManager.FindOpponent(PvpManager.FIGHT_MAP);
        }
        else if (node.Type == MapNode.NODE_TYPE_TREASURE)
        {
            node.TreasureChestLoot.Open(this);
        }
        else if (node.Type == MapNode.NODE_TYPE_END)
        {
            FinishMap();
        }
    }

    /// <summary>
    /// The end node: the map is complete and the counters it resets are back to 0 (as the server
    /// keeps them on the move), and the player leaves it for the event's wrap-up, with the
    /// player's event currency, or else for the world map.
    /// </summary>
    private void FinishMap()
    {
        MapComponent map = CurrentMap.Config;
        string eventId = MapEventId;
        GameState.Player.Counters[map.MapName + "_complete"] = GameState.Player.GetCounterValue(map.MapName + "_complete") + 1;
        foreach (string counter in map.ResetCounters)
        {
            GameState.Player.Counters[counter] = 0;
            GameState.Player.Flags[counter] = 0;
        }
        GameState.Player.CurrentMap = null;
        GameState.CrossSceneState.MapNodePlayerOn = null;
        if (eventId != null)
        {
            BountyEndSequence.Open(map.MapName, eventId, (int)GameState.Player.GetResourceValue(GameState.Player.PrimaryEvent.EventCurrencyId), gameObject, null);
            return;
        }
        ServiceLocator.SceneManager.showScene("WorldMapScene");
    }
}
