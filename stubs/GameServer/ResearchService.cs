// Stand-in for the game server's research: starting a research on an idle researcher and collecting it (finishing a rushed one for gems).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class ResearchService
    {
        public const int FREE_FINISH_SECONDS = 300;

        public static void Register(Server server)
        {
            server.Handlers["research.start"] = Start;
            server.Handlers["research.collect"] = Collect;
        }

        private static Dictionary<string, object> Researcher(Call call)
        {
            string id = Convert.ToString(call.Args.GetOrDefault("researcherId"));
            return PlayerState.Part(call.Account, "research").GetSubtree("researchers").GetSubtree(id);
        }

        private static List<object> Completed(Dictionary<string, object> account)
        {
            Dictionary<string, object> research = PlayerState.Part(account, "research");
            if (!(research.GetOrDefault("completed") is List<object>))
            {
                research["completed"] = new List<object>();
            }
            return (List<object>)research["completed"];
        }

        /// <summary>
        /// An idle researcher starts a research not yet completed and not running elsewhere, when
        /// the player can pay its Costs; it runs its ResearchTime.
        /// </summary>
        public static Dictionary<string, object> Start(Call call)
        {
            string researchId = call.Args.GetOrDefault("researchId") as string;
            Dictionary<string, object> research = PlayerState.Component(call.Store, researchId, "Research");
            Dictionary<string, object> researcher = Researcher(call);
            if (research == null || researcher == null)
            {
                return Server.Refuse("Unknown");
            }
            if (researcher.GetOrDefault("status") as string == "active")
            {
                return Server.Refuse("ResearcherBusy");
            }
            if (Completed(call.Account).Contains(researchId))
            {
                return Server.Refuse("AlreadyResearched");
            }
            foreach (object other in PlayerState.Part(call.Account, "research").GetSubtree("researchers").Values)
            {
                Dictionary<string, object> otherResearcher = other as Dictionary<string, object>;
                if (otherResearcher.GetOrDefault("status") as string == "active" && otherResearcher.GetOrDefault("research_name") as string == researchId)
                {
                    return Server.Refuse("AlreadyRunning");
                }
            }
            Dictionary<string, object> costs = research.GetSubtree("Costs") ?? new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> cost in costs)
            {
                if (PlayerState.Resource(call.Account, cost.Key) < Convert.ToDouble(cost.Value))
                {
                    return Server.Refuse("NotEnoughResources");
                }
            }
            foreach (KeyValuePair<string, object> cost in costs)
            {
                PlayerState.Grant(call.Account, cost.Key, -Convert.ToDouble(cost.Value));
            }
            long now = PlayerState.NowMs();
            researcher["status"] = "active";
            researcher["research_name"] = researchId;
            researcher["time_start"] = now;
            researcher["time_end"] = now + (long)(Convert.ToDouble(research.GetOrDefault("ResearchTime") ?? 0) * 1000);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["researcher"] = researcher;
            return reply;
        }

        /// <summary>
        /// Collects the researcher's research: one still running is finished for gems (its whole
        /// seconds left at e_resource_time_second's PremiumConversionRate, free in the last five
        /// minutes or a VIP's researchEarlyTime); then its ResourceGrants and CounterGrants are
        /// given, it counts as completed and the researcher is idle again.
        /// </summary>
        public static Dictionary<string, object> Collect(Call call)
        {
            Dictionary<string, object> researcher = Researcher(call);
            if (researcher == null || researcher.GetOrDefault("status") as string != "active")
            {
                return Server.Refuse("NothingToCollect");
            }
            string researchId = researcher["research_name"] as string;
            double secondsLeft = Math.Floor(Math.Max(0, (Convert.ToDouble(researcher["time_end"]) - PlayerState.NowMs()) / 1000));
            double gemCost = 0;
            if (secondsLeft > FreeFinishSeconds(call))
            {
                Dictionary<string, object> time = PlayerState.Component(call.Store, "e_resource_time_second", "Resource");
                double rate = time != null ? Convert.ToDouble(time.GetOrDefault("PremiumConversionRate") ?? 0) : 0;
                gemCost = Math.Ceiling(secondsLeft * rate);
            }
            if (PlayerState.Resource(call.Account, "e_resource_premiumgem") < gemCost)
            {
                return Server.Refuse("NotEnoughGems");
            }
            PlayerState.Grant(call.Account, "e_resource_premiumgem", -gemCost);
            Dictionary<string, object> research = PlayerState.Component(call.Store, researchId, "Research") ?? new Dictionary<string, object>();
            foreach (object grantObj in research.GetOrDefault("Grants") as List<object> ?? new List<object>())
            {
                Dictionary<string, object> grant = grantObj as Dictionary<string, object>;
                Dictionary<string, object> parameters = grant.GetSubtree("Params") ?? grant;
                string grantType = grant.GetOrDefault("GrantType") as string ?? "ResourceGrant";
                string id = parameters.GetOrDefault("EntityTemplateId") as string;
                double quantity = Convert.ToDouble(parameters.GetOrDefault("Quantity") ?? 1);
                if (grantType == "ResourceGrant")
                {
                    PlayerState.Grant(call.Account, id, quantity);
                }
                else if (grantType == "CounterGrant")
                {
                    PlayerState.AddToCounter(call.Account, id, (int)quantity);
                }
            }
            if (!Completed(call.Account).Contains(researchId))
            {
                Completed(call.Account).Add(researchId);
            }
            researcher["status"] = "idle";
            researcher["research_name"] = "";
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["research"] = researchId;
            reply["gemCost"] = gemCost;
            reply["researcher"] = researcher;
            return reply;
        }

        /// <summary>
        /// Five minutes, or for a VIP (resource e_resource_vip_level above 0) the researchEarlyTime
        /// of their level in the "e_vip" entity.
        /// </summary>
        private static double FreeFinishSeconds(Call call)
        {
            int level = (int)PlayerState.Resource(call.Account, "e_resource_vip_level");
            List<object> levels = PlayerState.Component(call.Store, "e_vip", "Vip").GetOrDefault("Levels") as List<object>;
            if (level <= 0 || levels == null || levels.Count == 0)
            {
                return FREE_FINISH_SECONDS;
            }
            Dictionary<string, object> perks = levels[Math.Min(level, levels.Count) - 1] as Dictionary<string, object>;
            return Convert.ToDouble(perks.GetOrDefault("researchEarlyTime") ?? 0);
        }
    }
}
