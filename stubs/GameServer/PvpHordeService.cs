// Stand-in for the game server's PvP, inbox, horde and dungeon calls: opponents are the other accounts of the store, horde runs follow the seed's "hordes", chests roll their catalog loot tables.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public static class PvpHordeService
    {
        private static readonly Random s_Random = new Random();

        public static void Register(Server server)
        {
            server.Handlers["pvp.getOpponentData"] = GetOpponentData;
            server.Handlers["pvp.startBattle"] = StartBattle;
            server.Handlers["pvp.endBattle"] = EndBattle;
            server.Handlers["pvp.spendEnergy"] = SpendEnergy;
            server.Handlers["pvp.eventBoost"] = EventBoost;
            server.Handlers["inbox.getMessages"] = GetMessages;
            server.Handlers["horde.start"] = StartHorde;
            server.Handlers["horde.chooseBonus"] = ChooseBonus;
            server.Handlers["horde.waveComplete"] = WaveComplete;
            server.Handlers["horde.end"] = EndHorde;
            server.Handlers["dungeon.openChest"] = OpenChest;
        }

        // PvP

        /// <summary>
        /// The named player, or (with no name) a random other player with a squad, as
        /// {"opponent": {userId, screenName, championLevel, commanderEntityId, guildBanner, honor,
        /// deckData: {squad: {configuration, slots, cards}}, battleStakes}}. A revenge marks its
        /// inbox message as answered.
        /// </summary>
        public static Dictionary<string, object> GetOpponentData(Call call)
        {
            string screenName = call.Args.GetOrDefault("screenName") as string;
            Dictionary<string, object> opponent = null;
            if (!string.IsNullOrEmpty(screenName))
            {
                opponent = call.Store.FindByScreenName(screenName);
            }
            else
            {
                List<Dictionary<string, object>> candidates = new List<Dictionary<string, object>>();
                foreach (object accountObj in call.Store.Accounts.Values)
                {
                    Dictionary<string, object> account = (Dictionary<string, object>)accountObj;
                    if (account != call.Account && SquadCards(account).Count > 0)
                    {
                        candidates.Add(account);
                    }
                }
                opponent = candidates.Count > 0 ? candidates[s_Random.Next(candidates.Count)] : null;
            }
            if (opponent == null || opponent == call.Account || SquadCards(opponent).Count == 0)
            {
                return Server.Refuse("NoOpponent");
            }
            string messageId = call.Args.GetOrDefault("messageId") as string;
            if (Convert.ToBoolean(call.Args.GetOrDefault("isRevenge") ?? false) && messageId != null)
            {
                Dictionary<string, object> message = FindMessage(call.Account, messageId);
                if (message != null)
                {
                    message["revenged"] = true;
                }
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["userId"] = opponent["userId"];
            data["screenName"] = opponent["screenName"];
            data["championLevel"] = CommanderLevel(call.Store, opponent);
            data["commanderEntityId"] = CommanderEntityId(call.Store, opponent);
            Dictionary<string, object> guild = PlayerState.Section(opponent, "player").GetSubtree("guild");
            data["guildBanner"] = guild != null ? guild.GetOrDefault("herald") : null;
            data["honor"] = PlayerState.Number(PlayerState.Part(opponent, "resources").GetOrDefault("e_resource_honor"));
            Dictionary<string, object> deckData = new Dictionary<string, object>();
            deckData["squad"] = SquadData(opponent);
            data["deckData"] = deckData;
            data["battleStakes"] = Stakes(call.Store, call.Account, opponent);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["opponent"] = data;
            return reply;
        }

        /// <summary>
        /// Records a fight ("map", "event" or "arena") against another player with its stakes;
        /// replies {"battleId"}.
        /// </summary>
        public static Dictionary<string, object> StartBattle(Call call)
        {
            Dictionary<string, object> opponent = call.Store.Accounts.GetSubtree(call.Args.GetOrDefault("opponentUserId") as string ?? "");
            if (opponent == null || opponent == call.Account)
            {
                return Server.Refuse("NoOpponent");
            }
            string battleId = Guid.NewGuid().ToString("N");
            Dictionary<string, object> battle = new Dictionary<string, object>();
            battle["attacker"] = call.Account["userId"];
            battle["defender"] = opponent["userId"];
            battle["fightType"] = call.Args.GetOrDefault("fightType") as string ?? "arena";
            battle["stakes"] = Stakes(call.Store, call.Account, opponent);
            battle["timestamp"] = Now();
            call.Store.Section("pvpBattles")[battleId] = battle;
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["battleId"] = battleId;
            return reply;
        }

        /// <summary>
        /// Settles a recorded fight once. The winner gains honor and the loser loses some; a won
        /// fight pays its gold, a map fight its XP to each squad card ("cards", as the battle
        /// service answers), and an event fight its valor in the event currency and a step of
        /// the win streak (a lost one ends the streak). The defender gets the battle in their inbox.
        /// </summary>
        public static Dictionary<string, object> EndBattle(Call call)
        {
            Dictionary<string, object> battle = call.Store.Section("pvpBattles").GetSubtree(call.Args.GetOrDefault("battleId") as string ?? "");
            if (battle == null || battle["attacker"] as string != call.Account["userId"] as string || battle.ContainsKey("won"))
            {
                return Server.Refuse("NoSuchBattle");
            }
            bool won = Convert.ToBoolean(call.Args.GetOrDefault("won") ?? false);
            battle["won"] = won;
            Dictionary<string, object> defender = call.Store.Accounts.GetSubtree(battle["defender"] as string);
            Dictionary<string, object> stakes = battle.GetSubtree("stakes");
            Dictionary<string, object> settings = call.Store.Section("pvp");
            int honorWin = (int)PlayerState.Number(settings.GetOrDefault("honorWin"));
            int honorLoss = (int)PlayerState.Number(settings.GetOrDefault("honorLoss"));
            Dictionary<string, object> changed = new Dictionary<string, object>();
            Dictionary<string, object> resources = PlayerState.Part(call.Account, "resources");
            int defenderDelta = won ? -Math.Min(honorLoss, (int)PlayerState.Number(PlayerState.Part(defender, "resources").GetOrDefault("e_resource_honor"))) : honorWin;
            Grant(resources, "e_resource_honor", won ? honorWin : -Math.Min(honorLoss, (int)PlayerState.Number(resources.GetOrDefault("e_resource_honor"))), changed);
            Grant(PlayerState.Part(defender, "resources"), "e_resource_honor", defenderDelta, new Dictionary<string, object>());
            string eventCurrency = battle["fightType"] as string == "event" ? stakes.GetOrDefault("eventCurrency") as string : null;
            Dictionary<string, object> counters = PlayerState.Part(call.Account, "counters");
            Dictionary<string, object> reply = new Dictionary<string, object>();
            if (won)
            {
                Grant(resources, "e_resource_coin", PlayerState.Number(stakes.GetOrDefault("goldReward")), changed);
                if (battle["fightType"] as string == "map")
                {
                    reply["cards"] = BattleService.GrantSquadXP(call.Store, call.Account, (int)PlayerState.Number(stakes.GetOrDefault("xpReward")), changed);
                }
                if (eventCurrency != null)
                {
                    Grant(resources, eventCurrency, PlayerState.Number(stakes.GetOrDefault("valorRewards")), changed);
                    counters["eventPvpWinStreak"] = (int)PlayerState.Number(counters.GetOrDefault("eventPvpWinStreak")) + 1;
                }
            }
            else if (eventCurrency != null)
            {
                counters["eventPvpWinStreak"] = 0;
            }
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["battleId"] = call.Args["battleId"];
            args["winningTeam"] = won ? call.Account["userId"] : defender["userId"];
            args["honorDelta"] = defenderDelta;
            args["battleTimestamp"] = battle["timestamp"];
            Dictionary<string, object> message = new Dictionary<string, object>();
            message["messageId"] = Guid.NewGuid().ToString("N");
            message["type"] = "battle";
            message["senderUserId"] = call.Account["userId"];
            message["senderScreenName"] = call.Account["screenName"];
            message["championLevel"] = CommanderLevel(call.Store, call.Account);
            message["timestamp"] = Now();
            message["args"] = args;
            PlayerState.List(defender, "inbox", "messages").Insert(0, message);
            reply["resources"] = changed;
            return reply;
        }

        public static Dictionary<string, object> SpendEnergy(Call call)
        {
            return Spend(call.Account, "e_resource_pvp_energy", PlayerState.Number(call.Args.GetOrDefault("amount") ?? 1), "NoPvpEnergy");
        }

        /// <summary>
        /// An event PvP boost costs the game tuning's "megaBattleCost" (catalog e_game_tuning) in
        /// mega-battle tokens.
        /// </summary>
        public static Dictionary<string, object> EventBoost(Call call)
        {
            Dictionary<string, object> tuning = PlayerState.Component(call.Store, "e_game_tuning", "GameTuning");
            return Spend(call.Account, "e_resource_mega_battle_token", PlayerState.Number(tuning.GetOrDefault("megaBattleCost")), "NotEnoughTokens");
        }

        /// <summary>
        /// The player's inbox, newest first, with the public data of each sender still around:
        /// {"messages": [...], "socialBlobs": {screenName: {userId, screenName, championLevel,
        /// commanderEntityId, honorScore}}}.
        /// </summary>
        public static Dictionary<string, object> GetMessages(Call call)
        {
            List<object> messages = PlayerState.List(call.Account, "inbox", "messages");
            Dictionary<string, object> blobs = new Dictionary<string, object>();
            foreach (object messageObj in messages)
            {
                Dictionary<string, object> message = (Dictionary<string, object>)messageObj;
                Dictionary<string, object> sender = call.Store.Accounts.GetSubtree(message.GetOrDefault("senderUserId") as string ?? "");
                if (sender == null)
                {
                    continue;
                }
                Dictionary<string, object> blob = new Dictionary<string, object>();
                blob["userId"] = sender["userId"];
                blob["screenName"] = sender["screenName"];
                blob["championLevel"] = CommanderLevel(call.Store, sender);
                blob["commanderEntityId"] = CommanderEntityId(call.Store, sender);
                blob["honorScore"] = (int)PlayerState.Number(PlayerState.Part(sender, "resources").GetOrDefault("e_resource_honor"));
                blobs[sender["screenName"] as string] = blob;
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["messages"] = Store.Copy(messages);
            reply["socialBlobs"] = blobs;
            return reply;
        }

        // Horde

        /// <summary>
        /// Starts a run of a horde the seed defines under "hordes" ({eventId: {"currency", "key",
        /// "skirmish", "enemyBuffPercent", "waves"}}): a key is spent unless it is a skirmish.
        /// Replies {"horde": the run, "resources": {key: balance}}.
        /// </summary>
        public static Dictionary<string, object> StartHorde(Call call)
        {
            string eventId = call.Args.GetOrDefault("eventId") as string;
            Dictionary<string, object> horde = call.Store.Section("hordes").GetSubtree(eventId ?? "");
            if (horde == null)
            {
                return Server.Refuse("UnknownHorde");
            }
            Dictionary<string, object> player = PlayerState.Section(call.Account, "player");
            if (player.GetSubtree("horde") != null)
            {
                return Server.Refuse("HordeInProgress");
            }
            bool skirmish = Convert.ToBoolean(horde.GetOrDefault("skirmish") ?? false);
            Dictionary<string, object> changed = new Dictionary<string, object>();
            if (!skirmish)
            {
                string key = horde.GetOrDefault("key") as string ?? "e_resource_horde_key";
                Dictionary<string, object> resources = PlayerState.Part(call.Account, "resources");
                ModelService.ApplyRegen(call.Store, call.Account, key);
                if (PlayerState.Number(resources.GetOrDefault(key)) < 1)
                {
                    return Server.Refuse("NoHordeKey");
                }
                Grant(resources, key, -1, changed);
            }
            Dictionary<string, object> run = new Dictionary<string, object>();
            run["eventId"] = eventId;
            run["skirmish"] = skirmish;
            run["currency"] = horde.GetOrDefault("currency");
            run["currentWave"] = 0;
            run["waves"] = Store.Copy(horde.GetOrDefault("waves") ?? new List<object>());
            run["currentBonuses"] = new List<object>();
            Dictionary<string, object> tuning = PlayerState.Component(call.Store, "e_game_tuning", "GameTuning");
            run["playerMana"] = PlayerState.Number(tuning.GetOrDefault("InitialRoundMana"));
            run["manaInc"] = PlayerState.Number(tuning.GetOrDefault("ManaPerTurn"));
            run["turnNumber"] = 0;
            run["enemyBuffPercent"] = horde.GetOrDefault("enemyBuffPercent") ?? 0;
            run["earned"] = 0;
            player["horde"] = run;
            return HordeReply(run, changed);
        }

        /// <summary>
        /// Adds a bonus offered after the current wave: the first bonus of a rest area is free,
        /// each further one costs its HordeBonusBuff "Cost" in gems.
        /// </summary>
        public static Dictionary<string, object> ChooseBonus(Call call)
        {
            Dictionary<string, object> run = PlayerState.Section(call.Account, "player").GetSubtree("horde");
            string bonusId = call.Args.GetOrDefault("bonusId") as string;
            Dictionary<string, object> wave = CurrentWave(run);
            if (wave == null || bonusId == null)
            {
                return Server.Refuse("NoRestArea");
            }
            List<object> offered = wave.GetOrDefault("bonuses") as List<object> ?? new List<object>();
            List<object> owned = run.GetOrDefault("currentBonuses") as List<object>;
            if (!offered.Contains(bonusId) || owned.Contains(bonusId))
            {
                return Server.Refuse("BonusNotOffered");
            }
            bool hasPicked = false;
            foreach (object bonus in offered)
            {
                hasPicked |= owned.Contains(bonus);
            }
            Dictionary<string, object> changed = new Dictionary<string, object>();
            if (hasPicked)
            {
                Dictionary<string, object> buff = PlayerState.Component(call.Store, bonusId, "HordeBonusBuff");
                double cost = PlayerState.Number(buff.GetOrDefault("Cost"));
                Dictionary<string, object> resources = PlayerState.Part(call.Account, "resources");
                if (PlayerState.Number(resources.GetOrDefault("e_resource_premiumgem")) < cost)
                {
                    return Server.Refuse("NotEnoughGems");
                }
                Grant(resources, "e_resource_premiumgem", -cost, changed);
            }
            owned.Add(bonusId);
            return HordeReply(run, changed);
        }

        /// <summary>
        /// The current wave was won: its "reward" of horde currency and its "loot" are granted, and
        /// the run moves to the next wave. The prizes of the event's currency-total table that the
        /// event's total plus this run's earnings now reach are granted too, and replied as
        /// "streakRewards".
        /// </summary>
        public static Dictionary<string, object> WaveComplete(Call call)
        {
            Dictionary<string, object> run = PlayerState.Section(call.Account, "player").GetSubtree("horde");
            Dictionary<string, object> wave = CurrentWave(run);
            if (wave == null || (int)PlayerState.Number(call.Args.GetOrDefault("wave")) != (int)PlayerState.Number(run["currentWave"]))
            {
                return Server.Refuse("WrongWave");
            }
            Dictionary<string, object> changed = new Dictionary<string, object>();
            double reward = PlayerState.Number(wave.GetOrDefault("reward"));
            double before = PlayerState.Number(EventExtraData(call).GetOrDefault("totalCurrencyEarned")) + PlayerState.Number(run.GetOrDefault("earned"));
            if (reward > 0 && run.GetOrDefault("currency") is string)
            {
                Grant(PlayerState.Part(call.Account, "resources"), (string)run["currency"], reward, changed);
                run["earned"] = PlayerState.Number(run.GetOrDefault("earned")) + reward;
            }
            foreach (object grant in wave.GetOrDefault("loot") as List<object> ?? new List<object>())
            {
                ModelService.ApplyGrant(call.Store, call.Account, grant as Dictionary<string, object>, s_Random);
            }
            List<object> streakRewards = new List<object>();
            Dictionary<string, object> ec = PlayerState.Component(call.Store, run.GetOrDefault("eventId") as string, "Events");
            foreach (KeyValuePair<string, object> pair in ModelService.RewardTable(call.Store, ec != null ? ec.GetOrDefault("CurrencyTotalRewards") as string : null))
            {
                double threshold = double.Parse(pair.Key, CultureInfo.InvariantCulture);
                if (before < threshold && threshold <= before + reward)
                {
                    foreach (object grant in pair.Value as List<object> ?? new List<object> { pair.Value })
                    {
                        ModelService.ApplyGrant(call.Store, call.Account, grant as Dictionary<string, object>, s_Random);
                        streakRewards.Add(grant);
                    }
                }
            }
            run["currentWave"] = (int)PlayerState.Number(run["currentWave"]) + 1;
            Dictionary<string, object> reply = HordeReply(run, changed);
            reply["streakRewards"] = streakRewards;
            return reply;
        }

        /// <summary>
        /// Ends the run; its currency earned adds to the event's "totalCurrencyEarned" and becomes
        /// its "bestCurrencyRun" when higher. Replies {"extraData": the event's}.
        /// </summary>
        public static Dictionary<string, object> EndHorde(Call call)
        {
            Dictionary<string, object> player = PlayerState.Section(call.Account, "player");
            Dictionary<string, object> run = player.GetSubtree("horde");
            if (run == null)
            {
                return Server.Refuse("NoHorde");
            }
            Dictionary<string, object> extra = EventExtraData(call);
            player.Remove("horde");
            double earned = PlayerState.Number(run.GetOrDefault("earned"));
            extra["totalCurrencyEarned"] = PlayerState.Number(extra.GetOrDefault("totalCurrencyEarned")) + earned;
            extra["bestCurrencyRun"] = Math.Max(PlayerState.Number(extra.GetOrDefault("bestCurrencyRun")), earned);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["extraData"] = extra;
            return reply;
        }

        // Dungeon

        /// <summary>
        /// Opens a chest on the player's current map: one entry of the loot table's first roll is
        /// picked by weight and granted, and the loot node the party stands on is opened. The
        /// currency of the event whose mission the map is comes with the event's bonus, as the
        /// client's chest applies it. Replies {"grant": {GrantType, EntityTemplateId, Quantity},
        /// "resources": {id: balance}}.
        /// </summary>
        public static Dictionary<string, object> OpenChest(Call call)
        {
            if (PlayerState.Section(call.Account, "player").GetSubtree("currentMap") == null)
            {
                return Server.Refuse("NotOnMap");
            }
            Dictionary<string, object> loot = PlayerState.Component(call.Store, call.Args.GetOrDefault("lootTable") as string, "Loot");
            List<object> rolls = loot != null ? loot.GetOrDefault("Rolls") as List<object> : null;
            if (rolls == null || rolls.Count == 0)
            {
                return Server.Refuse("UnknownLootTable");
            }
            Dictionary<string, object> entry = Pick(((Dictionary<string, object>)rolls[0]).GetOrDefault("Contents") as List<object>);
            if (entry == null)
            {
                return Server.Refuse("EmptyLootTable");
            }
            Dictionary<string, object> parameters = entry.GetSubtree("Params") ?? new Dictionary<string, object>();
            Dictionary<string, object> grant = new Dictionary<string, object>();
            grant["GrantType"] = entry.GetOrDefault("GrantType") ?? "ResourceGrant";
            grant["EntityTemplateId"] = parameters.GetOrDefault("EntityTemplateId");
            grant["Quantity"] = parameters.GetOrDefault("Quantity") ?? 1;
            Dictionary<string, object> changed = new Dictionary<string, object>();
            Dictionary<string, object> linked = LinkedEvent(call.Store, call.Account);
            double bonus = linked != null && linked.GetOrDefault("EventCurrencyId") as string == grant["EntityTemplateId"] as string ? EventBonusMultiplier(linked, call.Account) : 1;
            Grant(PlayerState.Part(call.Account, "resources"), grant["EntityTemplateId"] as string, PlayerState.Number(grant["Quantity"]) * bonus, changed);
            Dictionary<string, object> node = MapService.CurrentNode(call.Account);
            if (node != null && node.GetOrDefault("type") as string == "loot")
            {
                node.GetSubtree("data")["opened"] = true;
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["grant"] = grant;
            reply["resources"] = changed;
            return reply;
        }

        // Helpers

        /// <summary>
        /// The player's event whose LinkedMission is the current map's mission, or null.
        /// </summary>
        private static Dictionary<string, object> LinkedEvent(Store store, Dictionary<string, object> account)
        {
            object missionName = PlayerState.Section(account, "player").GetSubtree("currentMap").GetOrDefault("missionName");
            foreach (string eventId in PlayerState.Part(account, "events").Keys)
            {
                Dictionary<string, object> ec = PlayerState.Component(store, eventId, "Events");
                if (ec != null && ec.GetOrDefault("LinkedMission") != null && ec.GetOrDefault("LinkedMission").Equals(missionName))
                {
                    return ec;
                }
            }
            return null;
        }

        /// <summary>
        /// One plus the event's HeroCurrencyBonus for each squad hero its script names.
        /// </summary>
        private static double EventBonusMultiplier(Dictionary<string, object> ec, Dictionary<string, object> account)
        {
            double multiplier = 1;
            foreach (object cardObj in SquadCards(account))
            {
                string heroId = ((Dictionary<string, object>)cardObj).GetOrDefault("template_name") as string ?? "";
                if (ec.GetSubtree("CombatBuffs").GetOrDefault(heroId) != null || ec.GetSubtree("StaticBuffs").GetOrDefault(heroId) != null)
                {
                    multiplier += PlayerState.Number(ec.GetOrDefault("HeroCurrencyBonus"));
                }
            }
            return multiplier;
        }

        /// <summary>
        /// A loot entry is {"Weight": n, "GrantType", "Params": {"EntityTemplateId", "Quantity"}}
        /// (weight 1 when absent) or a plain template id.
        /// </summary>
        private static Dictionary<string, object> Pick(List<object> contents)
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
            object chosen = contents[contents.Count - 1];
            foreach (object entry in contents)
            {
                pick -= Weight(entry);
                if (pick < 0)
                {
                    chosen = entry;
                    break;
                }
            }
            Dictionary<string, object> dict = chosen as Dictionary<string, object>;
            if (dict == null)
            {
                dict = new Dictionary<string, object>();
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["EntityTemplateId"] = chosen as string;
                dict["Params"] = parameters;
            }
            return dict;
        }

        private static double Weight(object entry)
        {
            Dictionary<string, object> dict = entry as Dictionary<string, object>;
            return dict != null && dict.ContainsKey("Weight") ? PlayerState.Number(dict["Weight"]) : 1;
        }

        private static Dictionary<string, object> CurrentWave(Dictionary<string, object> run)
        {
            List<object> waves = run != null ? run.GetOrDefault("waves") as List<object> : null;
            int current = run != null ? (int)PlayerState.Number(run.GetOrDefault("currentWave")) : 0;
            return waves != null && current < waves.Count ? waves[current] as Dictionary<string, object> : null;
        }

        /// <summary>
        /// The extraData of the event the player's horde run belongs to (made when missing; a
        /// throwaway one when the player has no such event).
        /// </summary>
        private static Dictionary<string, object> EventExtraData(Call call)
        {
            Dictionary<string, object> run = PlayerState.Section(call.Account, "player").GetSubtree("horde");
            Dictionary<string, object> playerEvent = PlayerState.Part(call.Account, "events").GetSubtree(run.GetOrDefault("eventId") as string ?? "");
            return playerEvent != null ? PlayerState.Section(playerEvent, "extraData") : new Dictionary<string, object>();
        }

        private static Dictionary<string, object> HordeReply(Dictionary<string, object> run, Dictionary<string, object> changed)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["horde"] = Store.Copy(run);
            reply["resources"] = changed;
            return reply;
        }

        /// <summary>
        /// What the player risks and wins against an opponent: gold and XP by the opponent's
        /// level, and in a running PvP event the valor of the fight (a base, the attacker's win
        /// streak and a bonus for fighting a better-ranked player) with both ranks and the
        /// opponent's event currency. Settings are the seed's "pvp".
        /// </summary>
        private static Dictionary<string, object> Stakes(Store store, Dictionary<string, object> me, Dictionary<string, object> opponent)
        {
            Dictionary<string, object> settings = store.Section("pvp");
            int level = CommanderLevel(store, opponent);
            Dictionary<string, object> stakes = new Dictionary<string, object>();
            stakes["xpReward"] = (int)PlayerState.Number(settings.GetOrDefault("xpPerLevel")) * level;
            stakes["goldReward"] = (int)PlayerState.Number(settings.GetOrDefault("goldPerLevel")) * level;
            string currency = PvpEventCurrency(store, me);
            if (currency != null)
            {
                int myRank = Rank(store, me, currency);
                int oppRank = Rank(store, opponent, currency);
                int baseValor = (int)PlayerState.Number(settings.GetOrDefault("baseValor"));
                int streakBonus = (int)PlayerState.Number(PlayerState.Part(me, "counters").GetOrDefault("eventPvpWinStreak")) * (int)PlayerState.Number(settings.GetOrDefault("streakBonusPerWin"));
                int fighterBonus = oppRank < myRank ? (myRank - oppRank) * (int)PlayerState.Number(settings.GetOrDefault("fighterBonusPerRank")) : 0;
                stakes["eventCurrency"] = currency;
                stakes["startingValorRewards"] = baseValor;
                stakes["streakBonus"] = streakBonus;
                stakes["fighterBonus"] = fighterBonus;
                stakes["valorRewards"] = baseValor + streakBonus + fighterBonus;
                stakes["myRank"] = myRank;
                stakes["oppRank"] = oppRank;
                stakes["oppTotalCurrency"] = (int)PlayerState.Number(PlayerState.Part(opponent, "resources").GetOrDefault(currency));
            }
            return stakes;
        }

        /// <summary>
        /// The currency of a catalog event of type "pvp" that the player has and that is not over.
        /// </summary>
        private static string PvpEventCurrency(Store store, Dictionary<string, object> account)
        {
            foreach (KeyValuePair<string, object> pair in PlayerState.Part(account, "events"))
            {
                Dictionary<string, object> events = PlayerState.Component(store, pair.Key, "Events");
                Dictionary<string, object> state = pair.Value as Dictionary<string, object>;
                if (events != null && events.GetOrDefault("EventType") as string == "pvp" && (state == null || state.GetOrDefault("status") as string != "over"))
                {
                    return events.GetOrDefault("EventCurrencyId") as string;
                }
            }
            return null;
        }

        /// <summary>
        /// 1 for the account holding the most of the currency, and so on.
        /// </summary>
        private static int Rank(Store store, Dictionary<string, object> account, string currency)
        {
            double mine = PlayerState.Number(PlayerState.Part(account, "resources").GetOrDefault(currency));
            int rank = 1;
            foreach (object otherObj in store.Accounts.Values)
            {
                Dictionary<string, object> other = (Dictionary<string, object>)otherObj;
                if (other != account && PlayerState.Number(PlayerState.Part(other, "resources").GetOrDefault(currency)) > mine)
                {
                    rank++;
                }
            }
            return rank;
        }

        /// <summary>
        /// The squad's cards (those the deck's "squad" places in a slot), each with its "id".
        /// </summary>
        private static List<object> SquadCards(Dictionary<string, object> account)
        {
            List<object> result = new List<object>();
            Dictionary<string, object> deck = account.GetSubtree("deck");
            Dictionary<string, object> slots = deck != null && deck.GetSubtree("squad") != null ? deck.GetSubtree("squad").GetSubtree("slots") : null;
            List<object> cards = deck != null ? deck.GetOrDefault("cards") as List<object> : null;
            if (slots == null || cards == null)
            {
                return result;
            }
            foreach (object cardObj in cards)
            {
                Dictionary<string, object> card = (Dictionary<string, object>)Store.Copy(cardObj);
                if (card != null && slots.ContainsKey(card.GetOrDefault("entityId") as string ?? ""))
                {
                    card["id"] = card["entityId"];
                    result.Add(card);
                }
            }
            return result;
        }

        private static Dictionary<string, object> SquadData(Dictionary<string, object> account)
        {
            Dictionary<string, object> squad = account.GetSubtree("deck").GetSubtree("squad");
            List<object> slots = new List<object>();
            foreach (KeyValuePair<string, object> pair in squad.GetSubtree("slots"))
            {
                Dictionary<string, object> slot = new Dictionary<string, object>();
                slot["entityId"] = pair.Key;
                slot["slotIndex"] = pair.Value;
                slots.Add(slot);
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["configuration"] = squad.GetOrDefault("configuration");
            data["slots"] = slots;
            data["cards"] = SquadCards(account);
            return data;
        }

        /// <summary>
        /// The squad card whose template is a commander (Statistics "ClassType" "commander"), else
        /// the first.
        /// </summary>
        private static Dictionary<string, object> CommanderCard(Store store, Dictionary<string, object> account)
        {
            List<object> cards = SquadCards(account);
            foreach (object cardObj in cards)
            {
                Dictionary<string, object> card = (Dictionary<string, object>)cardObj;
                Dictionary<string, object> stats = PlayerState.Component(store, card.GetOrDefault("template_name") as string, "Statistics");
                if (stats != null && stats.GetOrDefault("ClassType") as string == "commander")
                {
                    return card;
                }
            }
            return cards.Count > 0 ? (Dictionary<string, object>)cards[0] : null;
        }

        private static string CommanderEntityId(Store store, Dictionary<string, object> account)
        {
            Dictionary<string, object> card = CommanderCard(store, account);
            return card != null ? card["entityId"] as string : null;
        }

        private static int CommanderLevel(Store store, Dictionary<string, object> account)
        {
            Dictionary<string, object> card = CommanderCard(store, account);
            Dictionary<string, object> levelUp = card != null && card.GetSubtree("persistentData") != null ? card.GetSubtree("persistentData").GetSubtree("LevelUp") : null;
            return levelUp != null ? (int)PlayerState.Number(levelUp.GetOrDefault("currentLevel") ?? 1) : 1;
        }

        private static Dictionary<string, object> FindMessage(Dictionary<string, object> account, string messageId)
        {
            foreach (object messageObj in PlayerState.List(account, "inbox", "messages"))
            {
                Dictionary<string, object> message = (Dictionary<string, object>)messageObj;
                if (message.GetOrDefault("messageId") as string == messageId)
                {
                    return message;
                }
            }
            return null;
        }

        private static Dictionary<string, object> Spend(Dictionary<string, object> account, string resource, double amount, string refusal)
        {
            Dictionary<string, object> resources = PlayerState.Part(account, "resources");
            if (amount <= 0 || PlayerState.Number(resources.GetOrDefault(resource)) < amount)
            {
                return Server.Refuse(refusal);
            }
            Dictionary<string, object> changed = new Dictionary<string, object>();
            Grant(resources, resource, -amount, changed);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["resources"] = changed;
            return reply;
        }

        private static void Grant(Dictionary<string, object> resources, string resource, double amount, Dictionary<string, object> changed)
        {
            if (string.IsNullOrEmpty(resource))
            {
                return;
            }
            resources[resource] = PlayerState.Number(resources.GetOrDefault(resource)) + amount;
            changed[resource] = resources[resource];
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

    }
}
