// Stand-in for the game server's battle service: encounters begun and settled (XP and level-ups
// for the squad, worked out as the client's LevelUpComponent does), captures, and leaving a map.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class BattleService
    {
        public const string TUNING_ENTITY = "e_game_tuning";
        public const string DEFAULT_CURVE = "e_normal_level_curve";

        private static readonly Random s_Random = new Random();

        public static void Register(Server server)
        {
            server.Handlers["battle.beginEncounter"] = BeginEncounter;
            server.Handlers["battle.endEncounter"] = EndEncounter;
            server.Handlers["battle.capture"] = Capture;
            server.Handlers["battle.clearMap"] = ClearMap;
        }

        private static int Int(Dictionary<string, object> data, string key, int defaultValue)
        {
            object value = data.GetOrDefault(key);
            return value != null ? Convert.ToInt32(value) : defaultValue;
        }

        private static double Number(Dictionary<string, object> data, string key, double defaultValue)
        {
            object value = data.GetOrDefault(key);
            return value != null ? Convert.ToDouble(value) : defaultValue;
        }

        /// <summary>
        /// Notes the encounter being fought: {"battle": {"encounterId"}} on the account.
        /// </summary>
        public static Dictionary<string, object> BeginEncounter(Call call)
        {
            string encounterId = call.Args.GetOrDefault("encounterId") as string;
            if (PlayerState.Component(call.Store, encounterId, "Encounter") == null)
            {
                return Server.Refuse("UnknownEncounter");
            }
            Dictionary<string, object> battle = new Dictionary<string, object>();
            battle["encounterId"] = encounterId;
            call.Account["battle"] = battle;
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Settles the encounter begun. On a win the map's encounter node the party stands on is
        /// beaten, and each named squad card gains the XP the foes are worth at its level; it
        /// answers {"cards": {entityId: {"currentLevel", "xpInLevel"}}, "resources": {id: amount}}
        /// (the commander's level-up rewards).
        /// </summary>
        public static Dictionary<string, object> EndEncounter(Call call)
        {
            string encounterId = call.Args.GetOrDefault("encounterId") as string;
            Dictionary<string, object> battle = call.Account.GetSubtree("battle");
            if (battle == null || battle.GetOrDefault("encounterId") as string != encounterId)
            {
                return Server.Refuse("NoEncounterBegun");
            }
            call.Account.Remove("battle");
            Dictionary<string, object> reply = new Dictionary<string, object>();
            Dictionary<string, object> cards = new Dictionary<string, object>();
            Dictionary<string, object> resources = new Dictionary<string, object>();
            reply["cards"] = cards;
            reply["resources"] = resources;
            if (!(call.Args.GetOrDefault("won") is bool) || !(bool)call.Args["won"])
            {
                return reply;
            }
            Dictionary<string, object> node = MapService.CurrentNode(call.Account);
            if (node != null && node.GetOrDefault("type") as string == "encounter")
            {
                node["type"] = "beat";
            }
            List<object> foes = PlayerState.Component(call.Store, encounterId, "Encounter").GetOrDefault("Foes") as List<object> ?? new List<object>();
            int levels = 0;
            foreach (object foe in foes)
            {
                levels += Int((foe as Dictionary<string, object>), "Level", 1);
            }
            float avgEnemyLevel = foes.Count > 0 ? (float)levels / foes.Count : 1f;
            List<object> cardIds = call.Args.GetOrDefault("cards") as List<object> ?? new List<object>();
            foreach (object cardObj in PlayerState.List(call.Account, "deck", "cards"))
            {
                Dictionary<string, object> card = cardObj as Dictionary<string, object>;
                string entityId = card.GetOrDefault("entityId") as string;
                if (entityId != null && cardIds.Contains(entityId))
                {
                    cards[entityId] = GrantXP(call.Store, call.Account, card, foes.Count, avgEnemyLevel, resources);
                }
            }
            return reply;
        }

        /// <summary>
        /// The client's LevelUpComponent.XPFormula (no random part, base multiplier 1), added to
        /// the card as AddXP does.
        /// </summary>
        private static Dictionary<string, object> GrantXP(Store store, Dictionary<string, object> account, Dictionary<string, object> card, int numEnemies, float avgEnemyLevel, Dictionary<string, object> resources)
        {
            int level = Int(PlayerState.Section(PlayerState.Section(card, "persistentData"), "LevelUp"), "currentLevel", 1);
            Dictionary<string, object> tuning = PlayerState.Component(store, TUNING_ENTITY, "GameTuning") ?? new Dictionary<string, object>();
            float baseXp = (float)Number(tuning, "GlobalBaseXP", 0);
            float globalMulti = (float)Number(tuning, "GlobalXPMod", 1);
            float maxXp = (float)Number(tuning, "MaxXpGrant", 0);
            float minXp = (float)Number(tuning, "MinXpGrant", 0);
            float finalMulti = 1f;
            float xp = finalMulti * numEnemies * (baseXp + baseXp * ((avgEnemyLevel - level) / level));
            float clampedXP = Math.Min(Math.Max(xp, minXp), maxXp);
            return AddXP(store, account, card, (int)Math.Ceiling(globalMulti * clampedXP), resources);
        }

        /// <summary>
        /// Gives each card of the squad the same XP (a won map PvP fight's stake); answers
        /// {entityId: {"currentLevel", "xpInLevel"}}.
        /// </summary>
        public static Dictionary<string, object> GrantSquadXP(Store store, Dictionary<string, object> account, int xp, Dictionary<string, object> resources)
        {
            Dictionary<string, object> cards = new Dictionary<string, object>();
            Dictionary<string, object> slots = PlayerState.Section(PlayerState.Section(account, "deck"), "squad").GetSubtree("slots") ?? new Dictionary<string, object>();
            foreach (object cardObj in PlayerState.List(account, "deck", "cards"))
            {
                Dictionary<string, object> card = cardObj as Dictionary<string, object>;
                string entityId = card.GetOrDefault("entityId") as string;
                if (entityId != null && slots.ContainsKey(entityId))
                {
                    cards[entityId] = AddXP(store, account, card, xp, resources);
                }
            }
            return cards;
        }

        /// <summary>
        /// The client's level-ups: a level each time the XP covers the next level's step, up to
        /// the rank's cap (10 + 10 per rank), where XP is held one short of the next step. A
        /// commander's level-up refills energy and PvP energy and gives a gem (5 at every fifth
        /// level).
        /// </summary>
        private static Dictionary<string, object> AddXP(Store store, Dictionary<string, object> account, Dictionary<string, object> card, int xpToAdd, Dictionary<string, object> resources)
        {
            string templateId = card.GetOrDefault("template_name") as string;
            Dictionary<string, object> persistent = PlayerState.Section(card, "persistentData");
            Dictionary<string, object> levelUp = PlayerState.Section(persistent, "LevelUp");
            int level = Int(levelUp, "currentLevel", 1);
            int xpInLevel = Int(levelUp, "xpInLevel", 0);
            Dictionary<string, object> training = persistent.GetSubtree("Training");
            int levelCap = 10 + 10 * (training != null ? Int(training, "RankLevel", 0) : 0);
            Dictionary<string, object> cardLevelUp = PlayerState.Component(store, templateId, "LevelUp");
            string curve = (cardLevelUp != null ? cardLevelUp.GetOrDefault("CurveName") as string : null) ?? DEFAULT_CURVE;
            Dictionary<string, object> stats = PlayerState.Component(store, templateId, "Statistics");
            bool isCommander = stats != null && stats.GetOrDefault("ClassType") as string == "commander";

            xpInLevel += xpToAdd;
            while (true)
            {
                int required = XpRequiredForLevel(store, curve, level + 1);
                if (levelCap <= level)
                {
                    if (xpInLevel >= required)
                    {
                        xpInLevel = required - 1;
                    }
                    break;
                }
                if (xpInLevel < required)
                {
                    break;
                }
                level++;
                xpInLevel -= required;
                if (isCommander)
                {
                    Refill(store, account, "e_resource_energy", resources);
                    Refill(store, account, "e_resource_pvp_energy", resources);
                    PlayerState.Grant(account, "e_resource_premiumgem", level % 5 == 0 ? 5 : 1);
                    resources["e_resource_premiumgem"] = PlayerState.Resource(account, "e_resource_premiumgem");
                }
            }
            levelUp["currentLevel"] = level;
            levelUp["xpInLevel"] = xpInLevel;
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["currentLevel"] = level;
            result["xpInLevel"] = xpInLevel;
            return result;
        }

        /// <summary>
        /// The XP to go from level - 1 to level on the curve; past its end, its last step's.
        /// </summary>
        private static int XpRequiredForLevel(Store store, string curve, int level)
        {
            List<object> data = (PlayerState.Component(store, curve, "LevelCurve") ?? new Dictionary<string, object>()).GetOrDefault("CurveData") as List<object>;
            if (data == null || data.Count == 0)
            {
                return int.MaxValue;
            }
            int index = Math.Max(0, Math.Min(level - 1, data.Count - 1));
            return Int(data[index] as Dictionary<string, object>, "XpDistance", 0);
        }

        /// <summary>
        /// Fills a resource to its cap, as Player.RefillEnergy does.
        /// </summary>
        private static void Refill(Store store, Dictionary<string, object> account, string resourceId, Dictionary<string, object> resources)
        {
            ModelService.ApplyRegen(store, account, resourceId);
            Dictionary<string, object> resource = PlayerState.Component(store, resourceId, "Resource");
            string capacityId = resource != null && resource.GetOrDefault("MaxQuantityResource") is string ? (string)resource["MaxQuantityResource"] : resourceId + "_capacity";
            double capacity = PlayerState.Resource(account, capacityId);
            if (PlayerState.Resource(account, resourceId) < capacity)
            {
                PlayerState.Part(account, "resources")[resourceId] = capacity;
            }
            resources[resourceId] = PlayerState.Resource(account, resourceId);
        }

        /// <summary>
        /// Spends a capture item on a hero of the encounter being fought; with the item's Capture
        /// Chance the hero joins the deck at its level. Answers {"captured", "card", "resources":
        /// {item: count left}}.
        /// </summary>
        public static Dictionary<string, object> Capture(Call call)
        {
            string itemId = call.Args.GetOrDefault("item") as string;
            string heroId = call.Args.GetOrDefault("hero") as string;
            int level = Int(call.Args, "level", 1);
            Dictionary<string, object> capture = PlayerState.Component(call.Store, itemId, "Capture");
            Dictionary<string, object> battle = call.Account.GetSubtree("battle");
            Dictionary<string, object> reply;
            if (capture == null || PlayerState.Resource(call.Account, itemId) < 1)
            {
                reply = Server.Refuse("NoCaptureItem");
            }
            else if (battle == null || !IsFoeOf(call.Store, battle.GetOrDefault("encounterId") as string, heroId) || !PlayerState.Tags(call.Store, heroId).Contains("card"))
            {
                reply = Server.Refuse("NotCapturable");
            }
            else
            {
                reply = new Dictionary<string, object>();
                PlayerState.Grant(call.Account, itemId, -1);
                bool captured = s_Random.NextDouble() < Number(capture, "Chance", 0);
                reply["captured"] = captured;
                if (captured)
                {
                    ModelService.AddCard(call.Account, heroId, Guid.NewGuid().ToString("N"));
                    List<object> cards = PlayerState.List(call.Account, "deck", "cards");
                    Dictionary<string, object> card = cards[cards.Count - 1] as Dictionary<string, object>;
                    PlayerState.Section(PlayerState.Section(card, "persistentData"), "LevelUp")["currentLevel"] = Math.Max(1, level);
                    reply["card"] = Store.Copy(card);
                }
            }
            Dictionary<string, object> resources = new Dictionary<string, object>();
            resources[itemId ?? ""] = PlayerState.Resource(call.Account, itemId ?? "");
            reply["resources"] = resources;
            return reply;
        }

        private static bool IsFoeOf(Store store, string encounterId, string heroId)
        {
            Dictionary<string, object> encounter = PlayerState.Component(store, encounterId, "Encounter");
            List<object> foes = encounter != null ? encounter.GetOrDefault("Foes") as List<object> : null;
            if (foes == null)
            {
                return false;
            }
            foreach (object foe in foes)
            {
                if ((foe as Dictionary<string, object>).GetOrDefault("Name") as string == heroId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the player off their map (the named one, or whichever they are on).
        /// </summary>
        public static Dictionary<string, object> ClearMap(Call call)
        {
            string mapName = call.Args.GetOrDefault("mapName") as string;
            Dictionary<string, object> player = PlayerState.Section(call.Account, "player");
            Dictionary<string, object> currentMap = player.GetSubtree("currentMap");
            if (currentMap != null && (mapName == null || currentMap.GetOrDefault("mapName") as string == mapName))
            {
                player.Remove("currentMap");
            }
            return new Dictionary<string, object>();
        }
    }
}
