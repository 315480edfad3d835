using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map: a flag per world mission and a tile per visible map of it, placed at the map's
/// Position. Tapping a tile shows that map's details. A mission unlocked since the last visit
/// raises its flag with an animation; a player who asked for help gets the tip once. Beside the
/// map, a banner per running world event opens that event.
/// </summary>
public class WorldMapScene : BaseScene
{
    public const string WORLD_MISSION_TYPE = "world";
    public const float EVENT_BANNER_HEIGHT = 100f;

    public GameObject MapRoot;

    public override bool HUDEnabled { get { return true; } }

    public override void OnShow()
    {
        base.OnShow();
        if (ServiceLocator.HUD != null)
        {
            ServiceLocator.HUD.HUDEnabled = HUDEnabled;
        }
        foreach (GameObject missionTemplate in ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("mission"))
        {
            MissionComponent mission = missionTemplate.GetComponent<MissionComponent>();
            if (mission != null && mission.Type == WORLD_MISSION_TYPE)
            {
                AddMission(missionTemplate.GetEntityTemplateId(), mission);
            }
        }
        int events = 0;
        foreach (GameObject eventTemplate in ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("worldEvents"))
        {
            if (GameState.Player.IsEventRunning(eventTemplate.GetEntityTemplateId()))
            {
                AddEvent(eventTemplate.GetEntityTemplateId(), eventTemplate.GetComponent<EventsComponent>(), events++);
            }
        }
        GameObject worldMapOpen = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_world_map_open", true);
        if (worldMapOpen != null)
        {
            worldMapOpen.GetComponent<TriggerEventsComponent>().ProcessActions(new Dictionary<string, object>());
        }
        if (GameState.Player.GetFlagValue("showHavingDifficultyPopupOnWorldMap", 0) > 0)
        {
            HavingDifficultyPopup.Prefetch(delegate(CompositeBundle bundle)
            {
                HavingDifficultyPopup tip = bundle.CreateObject("HavingDifficultyPopup").GetComponent<HavingDifficultyPopup>();
                tk2dButton gotIt = tip.GotItButtonText.gameObject.AddComponent<tk2dButton>();
                gotIt.targetObject = tip.gameObject;
                gotIt.messageName = "OnGotItButtonClicked";
                tip.Open();
            });
        }
    }

    /// <summary>
    /// A mission's flag stands by its first map; its maps become tiles. A mission whose
    /// "Unlock" requirements are met for the first time raises its flag.
    /// </summary>
    private void AddMission(string missionName, MissionComponent mission)
    {
        if (!mission.Requirements.Check("Unlock").Success)
        {
            return;
        }
        List<MapComponent> maps = GameState.Player.GetMapsForMission(missionName);
        foreach (MapComponent map in maps)
        {
            Dictionary<string, object> nodeData = new Dictionary<string, object>();
            nodeData["x"] = (int)map.Position.x;
            nodeData["y"] = (int)map.Position.y;
            nodeData["type"] = map.Complete ? MapNode.NODE_TYPE_BEAT : MapNode.NODE_TYPE_ENCOUNTER;
            nodeData["details"] = map.MapName;
            MapNode node = new MapNode();
            node.loadFromServerObject(nodeData);
            GameObject tile = new GameObject(map.MapName);
            tile.transform.parent = MapRoot.transform;
            tile.AddComponent<TerrainChunk>().Setup(node, map.Complete ? map.DisabledIcon : map.EnabledIcon, gameObject, "OnTerrainChunkClicked");
        }

        GameObject flag = ServiceLocator.ResourceCache.Create("MissionFlag");
        flag.name = missionName;
        flag.transform.parent = MapRoot.transform;
        if (maps.Count > 0)
        {
            flag.transform.localPosition = new Vector3(maps[0].Position.x * TerrainChunk.TILE_WIDTH, maps[0].Position.y * TerrainChunk.TILE_HEIGHT + TerrainChunk.TILE_HEIGHT, -10);
        }
        string seenFlag = missionName + "_unlock_seen";
        if (GameState.Player.GetFlagValue(seenFlag, 0) == 0)
        {
            GameState.Player.setFlag(seenFlag, 1);
            flag.GetComponent<UnlockNewMissionBehavior>().start();
        }
    }

    /// <summary>
    /// A running event's banner, named after the event, shows its title; tapping it opens the
    /// event.
    /// </summary>
    private void AddEvent(string eventId, EventsComponent ec, int index)
    {
        GameObject banner = ServiceLocator.ResourceCache.Create("EventBanner");
        banner.name = eventId;
        addObjectToScene(banner);
        banner.transform.localPosition = new Vector3(0f, -index * EVENT_BANNER_HEIGHT, -10f);
        tk2dTextMesh title = banner.GetComponent<tk2dTextMesh>();
        title.text = HB.Loc(ec.LocPrefix + "_event_main_logo", "Events");
        title.Commit();
        tk2dButton button = banner.GetComponent<tk2dButton>();
        button.targetObject = gameObject;
        button.messageName = "OnEventClicked";
        button.PastSelfAsArg = true;
    }

    /// <summary>
    /// An event's banner was tapped: the event's page.
    /// </summary>
    public void OnEventClicked(tk2dButton button)
    {
        ServiceLocator.Stats.Count("WorldMap.Event", button.name);
        EventsPopup.Open(button.name);
    }

    /// <summary>
    /// A map tile was tapped: its map's details, to enter it.
    /// </summary>
    public void OnTerrainChunkClicked(MapNode node)
    {
        MapComponent map = ServiceLocator.EntityTemplates.getEntityTemplateByName(node.Details).GetComponent<MapComponent>();
        ServiceLocator.Stats.Count("WorldMap.Tap", node.Details);
        DungeonDetailsPopup.Instance.Show(node.Details, null, null, null, map.MissionName);
    }

    /// <summary>
    /// Moves the map so that the point halfway between the two objects is at the centre of the
    /// view.
    /// </summary>
    public void CenterCameraBetween(GameObject first, GameObject second)
    {
        Vector3 middle = (first.transform.position + second.transform.position) / 2f;
        Vector3 root = MapRoot.transform.position;
        MapRoot.transform.position = new Vector3(root.x - middle.x, root.y - middle.y, root.z);
    }

    public override void HandleEscapeIntent()
    {
        ServiceLocator.SceneManager.showScene("TownScene");
    }
}
