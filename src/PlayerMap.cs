using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map the player is on: its template, its nodes (the server's "nodes", each as MapNode reads
/// it; nodes one grid step apart are neighbours) and the node the party stands on ("position",
/// its place in the list), the resources collected on this run, and the loot icons fetched ahead
/// for its chests.
/// </summary>
public class PlayerMap
{
    public string MapName;
    public string MissionName;
    public List<MapNode> Nodes = new List<MapNode>();
    public MapNode CurrentNode;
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
        foreach (object nodeData in data.GetOrDefault("nodes") as List<object> ?? new List<object>())
        {
            MapNode node = new MapNode();
            node.loadFromServerObject(nodeData as Dictionary<string, object>);
            Nodes.Add(node);
        }
        foreach (MapNode node in Nodes)
        {
            foreach (MapNode other in Nodes)
            {
                if (Mathf.Abs(node.XPosition - other.XPosition) + Mathf.Abs(node.YPosition - other.YPosition) == 1)
                {
                    node.Neighbors.Add(other);
                }
            }
        }
        int position = data.SafeGetInt("position", 0);
        if (position < Nodes.Count)
        {
            CurrentNode = Nodes[position];
            CurrentNode.IsCurrent = true;
        }
    }

    /// <summary>
    /// The party moves to a node next to its own; the server keeps where it stands.
    /// </summary>
    public void MoveTo(MapNode node)
    {
        CurrentNode.IsCurrent = false;
        CurrentNode = node;
        node.IsCurrent = true;
        node.Visited = true;
        new MoveToNodeTransaction(Nodes.IndexOf(node)).queue();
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
