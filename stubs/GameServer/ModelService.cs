// Stand-in for the game server's player, deck and events services: flags, counters, tickers,
// consumables, arena title rewards, the squad, the live events and the bounty wrap-up claim.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    /// <summary>
    /// Handlers are entered by name into the server's handler table, and each one reads its
    /// arguments from the call, changes parts of the account in place (flags, counters, tickers,
    /// resources, history, deck, events) and replies with a dictionary or a Server.Refuse result.
    /// Every catalog grant goes through ApplyGrant, which picks by grant type. A card grant appends
    /// a level-1 card and raises a "&lt;template&gt;_owned" history count. A loot table is rolled
    /// uniformly over the contents of all its rolls, or the table entity itself is granted when it
    /// lists no contents. GetEvents puts each repeating event's start at the latest cycle boundary,
    /// start + floor((now - start) / repeat) * repeat, and replaces the player's entry when that
    /// start moves. The bounty claim raises the stored streak level to at least the player's
    /// "claimedMemberRewardTierKey", then grants the qualifying thresholds in ascending order.
    /// </summary>
    public static class ModelService
    {
        public const string TITLE_REWARDS_ENTITY = "e_pvp_title_rewards";

        public static void Register(Server server)
        {
            server.Handlers["player.setFlag"] = SetFlag;
            server.Handlers["player.incrementCounter"] = IncrementCounter;
            server.Handlers["player.setTickerPaused"] = SetTickerPaused;
            server.Handlers["player.consume"] = Consume;
            server.Handlers["player.collectTitle"] = CollectTitle;
            server.Handlers["deck.saveSquad"] = SaveSquad;
            server.Handlers["events.getEvents"] = GetEvents;
            server.Handlers["events.loadNextBountyMission"] = LoadNextBountyMission;
        }

        private static Dictionary<string, object> Ok()
        {
            return new Dictionary<string, object>();
        }

        public static Dictionary<string, object> SetFlag(Call call)
        {
            string name = call.Args.GetOrDefault("name") as string;
            if (string.IsNullOrEmpty(name))
            {
                return Server.Refuse("NoFlagName");
            }
            PlayerState.Part(call.Account, "flags")[name] = Convert.ToInt32(call.Args.GetOrDefault("value") ?? 0);
            return Ok();
        }

        public static Dictionary<string, object> IncrementCounter(Call call)
        {
            string name = call.Args.GetOrDefault("name") as string;
            if (string.IsNullOrEmpty(name))
            {
                return Server.Refuse("NoCounterName");
            }
            PlayerState.AddToCounter(call.Account, name, Convert.ToInt32(call.Args.GetOrDefault("amount") ?? 1));
            return Ok();
        }

        /// <summary>
        /// A paused ticker stands still: unpausing moves its start on by the pause's length.
        /// </summary>
        public static Dictionary<string, object> SetTickerPaused(Call call)
        {
            Dictionary<string, object> ticker = PlayerState.Part(call.Account, "tickers").GetSubtree(call.Args.GetOrDefault("name") as string ?? "");
            if (ticker == null)
            {
                return Server.Refuse("NoSuchTicker");
            }
            bool paused = Convert.ToBoolean(call.Args.GetOrDefault("paused") ?? false);
            bool wasPaused = Convert.ToBoolean(ticker.GetOrDefault("paused") ?? false);
            long now = PlayerState.NowMs();
            if (paused && !wasPaused)
            {
                ticker["paused"] = true;
                ticker["pausedAt"] = now;
            }
            else if (!paused && wasPaused)
            {
                double pausedAt = Convert.ToDouble(ticker.GetOrDefault("pausedAt") ?? now);
                ticker["start"] = Convert.ToDouble(ticker.GetOrDefault("start") ?? 0) + Math.Max(0, now - pausedAt);
                ticker["paused"] = false;
            }
            return Ok();
        }

        public static Dictionary<string, object> Consume(Call call)
        {
            string resource = call.Args.GetOrDefault("resource") as string;
            if (PlayerState.Component(call.Store, resource, "Resource") == null && PlayerState.Component(call.Store, resource, "ConsumableResource") == null)
            {
                return Server.Refuse("UnknownResource");
            }
            if (PlayerState.Resource(call.Account, resource) < 1)
            {
                return Server.Refuse("NotEnoughResource");
            }
            PlayerState.Grant(call.Account, resource, -1);
            return Ok();
        }

        /// <summary>
        /// Grants an arena title's reward once, when the player's "pvpTitleLevel" counter has
        /// reached that title. Granted or refused, the reply holds the player's resources, as the
        /// client has already shown the reward.
        /// </summary>
        public static Dictionary<string, object> CollectTitle(Call call)
        {
            int level = Convert.ToInt32(call.Args.GetOrDefault("level") ?? 0);
            Dictionary<string, object> history = PlayerState.Part(call.Account, "history");
            string collectedKey = "title_" + level + "_collected";
            List<object> grants = RewardTable(call.Store, TITLE_REWARDS_ENTITY).GetOrDefault(level.ToString()) as List<object>;
            Dictionary<string, object> reply = Ok();
            if (level <= 0 || PlayerState.Counter(call.Account, "pvpTitleLevel") < level)
            {
                reply = Server.Refuse("TitleNotReached");
            }
            else if (history.ContainsKey(collectedKey))
            {
                reply = Server.Refuse("TitleAlreadyCollected");
            }
            else if (grants == null)
            {
                reply = Server.Refuse("NoTitleReward");
            }
            else
            {
                foreach (object grant in grants)
                {
                    ApplyGrant(call.Store, call.Account, grant as Dictionary<string, object>, null);
                }
                history[collectedKey] = 1;
            }
            reply["resources"] = PlayerState.Part(call.Account, "resources");
            return reply;
        }

        /// <summary>
        /// Keeps the squad: the formation and each placed card's slot index; every card must be
        /// the player's.
        /// </summary>
        public static Dictionary<string, object> SaveSquad(Call call)
        {
            Dictionary<string, object> deck = PlayerState.Section(call.Account, "deck");
            List<object> cards = deck.GetOrDefault("cards") as List<object> ?? new List<object>();
            HashSet<string> owned = new HashSet<string>();
            foreach (object card in cards)
            {
                Dictionary<string, object> cardData = card as Dictionary<string, object>;
                if (cardData != null && cardData.GetOrDefault("entityId") is string)
                {
                    owned.Add((string)cardData["entityId"]);
                }
            }
            Dictionary<string, object> slots = call.Args.GetSubtree("slots") ?? new Dictionary<string, object>();
            foreach (string entityId in slots.Keys)
            {
                if (!owned.Contains(entityId))
                {
                    return Server.Refuse("NotYourCard");
                }
            }
            Dictionary<string, object> squad = new Dictionary<string, object>();
            squad["configuration"] = call.Args.GetOrDefault("configuration");
            squad["slots"] = slots;
            deck["squad"] = squad;
            return Ok();
        }

        /// <summary>
        /// The events now on, from the store's "eventSchedule": {eventId: {"start": date or ms,
        /// "durationHours", "repeatHours" (optional), "primary": bool}}. An event runs from the
        /// start of its current cycle for its duration, then is "over" until the next cycle; a new
        /// cycle starts the player's data in it afresh (data stored without a start is this cycle's).
        /// </summary>
        public static Dictionary<string, object> GetEvents(Call call)
        {
            Dictionary<string, object> events = PlayerState.Part(call.Account, "events");
            Dictionary<string, object> player = PlayerState.Section(call.Account, "player");
            long now = PlayerState.NowMs();
            foreach (KeyValuePair<string, object> pair in call.Store.Section("eventSchedule"))
            {
                Dictionary<string, object> schedule = pair.Value as Dictionary<string, object>;
                if (schedule == null || PlayerState.Component(call.Store, pair.Key, "Events") == null)
                {
                    continue;
                }
                long start = ToMs(schedule.GetOrDefault("start"));
                if (start > now)
                {
                    events.Remove(pair.Key);
                    continue;
                }
                long duration = (long)(Convert.ToDouble(schedule.GetOrDefault("durationHours") ?? 24) * 3600000);
                long repeat = (long)(Convert.ToDouble(schedule.GetOrDefault("repeatHours") ?? 0) * 3600000);
                if (repeat > 0)
                {
                    start += (now - start) / repeat * repeat;
                }
                long end = start + duration;
                Dictionary<string, object> entry = events.GetSubtree(pair.Key);
                if (entry == null || (entry.ContainsKey("start") && Convert.ToInt64(entry["start"]) != start))
                {
                    entry = new Dictionary<string, object>();
                    entry["extraData"] = new Dictionary<string, object>();
                    events[pair.Key] = entry;
                }
                entry["start"] = start;
                entry["end"] = end;
                entry["status"] = now < end ? "active" : "over";
                if (Convert.ToBoolean(schedule.GetOrDefault("primary") ?? false) && player.GetOrDefault("primaryEvent") == null)
                {
                    player["primaryEvent"] = pair.Key;
                }
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["events"] = events;
            reply["primaryEvent"] = player.GetOrDefault("primaryEvent");
            return reply;
        }

        /// <summary>
        /// The bounty wrap-up's claim: grants every streak reward of the event's currency-total
        /// table crossed since the last claim, up to what the player holds of the event currency
        /// (card rewards become level-1 cards with the entity ids the client made, in order; in a
        /// guild event every reward is a card), records the new streak level and the currency
        /// earned, and readies the event's mission as the next one.
        /// </summary>
        public static Dictionary<string, object> LoadNextBountyMission(Call call)
        {
            string eventId = call.Args.GetOrDefault("eventId") as string;
            Dictionary<string, object> ec = PlayerState.Component(call.Store, eventId, "Events");
            Dictionary<string, object> playerEvent = PlayerState.Part(call.Account, "events").GetSubtree(eventId ?? "");
            if (ec == null || playerEvent == null)
            {
                return Server.Refuse("NoSuchEvent");
            }
            if (playerEvent.GetOrDefault("status") as string == "over")
            {
                return Server.Refuse("EventOver");
            }
            Dictionary<string, object> extraData = PlayerState.Section(playerEvent, "extraData");
            string currency = ec.GetOrDefault("EventCurrencyId") as string;
            int total = (int)Math.Min(Convert.ToDouble(call.Args.GetOrDefault("total") ?? 0), PlayerState.Resource(call.Account, currency));
            int streakLevel = Convert.ToInt32(extraData.GetOrDefault("streakLevel") ?? 0);
            streakLevel = Math.Max(streakLevel, Convert.ToInt32(PlayerState.Section(call.Account, "player").GetOrDefault("claimedMemberRewardTierKey") ?? 0));
            List<object> cardIds = call.Args.GetOrDefault("cardEntityIds") as List<object> ?? new List<object>();
            bool guild = ec.GetOrDefault("EventType") as string == "guild";
            Dictionary<string, object> table = RewardTable(call.Store, ec.GetOrDefault("CurrencyTotalRewards") as string);
            List<int> thresholds = new List<int>();
            foreach (string key in table.Keys)
            {
                int threshold;
                if (int.TryParse(key, out threshold) && streakLevel < threshold && threshold <= total)
                {
                    thresholds.Add(threshold);
                }
            }
            thresholds.Sort();
            int cardIndex = 0;
            foreach (int threshold in thresholds)
            {
                object grants = table[threshold.ToString()];
                foreach (object grantObj in grants as List<object> ?? new List<object> { grants })
                {
                    Dictionary<string, object> grant = grantObj as Dictionary<string, object>;
                    if (guild || GrantType(grant) == "CardGrant")
                    {
                        string entityId = cardIndex < cardIds.Count ? cardIds[cardIndex] as string : Guid.NewGuid().ToString();
                        cardIndex++;
                        AddCard(call.Account, GrantEntity(grant), entityId);
                    }
                    else
                    {
                        ApplyGrant(call.Store, call.Account, grant, null);
                    }
                }
            }
            if (total > streakLevel)
            {
                extraData["streakLevel"] = total;
            }
            extraData["currentMission"] = ec.GetOrDefault("LinkedMission");
            extraData["totalCurrencyEarned"] = PlayerState.Resource(call.Account, currency);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["extraData"] = extraData;
            reply["resources"] = PlayerState.Part(call.Account, "resources");
            return reply;
        }

        /// <summary>
        /// A StreakRewards table of the catalog: {"threshold": [grant]}.
        /// </summary>
        public static Dictionary<string, object> RewardTable(Store store, string entityId)
        {
            return PlayerState.Component(store, entityId, "StreakRewards") ?? new Dictionary<string, object>();
        }

        public static string GrantType(Dictionary<string, object> grant)
        {
            return grant.GetOrDefault("GrantType") as string ?? "ResourceGrant";
        }

        public static string GrantEntity(Dictionary<string, object> grant)
        {
            Dictionary<string, object> parameters = grant.GetSubtree("Params") ?? grant;
            return (parameters.GetOrDefault("EntityTemplateId") ?? grant.GetOrDefault("EntityTemplateId")) as string;
        }

        public static double GrantQuantity(Dictionary<string, object> grant)
        {
            Dictionary<string, object> parameters = grant.GetSubtree("Params") ?? grant;
            return Convert.ToDouble(parameters.GetOrDefault("Quantity") ?? grant.GetOrDefault("Quantity") ?? 1);
        }

        /// <summary>
        /// Applies a grant (the client's Grant format) to the account: resources, counters, cards
        /// (new level-1 cards) and loot tables (one roll of the table's contents per unit).
        /// </summary>
        public static void ApplyGrant(Store store, Dictionary<string, object> account, Dictionary<string, object> grant, Random random)
        {
            if (grant == null)
            {
                return;
            }
            string entity = GrantEntity(grant);
            double quantity = GrantQuantity(grant);
            switch (GrantType(grant))
            {
                case "CardGrant":
                    for (int i = 0; i < (int)quantity; i++)
                    {
                        AddCard(account, entity, Guid.NewGuid().ToString());
                    }
                    break;
                case "CounterGrant":
                    PlayerState.AddToCounter(account, entity, (int)quantity);
                    break;
                case "GuildResourceGrant":
                    break;
                case "LootTableGrant":
                    List<string> rolls = LootRolls(store, entity);
                    if (rolls.Count == 0)
                    {
                        PlayerState.Grant(account, entity, quantity);
                        break;
                    }
                    random = random ?? new Random();
                    for (int i = 0; i < (int)quantity; i++)
                    {
                        string rolled = rolls[random.Next(rolls.Count)];
                        if (PlayerState.Tags(store, rolled).Contains("card"))
                        {
                            AddCard(account, rolled, Guid.NewGuid().ToString());
                        }
                        else
                        {
                            PlayerState.Grant(account, rolled, 1);
                        }
                    }
                    break;
                default:
                    PlayerState.Grant(account, entity, quantity);
                    break;
            }
        }

        private static List<string> LootRolls(Store store, string lootTable)
        {
            List<string> result = new List<string>();
            Dictionary<string, object> loot = PlayerState.Component(store, lootTable, "Loot");
            foreach (object roll in (loot.GetOrDefault("Rolls") as List<object>) ?? new List<object>())
            {
                foreach (object content in ((roll as Dictionary<string, object>).GetOrDefault("Contents") as List<object>) ?? new List<object>())
                {
                    string id = content as string ?? ((content as Dictionary<string, object>).GetSubtree("Params").GetOrDefault("EntityTemplateId") as string);
                    if (id != null)
                    {
                        result.Add(id);
                    }
                }
            }
            return result;
        }

        public static void AddCard(Dictionary<string, object> account, string templateId, string entityId)
        {
            Dictionary<string, object> deck = PlayerState.Section(account, "deck");
            List<object> cards = deck.GetOrDefault("cards") as List<object>;
            if (cards == null)
            {
                cards = new List<object>();
                deck["cards"] = cards;
            }
            Dictionary<string, object> levelUp = new Dictionary<string, object>();
            levelUp["currentLevel"] = 1;
            levelUp["xpInLevel"] = 0;
            Dictionary<string, object> persistent = new Dictionary<string, object>();
            persistent["LevelUp"] = levelUp;
            Dictionary<string, object> card = new Dictionary<string, object>();
            card["template_name"] = templateId;
            card["entityId"] = entityId;
            card["persistentData"] = persistent;
            cards.Add(card);
            Dictionary<string, object> history = PlayerState.Part(account, "history");
            history[templateId + "_owned"] = Convert.ToDouble(history.GetOrDefault(templateId + "_owned") ?? 0) + 1;
        }

        /// <summary>
        /// Counts a regenerating resource's points gained since its ticker last counted, up to its
        /// cap, as the client does: the Resource component names the cap resource
        /// (MaxQuantityResource, else "&lt;id&gt;_capacity") and the regen resource (seconds per
        /// point). Call before reading or spending such a resource.
        /// </summary>
        public static void ApplyRegen(Store store, Dictionary<string, object> account, string resourceId)
        {
            Dictionary<string, object> rc = PlayerState.Component(store, resourceId, "Resource");
            Dictionary<string, object> ticker = PlayerState.Part(account, "tickers").GetSubtree(resourceId);
            if (rc == null || ticker == null || !(rc.GetOrDefault("RegenResource") is string))
            {
                return;
            }
            double interval = PlayerState.Resource(account, (string)rc["RegenResource"]) * 1000;
            if (interval <= 0)
            {
                return;
            }
            string capName = rc.GetOrDefault("MaxQuantityResource") as string ?? resourceId + "_capacity";
            double max = Math.Floor(PlayerState.Resource(account, capName));
            double now = Convert.ToBoolean(ticker.GetOrDefault("paused") ?? false) ? Convert.ToDouble(ticker.GetOrDefault("pausedAt") ?? 0) : PlayerState.NowMs();
            double current = PlayerState.Resource(account, resourceId);
            double start = Convert.ToDouble(ticker.GetOrDefault("start") ?? now);
            if (current >= max)
            {
                ticker["start"] = now;
                return;
            }
            double points = Math.Floor((now - start) / interval);
            if (points > 0)
            {
                double value = Math.Min(max, current + points);
                PlayerState.Part(account, "resources")[resourceId] = value;
                ticker["start"] = value >= max ? now : start + points * interval;
            }
        }

        private static long ToMs(object value)
        {
            if (value is string)
            {
                return (long)(DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) - new DateTime(1970, 1, 1)).TotalMilliseconds;
            }
            return Convert.ToInt64(value ?? 0);
        }
    }
}
