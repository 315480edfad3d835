// Stand-in for the game server's dungeon maps: entering a map (its nodes from the catalog's Map
// component), the party's moves from node to node, and the end of a map.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class MapService
    {
        public static void Register(Server server)
        {
            server.Handlers["dungeon.enterMap"] = EnterMap;
            server.Handlers["dungeon.moveTo"] = MoveTo;
        }

        /// <summary>
        /// Puts the player on the named map, at its start node, as the player's "currentMap":
        /// {"mapName", "missionName", "nodes" (the catalog's), "position": the party's node}, and
        /// spends the map's Consumes ("event_key" is the key of the event the map's mission is
        /// linked to); the map the player is already on is resumed as it stands. Replies
        /// {"currentMap"}.
        /// </summary>
        public static Dictionary<string, object> EnterMap(Call call)
        {
            string mapName = call.Args.GetOrDefault("mapName") as string;
            Dictionary<string, object> map = PlayerState.Component(call.Store, mapName, "Map");
            if (map == null)
            {
                return Server.Refuse("UnknownMap");
            }
            Dictionary<string, object> player = PlayerState.Section(call.Account, "player");
            Dictionary<string, object> currentMap = player.GetSubtree("currentMap");
            if (currentMap == null || currentMap.GetOrDefault("mapName") as string != mapName)
            {
                List<object> nodes = (List<object>)Store.Copy(map.GetOrDefault("Nodes") ?? new List<object>());
                int start = nodes.FindIndex(node => ((Dictionary<string, object>)node).GetOrDefault("type") as string == "start");
                List<object> consumes = map.GetOrDefault("Consumes") as List<object> ?? new List<object>();
                foreach (object requirementObj in consumes)
                {
                    string name = ConsumedResource(call.Store, map, (Dictionary<string, object>)requirementObj);
                    ModelService.ApplyRegen(call.Store, call.Account, name);
                    if (PlayerState.Resource(call.Account, name) < PlayerState.Number(((Dictionary<string, object>)requirementObj)["Value"]))
                    {
                        return Server.Refuse("NotEnough:" + name);
                    }
                }
                foreach (object requirementObj in consumes)
                {
                    Dictionary<string, object> requirement = (Dictionary<string, object>)requirementObj;
                    PlayerState.Grant(call.Account, ConsumedResource(call.Store, map, requirement), -PlayerState.Number(requirement["Value"]));
                }
                currentMap = new Dictionary<string, object>();
                currentMap["mapName"] = mapName;
                currentMap["missionName"] = map.GetOrDefault("MissionName");
                currentMap["nodes"] = nodes;
                currentMap["position"] = Math.Max(0, start);
                player["currentMap"] = currentMap;
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["currentMap"] = Store.Copy(currentMap);
            return reply;
        }

        /// <summary>
        /// Moves the party to a node one grid step from the node it stands on. The end node finishes
        /// the map: its "_complete" counter rises, the counters and flags its ResetCounter names go
        /// back to 0, and the player leaves the map.
        /// </summary>
        public static Dictionary<string, object> MoveTo(Call call)
        {
            Dictionary<string, object> player = PlayerState.Section(call.Account, "player");
            Dictionary<string, object> from = CurrentNode(call.Account);
            List<object> nodes = from != null ? player.GetSubtree("currentMap")["nodes"] as List<object> : null;
            int position = Convert.ToInt32(call.Args.GetOrDefault("position") ?? -1);
            if (nodes == null || position < 0 || position >= nodes.Count)
            {
                return Server.Refuse("NoSuchNode");
            }
            Dictionary<string, object> to = (Dictionary<string, object>)nodes[position];
            if (Math.Abs(Convert.ToInt32(to["x"]) - Convert.ToInt32(from["x"])) + Math.Abs(Convert.ToInt32(to["y"]) - Convert.ToInt32(from["y"])) != 1)
            {
                return Server.Refuse("NotANeighbour");
            }
            to["visited"] = true;
            player.GetSubtree("currentMap")["position"] = position;
            if (to.GetOrDefault("type") as string == "end")
            {
                string mapName = player.GetSubtree("currentMap")["mapName"] as string;
                PlayerState.AddToCounter(call.Account, mapName + "_complete", 1);
                foreach (object name in PlayerState.Component(call.Store, mapName, "Map").GetOrDefault("ResetCounter") as List<object> ?? new List<object>())
                {
                    PlayerState.Part(call.Account, "counters")[(string)name] = 0;
                    PlayerState.Part(call.Account, "flags")[(string)name] = 0;
                }
                player.Remove("currentMap");
            }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// A map's consumed resource: "event_key" is the entry key of the event its mission is
        /// linked to.
        /// </summary>
        private static string ConsumedResource(Store store, Dictionary<string, object> map, Dictionary<string, object> requirement)
        {
            string name = requirement.GetOrDefault("CounterName") as string;
            if (name == "event_key")
            {
                Dictionary<string, object> mission = PlayerState.Component(store, map.GetOrDefault("MissionName") as string, "Mission");
                Dictionary<string, object> linked = PlayerState.Component(store, mission.GetOrDefault("LinkedEvent") as string, "Events");
                name = linked.GetOrDefault("EntryKey") as string ?? "e_resource_coin";
            }
            return name;
        }

        /// <summary>
        /// The node the party stands on, or null off a map.
        /// </summary>
        public static Dictionary<string, object> CurrentNode(Dictionary<string, object> account)
        {
            Dictionary<string, object> currentMap = PlayerState.Section(account, "player").GetSubtree("currentMap");
            List<object> nodes = currentMap != null ? currentMap.GetOrDefault("nodes") as List<object> : null;
            int position = currentMap != null ? Convert.ToInt32(currentMap.GetOrDefault("position") ?? 0) : 0;
            return nodes != null && position < nodes.Count ? nodes[position] as Dictionary<string, object> : null;
        }
    }
}
