// Stand-in for the game server's passive quests: starting a quest (paying its cost) and claiming it once its time has passed.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class QuestService
    {
        public static void Register(Server server)
        {
            server.Handlers["quest.start"] = Start;
            server.Handlers["quest.finish"] = Finish;
        }

        private static Dictionary<string, object> Active(Dictionary<string, object> account)
        {
            return PlayerState.Section(PlayerState.Section(account, "quests"), "active");
        }

        /// <summary>
        /// Checks the quest is not running, that the player has its RequiredResources (which it
        /// costs) and sends one hero per RequiredCards entry, none of them on another quest; then
        /// it runs DurationMinutes.
        /// </summary>
        public static Dictionary<string, object> Start(Call call)
        {
            string questId = call.Args.GetOrDefault("questId") as string;
            Dictionary<string, object> quest = PlayerState.Component(call.Store, questId, "Quest");
            if (quest == null)
            {
                return Server.Refuse("UnknownQuest");
            }
            Dictionary<string, object> active = Active(call.Account);
            if (active.ContainsKey(questId))
            {
                return Server.Refuse("AlreadyActive");
            }
            List<object> cards = call.Args.GetOrDefault("cards") as List<object> ?? new List<object>();
            List<object> requiredCards = quest.GetOrDefault("RequiredCards") as List<object> ?? new List<object>();
            if (cards.Count < requiredCards.Count)
            {
                return Server.Refuse("MissingHeroes");
            }
            foreach (object other in active.Values)
            {
                foreach (object card in (other as Dictionary<string, object>).GetOrDefault("cards") as List<object> ?? new List<object>())
                {
                    if (cards.Contains(card))
                    {
                        return Server.Refuse("HeroBusy");
                    }
                }
            }
            List<object> costs = quest.GetOrDefault("RequiredResources") as List<object> ?? new List<object>();
            foreach (object costObj in costs)
            {
                Dictionary<string, object> cost = costObj as Dictionary<string, object>;
                if (PlayerState.Resource(call.Account, cost["CounterName"] as string) < Convert.ToDouble(cost["Value"]))
                {
                    return Server.Refuse("NotEnoughResources");
                }
            }
            foreach (object costObj in costs)
            {
                Dictionary<string, object> cost = costObj as Dictionary<string, object>;
                PlayerState.Grant(call.Account, cost["CounterName"] as string, -Convert.ToDouble(cost["Value"]));
            }
            long endTime = PlayerState.NowMs() + (long)(Convert.ToDouble(quest["DurationMinutes"]) * 60000);
            Dictionary<string, object> running = new Dictionary<string, object>();
            running["endTime"] = endTime;
            running["cards"] = cards;
            active[questId] = running;
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["endTime"] = endTime;
            return reply;
        }

        /// <summary>
        /// Grants a finished quest's BaseReward and its region renown (one Collection per minute
        /// of the quest) and ends it; a quest still running is refused.
        /// </summary>
        public static Dictionary<string, object> Finish(Call call)
        {
            string questId = call.Args.GetOrDefault("questId") as string;
            Dictionary<string, object> active = Active(call.Account);
            Dictionary<string, object> running = active.GetSubtree(questId ?? "");
            Dictionary<string, object> quest = PlayerState.Component(call.Store, questId, "Quest");
            if (running == null || quest == null)
            {
                return Server.Refuse("NotActive");
            }
            if (Convert.ToDouble(running["endTime"]) > PlayerState.NowMs())
            {
                return Server.Refuse("NotFinished");
            }
            Dictionary<string, object> grants = new Dictionary<string, object>();
            foreach (object rewardObj in quest.GetOrDefault("BaseReward") as List<object> ?? new List<object>())
            {
                Dictionary<string, object> reward = rewardObj as Dictionary<string, object>;
                AddGrant(grants, reward["EntityTemplateId"] as string, Convert.ToDouble(reward["Quantity"]));
            }
            string renown = quest.GetOrDefault("Collection") as string;
            if (!string.IsNullOrEmpty(renown))
            {
                AddGrant(grants, renown, Convert.ToDouble(quest["DurationMinutes"]));
            }
            foreach (KeyValuePair<string, object> grant in grants)
            {
                PlayerState.Grant(call.Account, grant.Key, Convert.ToDouble(grant.Value));
            }
            active.Remove(questId);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["grants"] = grants;
            return reply;
        }

        private static void AddGrant(Dictionary<string, object> grants, string resource, double amount)
        {
            grants[resource] = Convert.ToDouble(grants.GetOrDefault(resource) ?? 0) + amount;
        }
    }
}
