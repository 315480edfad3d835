// Stand-in for the game server's card pack service: opening a pack (its cost taken, its cards
// rolled from its loot table into the deck), claiming a pack's collection reward, and the refused
// admin card grant.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class HeroesService
    {
        private static readonly Random s_Random = new Random();

        public static void Register(Server server)
        {
            server.Handlers["cardpack.open"] = OpenCardPack;
            server.Handlers["cardpack.claimCollection"] = ClaimCardCollection;
            server.Handlers["admin.createTestCard"] = CreateTestCard;
        }

        /// <summary>
        /// Takes the pack's purchase costs from the player and rolls its cards into the deck.
        /// Replies {"cards": [persistent card], "grants": [], "resources": {currency: balance}}.
        /// </summary>
        public static Dictionary<string, object> OpenCardPack(Call call)
        {
            string packId = call.Args.GetOrDefault("cardPackId") as string;
            Dictionary<string, object> pack = PlayerState.Component(call.Store, packId, "CardPack");
            if (pack == null)
            {
                return Server.Refuse("UnknownCardPack");
            }
            if (!HasRoom(call.Account, pack))
            {
                return Server.Refuse("LibraryFull");
            }
            Dictionary<string, object> resources = PlayerState.Part(call.Account, "resources");
            List<object> costs = PurchaseCosts(call.Store, packId);
            foreach (object costObj in costs)
            {
                Dictionary<string, object> cost = (Dictionary<string, object>)costObj;
                if (PlayerState.Number(resources.GetOrDefault(cost["CounterName"] as string)) < PlayerState.Number(cost["Value"]))
                {
                    return Server.Refuse("NotEnoughResources");
                }
            }
            Dictionary<string, object> balances = new Dictionary<string, object>();
            foreach (object costObj in costs)
            {
                Dictionary<string, object> cost = (Dictionary<string, object>)costObj;
                string currency = cost["CounterName"] as string;
                resources[currency] = PlayerState.Number(resources.GetOrDefault(currency)) - PlayerState.Number(cost["Value"]);
                balances[currency] = resources[currency];
            }
            Dictionary<string, object> reply = Roll(call, pack);
            reply["resources"] = balances;
            return reply;
        }

        /// <summary>
        /// Once the player has owned every hero of the pack's collection, grants one free roll of
        /// the pack, once (counter "&lt;pack without _multi&gt;_collection").
        /// </summary>
        public static Dictionary<string, object> ClaimCardCollection(Call call)
        {
            string packId = call.Args.GetOrDefault("cardPackId") as string;
            Dictionary<string, object> pack = PlayerState.Component(call.Store, packId, "CardPack");
            if (pack == null)
            {
                return Server.Refuse("UnknownCardPack");
            }
            List<object> collection = pack.GetOrDefault("Collection") as List<object> ?? new List<object>();
            Dictionary<string, object> history = PlayerState.Part(call.Account, "history");
            if (collection.Count == 0)
            {
                return Server.Refuse("NoCollection");
            }
            foreach (object heroId in collection)
            {
                if (PlayerState.Number(history.GetOrDefault(heroId + "_owned")) <= 0)
                {
                    return Server.Refuse("CollectionIncomplete");
                }
            }
            Dictionary<string, object> counters = PlayerState.Part(call.Account, "counters");
            string counterName = packId.Replace("_multi", string.Empty) + "_collection";
            if (PlayerState.Number(counters.GetOrDefault(counterName)) > 0)
            {
                return Server.Refuse("AlreadyClaimed");
            }
            if (!HasRoom(call.Account, pack))
            {
                return Server.Refuse("LibraryFull");
            }
            counters[counterName] = 1;
            return Roll(call, pack);
        }

        public static Dictionary<string, object> CreateTestCard(Call call)
        {
            return Server.Refuse("AdminGrantRefused");
        }

        /// <summary>
        /// Rolls the pack's Quantity cards from its loot table (the table's rolls taken in turn, an
        /// entry picked by weight), adds them to the deck and notes each as owned.
        /// </summary>
        private static Dictionary<string, object> Roll(Call call, Dictionary<string, object> pack)
        {
            Dictionary<string, object> loot = PlayerState.Component(call.Store, pack.GetOrDefault("LootTable") as string, "Loot");
            List<object> rolls = loot != null ? loot.GetOrDefault("Rolls") as List<object> : null;
            List<object> deckCards = PlayerState.List(call.Account, "deck", "cards");
            Dictionary<string, object> history = PlayerState.Part(call.Account, "history");
            List<object> cards = new List<object>();
            int quantity = (int)PlayerState.Number(pack.GetOrDefault("Quantity") ?? 1);
            for (int i = 0; rolls != null && rolls.Count > 0 && i < quantity; i++)
            {
                Dictionary<string, object> roll = (Dictionary<string, object>)rolls[i % rolls.Count];
                string templateName = Pick(roll.GetOrDefault("Contents") as List<object>);
                if (templateName == null)
                {
                    continue;
                }
                Dictionary<string, object> levelUp = new Dictionary<string, object>();
                levelUp["currentLevel"] = 1;
                levelUp["xpInLevel"] = 0;
                Dictionary<string, object> persistentData = new Dictionary<string, object>();
                persistentData["LevelUp"] = levelUp;
                Dictionary<string, object> card = new Dictionary<string, object>();
                card["template_name"] = templateName;
                card["entityId"] = Guid.NewGuid().ToString("N");
                card["persistentData"] = persistentData;
                deckCards.Add(card);
                cards.Add(Store.Copy(card));
                history[templateName + "_owned"] = PlayerState.Number(history.GetOrDefault(templateName + "_owned")) + 1;
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["cards"] = cards;
            reply["grants"] = new List<object>();
            return reply;
        }

        /// <summary>
        /// A loot entry is a template id (weight 1) or {"Weight": n, "Params": {"EntityTemplateId"}}.
        /// </summary>
        private static string Pick(List<object> contents)
        {
            if (contents == null || contents.Count == 0)
            {
                return null;
            }
            double total = 0;
            foreach (object entry in contents)
            {
                total += Weight(entry);
            }
            double pick = s_Random.NextDouble() * total;
            foreach (object entry in contents)
            {
                pick -= Weight(entry);
                if (pick < 0)
                {
                    return TemplateOf(entry);
                }
            }
            return TemplateOf(contents[contents.Count - 1]);
        }

        private static double Weight(object entry)
        {
            Dictionary<string, object> dict = entry as Dictionary<string, object>;
            return dict != null && dict.ContainsKey("Weight") ? PlayerState.Number(dict["Weight"]) : 1;
        }

        private static string TemplateOf(object entry)
        {
            Dictionary<string, object> dict = entry as Dictionary<string, object>;
            return dict != null ? dict.GetSubtree("Params").GetOrDefault("EntityTemplateId") as string : entry as string;
        }

        private static bool HasRoom(Dictionary<string, object> account, Dictionary<string, object> pack)
        {
            double capacity = PlayerState.Number(PlayerState.Part(account, "resources").GetOrDefault("e_resource_library_capacity"));
            return PlayerState.List(account, "deck", "cards").Count + PlayerState.Number(pack.GetOrDefault("Quantity") ?? 1) <= capacity;
        }

        private static List<object> PurchaseCosts(Store store, string entityId)
        {
            Dictionary<string, object> costs = PlayerState.Component(store, entityId, "Market").GetSubtree("Costs");
            return costs != null ? costs.GetOrDefault("Purchase") as List<object> ?? new List<object>() : new List<object>();
        }

    }
}
