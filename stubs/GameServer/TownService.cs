// Stand-in for the game server's town calls: harvesting the town's harvesters and the app-review reward.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class TownService
    {
        public static void Register(Server server)
        {
            server.Handlers["town.harvest"] = Harvest;
            server.Handlers["town.rateAppReward"] = RateAppReward;
            server.Handlers["achievement.progress"] = AchievementProgress;
        }

        /// <summary>
        /// Grants what a harvester produced since its last harvest (its Harvest component's
        /// ProductionRate per minute, at most ProductionCapacity), no more than the player's store
        /// (the resource's "_capacity" resource) has room for, and restarts it.
        /// </summary>
        public static Dictionary<string, object> Harvest(Call call)
        {
            string harvesterId = call.Args.GetOrDefault("harvesterId") as string;
            Dictionary<string, object> harvest = PlayerState.Component(call.Store, harvesterId, "Harvest");
            if (harvest == null)
            {
                return Server.Refuse("UnknownHarvester");
            }
            string resource = harvest["ResourceName"] as string;
            double rate = Convert.ToDouble(harvest["ProductionRate"]);
            double capacity = Convert.ToDouble(harvest["ProductionCapacity"]);
            Dictionary<string, object> state = PlayerState.Section(PlayerState.Section(call.Account, "harvesters"), harvesterId);
            long now = PlayerState.NowMs();
            double seconds = (now - Convert.ToDouble(state.GetOrDefault("lastHarvest") ?? 0)) / 1000;
            double produced = Math.Min(capacity, Math.Floor(seconds * rate / 60));
            double room = PlayerState.Resource(call.Account, resource + "_capacity") - PlayerState.Resource(call.Account, resource);
            double amount = Math.Min(produced, room);
            if (amount <= 0)
            {
                return Server.Refuse(room <= 0 ? "StorageFull" : "NothingToHarvest");
            }
            PlayerState.Grant(call.Account, resource, amount);
            state["lastHarvest"] = now;
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["resource"] = resource;
            reply["amount"] = amount;
            reply["lastHarvest"] = now;
            return reply;
        }

        /// <summary>
        /// The reward for rating the app (the settings' "rateAppReward": {"resource", "amount"}),
        /// once per account.
        /// </summary>
        public static Dictionary<string, object> RateAppReward(Call call)
        {
            Dictionary<string, object> reward = call.Store.Settings.GetSubtree("rateAppReward");
            if (reward == null)
            {
                return Server.Refuse("NoReward");
            }
            if (PlayerState.Counter(call.Account, "rate_app_rewarded") > 0)
            {
                return Server.Refuse("AlreadyRewarded");
            }
            PlayerState.Grant(call.Account, reward["resource"] as string, Convert.ToDouble(reward["amount"]));
            PlayerState.AddToCounter(call.Account, "rate_app_rewarded", 1);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["resource"] = reward["resource"];
            reply["amount"] = reward["amount"];
            return reply;
        }

        /// <summary>
        /// Raises an "achievement_" counter to the given value; it never goes down.
        /// </summary>
        public static Dictionary<string, object> AchievementProgress(Call call)
        {
            string counter = call.Args.GetOrDefault("counter") as string ?? "";
            if (!counter.StartsWith("achievement_"))
            {
                return Server.Refuse("NotAnAchievement");
            }
            int value = Convert.ToInt32(call.Args.GetOrDefault("value") ?? 0);
            PlayerState.AddToCounter(call.Account, counter, Math.Max(0, value - PlayerState.Counter(call.Account, counter)));
            return new Dictionary<string, object>();
        }
    }
}
