using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map the player is on: its template, the resources collected on this run, and the loot
/// icons fetched ahead for its chests.
/// </summary>
public class PlayerMap
{
    public string MapName;
    public string MissionName;
    public Dictionary<string, int> CollectedResources = new Dictionary<string, int>();
    public Dictionary<string, Stack<GameObject>> PrefetchedLoot = new Dictionary<string, Stack<GameObject>>();

    public PlayerMap(Dictionary<string, object> data)
    {
        MapName = data.GetOrDefault("mapName") as string;
        MissionName = data.GetOrDefault("missionName") as string;
        if (MissionName == null && Config != null)
        {
            MissionName = Config.MissionName;
        }
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("collected") ?? new Dictionary<string, object>())
        {
            CollectedResources[pair.Key] = System.Convert.ToInt32(pair.Value);
        }
    }

    public MapComponent Config
    {
        get
        {
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(MapName, true);
            return template != null ? template.GetComponent<MapComponent>() : null;
        }
    }

    public void TrackCollectedResource(string resourceName, int amount)
    {
        CollectedResources[resourceName] = CollectedResources.GetOrDefault(resourceName) + amount;
    }

    /// <summary>
    /// The event whose linked mission this map belongs to, or null.
    /// </summary>
    public EventsComponent GetLinkedEvent()
    {
        foreach (string eventId in GameState.Player.GetActiveEvents())
        {
            EventsComponent ec = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId).GetComponent<EventsComponent>();
            if (ec.LinkedMission != null && ec.LinkedMission == MissionName)
            {
                return ec;
            }
        }
        return null;
    }
}
