// Stand-in for the game server's guild service: guilds kept in the store's "guilds" part, with their
// members, join requests, resources (aether, keys, owned relics), equipped relics, raids and the
// guild event's boss node. Each member's account carries a copy of its guild ("player.guild") and
// the guild's chat room ("player.chat.channels.Alliance"), so sign-in hands them to the client.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public static class GuildService
    {
        private const string COIN = "e_resource_coin";

        public static void Register(Server server)
        {
            server.Handlers["guild.create"] = Create;
            server.Handlers["guild.edit"] = Edit;
            server.Handlers["guild.search"] = Search;
            server.Handlers["guild.load"] = Load;
            server.Handlers["guild.recommendations"] = Recommendations;
            server.Handlers["guild.join"] = Join;
            server.Handlers["guild.leave"] = Leave;
            server.Handlers["guild.acceptRequest"] = AcceptRequest;
            server.Handlers["guild.declineRequest"] = DeclineRequest;
            server.Handlers["guild.promote"] = Promote;
            server.Handlers["guild.demote"] = Demote;
            server.Handlers["guild.kick"] = Kick;
            server.Handlers["guild.buyRelic"] = BuyRelic;
            server.Handlers["guild.equipRelic"] = EquipRelic;
            server.Handlers["guild.claimRaidRewards"] = ClaimRaidRewards;
            server.Handlers["guild.unlockAssaultNode"] = UnlockAssaultNode;
            SeedTimes(server.Store);
        }

        public static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        // ---- guild creation and settings

        public static Dictionary<string, object> Create(Call call)
        {
            string name = (call.Args.GetOrDefault("name") as string ?? "").Trim();
            if (MyGuild(call) != null)
            {
                return Server.Refuse("AlreadyInGuild");
            }
            if (name.Length < 4)
            {
                return Server.Refuse("Please enter a guild name with atleast 4 characters");
            }
            if (FindByName(call.Store, name) != null)
            {
                return Server.Refuse("A guild with that name already exists, please try another name.");
            }
            Dictionary<string, object> resources = Player(call.Account).GetSubtree("resources");
            double cost = GuildCost(call.Store);
            if (Number(resources, COIN) < cost)
            {
                return Server.Refuse("You don't have enough coins to create a guild.");
            }
            resources[COIN] = Number(resources, COIN) - cost;

            Dictionary<string, object> guilds = call.Store.Section("guilds");
            string guildId = "g" + (guilds.Count + 1);
            while (guilds.ContainsKey(guildId))
            {
                guildId += "x";
            }
            Dictionary<string, object> guild = new Dictionary<string, object>();
            guild["guildId"] = guildId;
            guild["name"] = name;
            guild["level"] = 1;
            guild["description"] = call.Args.GetOrDefault("description") as string ?? "";
            guild["motd"] = "";
            guild["policy"] = Policy(call.Args.GetOrDefault("policy") as string);
            guild["herald"] = call.Args.GetOrDefault("herald") as string;
            guild["channel"] = "guild_" + guildId;
            guild["members"] = new Dictionary<string, object>();
            guild["requests"] = new Dictionary<string, object>();
            guild["resources"] = new Dictionary<string, object>();
            guild["relics"] = new List<object>();
            guild["raids"] = new Dictionary<string, object>();
            guild["raidRewards"] = new Dictionary<string, object>();
            guilds[guildId] = guild;
            AddMember(call.Store, guild, UserId(call.Account), "MASTER");
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["guild"] = View(call.Store, guild, UserId(call.Account));
            return reply;
        }

        public static Dictionary<string, object> Edit(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            if (guild == null || !IsOfficer(guild, UserId(call.Account)))
            {
                return Server.Refuse("NotAllowed");
            }
            guild["motd"] = call.Args.GetOrDefault("motd") as string ?? "";
            guild["description"] = call.Args.GetOrDefault("description") as string ?? "";
            guild["policy"] = Policy(call.Args.GetOrDefault("policy") as string);
            if (!string.IsNullOrEmpty(call.Args.GetOrDefault("herald") as string))
            {
                guild["herald"] = call.Args["herald"];
            }
            Sync(call.Store, guild);
            return new Dictionary<string, object>();
        }

        // ---- finding guilds

        public static Dictionary<string, object> Search(Call call)
        {
            return GuildReply(call, FindByName(call.Store, call.Args.GetOrDefault("name") as string ?? ""));
        }

        public static Dictionary<string, object> Load(Call call)
        {
            Dictionary<string, object> guild = call.Store.Section("guilds").GetSubtree(call.Args.GetOrDefault("guildId") as string ?? "");
            return GuildReply(call, guild != null && !IsDeleted(guild) ? guild : null);
        }

        /// <summary>
        /// Guilds the caller could join: not the caller's, not full, the fullest first (ten at most).
        /// </summary>
        public static Dictionary<string, object> Recommendations(Call call)
        {
            List<Dictionary<string, object>> open = new List<Dictionary<string, object>>();
            foreach (object guildObj in call.Store.Section("guilds").Values)
            {
                Dictionary<string, object> guild = (Dictionary<string, object>)guildObj;
                if (!IsDeleted(guild) && !Members(guild).ContainsKey(UserId(call.Account)) && Members(guild).Count < Capacity(call.Store, guild))
                {
                    open.Add(guild);
                }
            }
            open.Sort(delegate(Dictionary<string, object> a, Dictionary<string, object> b) { return Members(b).Count.CompareTo(Members(a).Count); });
            List<object> digests = new List<object>();
            for (int i = 0; i < open.Count && i < 10; i++)
            {
                digests.Add(Digest(call.Store, open[i]));
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["guilds"] = digests;
            return reply;
        }

        // ---- membership

        /// <summary>
        /// An Open guild takes the caller in; an Approval guild records the caller's request
        /// ("PendingApproval"); a full guild refuses ("Full").
        /// </summary>
        public static Dictionary<string, object> Join(Call call)
        {
            string userId = UserId(call.Account);
            Dictionary<string, object> guild = call.Store.Section("guilds").GetSubtree(call.Args.GetOrDefault("guildId") as string ?? "");
            if (MyGuild(call) != null)
            {
                return Server.Refuse("AlreadyInGuild");
            }
            if (guild == null || IsDeleted(guild))
            {
                return Server.Refuse("NotFound");
            }
            if (Members(guild).Count >= Capacity(call.Store, guild))
            {
                return Server.Refuse("Full");
            }
            if (guild["policy"] as string == "Approval")
            {
                Dictionary<string, object> request = new Dictionary<string, object>();
                request["requestedOn"] = Now();
                PlayerState.Section(guild, "requests")[userId] = request;
                Sync(call.Store, guild);
                return Server.Refuse("PendingApproval");
            }
            AddMember(call.Store, guild, userId, "MEMBER");
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["joined"] = true;
            reply["guildId"] = guild["guildId"];
            return reply;
        }

        /// <summary>
        /// A master can't leave while others remain; the last member leaving abolishes the guild.
        /// </summary>
        public static Dictionary<string, object> Leave(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            string userId = UserId(call.Account);
            if (guild == null)
            {
                return Server.Refuse("NotInGuild");
            }
            if (Role(guild, userId) == "MASTER" && Members(guild).Count > 1)
            {
                return Server.Refuse("MasterCannotLeave");
            }
            RemoveMember(call.Store, guild, userId);
            if (Members(guild).Count == 0)
            {
                guild["deleted"] = true;
            }
            return new Dictionary<string, object>();
        }

        public static Dictionary<string, object> AcceptRequest(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            string userId = call.Args.GetOrDefault("userId") as string ?? "";
            if (guild == null || !IsOfficer(guild, UserId(call.Account)))
            {
                return Server.Refuse("NotAllowed");
            }
            Dictionary<string, object> requests = PlayerState.Section(guild, "requests");
            Dictionary<string, object> applicant = call.Store.Accounts.GetSubtree(userId);
            string result;
            if (Members(guild).ContainsKey(userId))
            {
                result = "AlreadyAccepted";
            }
            else if (!requests.ContainsKey(userId) || applicant == null)
            {
                result = "NotFound";
            }
            else if (GuildOf(call.Store, userId) != null)
            {
                result = "AlreadyAcceptedNotOurGuild";
            }
            else if (Members(guild).Count >= Capacity(call.Store, guild))
            {
                return Result("Full");
            }
            else
            {
                result = "OK";
                AddMember(call.Store, guild, userId, "MEMBER");
            }
            requests.Remove(userId);
            Sync(call.Store, guild);
            Dictionary<string, object> reply = Result(result);
            if (result == "OK")
            {
                reply["member"] = MemberView(call.Store, guild, userId);
            }
            return reply;
        }

        public static Dictionary<string, object> DeclineRequest(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            if (guild == null || !IsOfficer(guild, UserId(call.Account)))
            {
                return Server.Refuse("NotAllowed");
            }
            PlayerState.Section(guild, "requests").Remove(call.Args.GetOrDefault("userId") as string ?? "");
            Sync(call.Store, guild);
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// An officer or master makes a member an officer ("OK"); the master makes an officer the
        /// master and becomes an officer ("ABDICATED").
        /// </summary>
        public static Dictionary<string, object> Promote(Call call)
        {
            return ChangeRole(call, delegate(Dictionary<string, object> guild, string me, string target)
            {
                if (Role(guild, target) == "MEMBER")
                {
                    SetRole(guild, target, "OFFICER");
                    return "OK";
                }
                if (Role(guild, target) == "OFFICER" && Role(guild, me) == "MASTER")
                {
                    SetRole(guild, target, "MASTER");
                    SetRole(guild, me, "OFFICER");
                    return "ABDICATED";
                }
                return "NotAllowed";
            });
        }

        public static Dictionary<string, object> Demote(Call call)
        {
            return ChangeRole(call, delegate(Dictionary<string, object> guild, string me, string target)
            {
                if (Role(guild, target) == "OFFICER" && Role(guild, me) == "MASTER")
                {
                    SetRole(guild, target, "MEMBER");
                    return "OK";
                }
                return "NotAllowed";
            });
        }

        public static Dictionary<string, object> Kick(Call call)
        {
            return ChangeRole(call, delegate(Dictionary<string, object> guild, string me, string target)
            {
                if (Role(guild, target) == "MEMBER" || (Role(guild, target) == "OFFICER" && Role(guild, me) == "MASTER"))
                {
                    RemoveMember(call.Store, guild, target);
                    return "OK";
                }
                return "NotAllowed";
            });
        }

        private delegate string RoleChange(Dictionary<string, object> guild, string me, string target);

        private static Dictionary<string, object> ChangeRole(Call call, RoleChange change)
        {
            Dictionary<string, object> guild = MyGuild(call);
            string me = UserId(call.Account);
            string target = call.Args.GetOrDefault("userId") as string ?? "";
            if (guild == null || !IsOfficer(guild, me) || target == me || !Members(guild).ContainsKey(target))
            {
                return Result("NotAllowed");
            }
            Dictionary<string, object> reply = Result(change(guild, me, target));
            Sync(call.Store, guild);
            Dictionary<string, object> roles = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> member in Members(guild))
            {
                roles[member.Key] = Role(guild, member.Key);
            }
            reply["roles"] = roles;
            return reply;
        }

        // ---- relics

        /// <summary>
        /// An officer buys a relic the guild's level allows with the guild's aether: the relic's
        /// Market "Purchase" costs and its "Purchase" guild level requirement.
        /// </summary>
        public static Dictionary<string, object> BuyRelic(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            string relicId = call.Args.GetOrDefault("relicId") as string ?? "";
            Dictionary<string, object> market = PlayerState.Component(call.Store, relicId, "Market");
            if (guild == null || !IsOfficer(guild, UserId(call.Account)) || market == null || Owns(guild, relicId))
            {
                return Result("Error");
            }
            Dictionary<string, object> resources = PlayerState.Section(guild, "resources");
            List<object> costs = RequirementList(market.GetSubtree("Costs"), "Purchase");
            foreach (object costObj in costs)
            {
                Dictionary<string, object> cost = (Dictionary<string, object>)costObj;
                if (Number(resources, cost.GetOrDefault("CounterName") as string) < Convert.ToDouble(cost["Value"]))
                {
                    return Result("Error");
                }
            }
            foreach (object requirementObj in RequirementList(market.GetSubtree("Requirements"), "Purchase"))
            {
                Dictionary<string, object> requirement = (Dictionary<string, object>)requirementObj;
                if (requirement.GetOrDefault("Type") as string == "GuildLevelRequirement" && Convert.ToDouble(guild["level"]) < Convert.ToDouble(requirement["Value"]))
                {
                    return Result("Error");
                }
            }
            foreach (object costObj in costs)
            {
                Dictionary<string, object> cost = (Dictionary<string, object>)costObj;
                string counter = cost["CounterName"] as string;
                resources[counter] = Number(resources, counter) - Convert.ToDouble(cost["Value"]);
            }
            resources[relicId] = 1;
            Sync(call.Store, guild);
            return Result("OK");
        }

        /// <summary>
        /// Puts an owned relic into a free slot, or in place of swapOutId (which goes back to the
        /// guild's resources).
        /// </summary>
        public static Dictionary<string, object> EquipRelic(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            string relicId = call.Args.GetOrDefault("relicId") as string ?? "";
            string swapOutId = call.Args.GetOrDefault("swapOutId") as string ?? "";
            if (guild == null || !IsOfficer(guild, UserId(call.Account)))
            {
                return Result("Error");
            }
            Dictionary<string, object> resources = PlayerState.Section(guild, "resources");
            List<object> relics = (List<object>)guild["relics"];
            if (Number(resources, relicId) < 1)
            {
                return Result("Error");
            }
            int swapIndex = relics.IndexOf(swapOutId);
            if (swapIndex >= 0)
            {
                relics[swapIndex] = relicId;
                resources[swapOutId] = Number(resources, swapOutId) + 1;
            }
            else if (relics.Count < RelicSlots(call.Store, guild))
            {
                relics.Add(relicId);
            }
            else
            {
                return Result("Error");
            }
            resources[relicId] = Number(resources, relicId) - 1;
            Sync(call.Store, guild);
            return Result("OK");
        }

        // ---- raids and the guild event

        /// <summary>
        /// Once a raid's run is over (won, or out of time), each member claims it once: an attacker
        /// of a won run gets the raid's "Rewards" grants (kept in the player's "raidRewardLog").
        /// </summary>
        public static Dictionary<string, object> ClaimRaidRewards(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            string raidId = call.Args.GetOrDefault("raidId") as string ?? "";
            string userId = UserId(call.Account);
            Dictionary<string, object> raid = guild == null ? null : PlayerState.Section(guild, "raids").GetSubtree(raidId);
            Dictionary<string, object> raidData = PlayerState.Component(call.Store, raidId, "Raid");
            if (raid == null || raidData == null)
            {
                return Server.Refuse("NotFound");
            }
            double start = Number(raid, "startTime");
            bool won = Number(raid, "victoryTime") > start;
            if (!won && start + Number(raidData, "Duration") > Now())
            {
                return Server.Refuse("RaidRunning");
            }
            Dictionary<string, object> claims = PlayerState.Section(PlayerState.Section(guild, "raidRewards"), raidId);
            Dictionary<string, object> claim = claims.GetSubtree(userId);
            bool granted = false;
            if (claim == null || Number(claim, "rewardTime") < start)
            {
                claim = new Dictionary<string, object>();
                claim["rewardTime"] = Now();
                List<object> grants = new List<object>();
                Dictionary<string, object> attacker = PlayerState.Section(raid, "attackers").GetSubtree(userId);
                if (won && attacker != null && Number(attacker, "timeStamp") > 0)
                {
                    grants = (List<object>)Store.Copy(raidData.GetOrDefault("Rewards") ?? new List<object>());
                    GrantToPlayer(call.Account, grants);
                    PlayerState.Section(Player(call.Account), "raidRewardLog")[raidId] = Store.Copy(grants);
                }
                claim["grants"] = grants;
                claims[userId] = claim;
                granted = true;
                Sync(call.Store, guild);
            }
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["reward"] = RewardView(guild, raidId, userId);
            reply["granted"] = granted;
            return reply;
        }

        /// <summary>
        /// An officer spends one of each of the guild event's four keys to open its boss node.
        /// </summary>
        public static Dictionary<string, object> UnlockAssaultNode(Call call)
        {
            Dictionary<string, object> guild = MyGuild(call);
            string eventId = Player(call.Account).GetOrDefault("primaryEvent") as string ?? "";
            Dictionary<string, object> events = PlayerState.Component(call.Store, eventId, "Events");
            if (guild == null || events == null || !IsOfficer(guild, UserId(call.Account)))
            {
                return Server.Refuse("NotAllowed");
            }
            Dictionary<string, object> resources = PlayerState.Section(guild, "resources");
            string[] keys = new string[] { "EventKey1", "EventKey2", "EventKey3", "EventKey4" };
            foreach (string key in keys)
            {
                if (Number(resources, events.GetOrDefault(key) as string ?? "") < 1)
                {
                    return Server.Refuse("NotEnoughKeys");
                }
            }
            foreach (string key in keys)
            {
                string keyId = events[key] as string;
                resources[keyId] = Number(resources, keyId) - 1;
            }
            guild["eventBossNodeUnlocked"] = true;
            guild["eventBossNodeUnlockedTime"] = Now();
            Sync(call.Store, guild);
            return new Dictionary<string, object>();
        }

        // ---- what the client sees

        /// <summary>
        /// The guild as the given user's client reads it (see the client's Guild).
        /// </summary>
        public static Dictionary<string, object> View(Store store, Dictionary<string, object> guild, string forUser)
        {
            Dictionary<string, object> view = new Dictionary<string, object>();
            string[] copied = new string[] { "guildId", "name", "level", "description", "motd", "policy", "herald", "channel", "resources", "relics", "raids", "eventBossNodeUnlocked", "eventBossNodeUnlockedTime", "lbCurrency" };
            foreach (string key in copied)
            {
                if (guild.ContainsKey(key))
                {
                    view[key] = Store.Copy(guild[key]);
                }
            }
            Dictionary<string, object> members = new Dictionary<string, object>();
            foreach (string userId in Members(guild).Keys)
            {
                members[userId] = MemberView(store, guild, userId);
            }
            view["members"] = members;
            Dictionary<string, object> requests = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> request in PlayerState.Section(guild, "requests"))
            {
                Dictionary<string, object> account = store.Accounts.GetSubtree(request.Key);
                if (account != null)
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    item["requestedOn"] = ((Dictionary<string, object>)request.Value).GetOrDefault("requestedOn");
                    item["user"] = Social(store, account);
                    requests[request.Key] = item;
                }
            }
            view["requests"] = requests;
            Dictionary<string, object> rewards = new Dictionary<string, object>();
            foreach (string raidId in PlayerState.Section(guild, "raids").Keys)
            {
                rewards[raidId] = RewardView(guild, raidId, forUser);
            }
            view["raidRewards"] = rewards;
            return view;
        }

        private static Dictionary<string, object> MemberView(Store store, Dictionary<string, object> guild, string userId)
        {
            Dictionary<string, object> member = Members(guild).GetSubtree(userId);
            Dictionary<string, object> view = new Dictionary<string, object>();
            view["role"] = member["role"];
            view["lastActive"] = member.GetOrDefault("lastActive");
            view["donations"] = Store.Copy(member.GetOrDefault("donations") ?? new Dictionary<string, object>());
            view["user"] = Social(store, store.Accounts.GetSubtree(userId));
            return view;
        }

        /// <summary>
        /// The user's claim of a raid, with the run's attackers ranked by damage.
        /// </summary>
        private static Dictionary<string, object> RewardView(Dictionary<string, object> guild, string raidId, string userId)
        {
            Dictionary<string, object> claim = PlayerState.Section(PlayerState.Section(guild, "raidRewards"), raidId).GetSubtree(userId) ?? new Dictionary<string, object>();
            Dictionary<string, object> attackers = PlayerState.Section(PlayerState.Section(PlayerState.Section(guild, "raids"), raidId), "attackers");
            List<string> ranked = new List<string>(attackers.Keys);
            ranked.Sort(delegate(string a, string b) { return Number(attackers.GetSubtree(b), "damage").CompareTo(Number(attackers.GetSubtree(a), "damage")); });
            Dictionary<string, object> rankedAttackers = new Dictionary<string, object>();
            for (int i = 0; i < ranked.Count; i++)
            {
                Dictionary<string, object> attacker = (Dictionary<string, object>)Store.Copy(attackers[ranked[i]]);
                attacker["rank"] = i + 1;
                rankedAttackers[ranked[i]] = attacker;
            }
            Dictionary<string, object> view = new Dictionary<string, object>();
            view["rewardTime"] = Number(claim, "rewardTime");
            view["grants"] = Store.Copy(claim.GetOrDefault("grants") ?? new List<object>());
            view["attackers"] = rankedAttackers;
            return view;
        }

        private static Dictionary<string, object> Digest(Store store, Dictionary<string, object> guild)
        {
            Dictionary<string, object> digest = new Dictionary<string, object>();
            digest["guildId"] = guild["guildId"];
            digest["name"] = guild["name"];
            digest["policy"] = guild["policy"];
            digest["herald"] = guild["herald"];
            digest["memberCount"] = Members(guild).Count;
            digest["capacity"] = Capacity(store, guild);
            digest["deleted"] = IsDeleted(guild);
            foreach (KeyValuePair<string, object> member in Members(guild))
            {
                if (Role(guild, member.Key) == "MASTER" && store.Accounts.GetSubtree(member.Key) != null)
                {
                    digest["leaderName"] = store.Accounts.GetSubtree(member.Key)["screenName"];
                }
            }
            return digest;
        }

        /// <summary>
        /// A player's public face (see the client's SocialData): the commander is the squad's
        /// commander card, and its level is the player's champion level.
        /// </summary>
        public static Dictionary<string, object> Social(Store store, Dictionary<string, object> account)
        {
            Dictionary<string, object> social = new Dictionary<string, object>();
            social["userId"] = account["userId"];
            social["screenName"] = account["screenName"];
            social["championLevel"] = 1;
            social["honorScore"] = Number(Player(account).GetSubtree("counters"), "honor");
            List<object> cards = (account.GetSubtree("deck") ?? new Dictionary<string, object>()).GetOrDefault("cards") as List<object> ?? new List<object>();
            foreach (object cardObj in cards)
            {
                Dictionary<string, object> card = (Dictionary<string, object>)cardObj;
                Dictionary<string, object> stats = PlayerState.Component(store, card.GetOrDefault("template_name") as string ?? "", "Statistics");
                if (stats != null && stats.GetOrDefault("ClassType") as string == "commander")
                {
                    social["commanderEntityId"] = card["template_name"];
                    Dictionary<string, object> levelUp = (card.GetSubtree("persistentData") ?? new Dictionary<string, object>()).GetSubtree("LevelUp");
                    social["championLevel"] = levelUp != null ? Number(levelUp, "currentLevel") : 1;
                }
            }
            social["guildEventPerformance"] = Store.Copy(Player(account).GetSubtree("guildEventPerformance") ?? new Dictionary<string, object>());
            return social;
        }

        // ---- membership bookkeeping

        private static void AddMember(Store store, Dictionary<string, object> guild, string userId, string role)
        {
            Dictionary<string, object> member = new Dictionary<string, object>();
            member["role"] = role;
            member["joinedOn"] = Now();
            member["lastActive"] = Now();
            member["donations"] = new Dictionary<string, object>();
            Members(guild)[userId] = member;
            PlayerState.Section(guild, "requests").Remove(userId);
            Sync(store, guild);
        }

        private static void RemoveMember(Store store, Dictionary<string, object> guild, string userId)
        {
            Members(guild).Remove(userId);
            Dictionary<string, object> account = store.Accounts.GetSubtree(userId);
            if (account != null)
            {
                Player(account).Remove("guild");
                PlayerState.Section(PlayerState.Section(Player(account), "chat"), "channels").Remove("Alliance");
            }
            Sync(store, guild);
        }

        /// <summary>
        /// Gives each member's account the guild as that member sees it, and the guild's chat room.
        /// </summary>
        private static void Sync(Store store, Dictionary<string, object> guild)
        {
            foreach (string userId in Members(guild).Keys)
            {
                Dictionary<string, object> account = store.Accounts.GetSubtree(userId);
                if (account != null)
                {
                    Player(account)["guild"] = View(store, guild, userId);
                    PlayerState.Section(PlayerState.Section(Player(account), "chat"), "channels")["Alliance"] = guild["channel"];
                }
            }
        }

        /// <summary>
        /// Seeded raid start times at or below zero, and negative victory, attack and boss-node
        /// times, count from the server's start (e.g. a raid started -600000 began ten minutes
        /// before), so a seed can hold running and finished raids.
        /// </summary>
        private static void SeedTimes(Store store)
        {
            long now = Now();
            foreach (object guildObj in store.Section("guilds").Values)
            {
                Dictionary<string, object> guild = (Dictionary<string, object>)guildObj;
                foreach (object raidObj in PlayerState.Section(guild, "raids").Values)
                {
                    Dictionary<string, object> raid = (Dictionary<string, object>)raidObj;
                    raid["startTime"] = Relative(Number(raid, "startTime"), now);
                    if (Number(raid, "victoryTime") < 0)
                    {
                        raid["victoryTime"] = now + Number(raid, "victoryTime");
                    }
                    foreach (object attackerObj in PlayerState.Section(raid, "attackers").Values)
                    {
                        Dictionary<string, object> attacker = (Dictionary<string, object>)attackerObj;
                        if (Number(attacker, "timeStamp") < 0)
                        {
                            attacker["timeStamp"] = now + Number(attacker, "timeStamp");
                        }
                    }
                }
                if (Number(guild, "eventBossNodeUnlockedTime") < 0)
                {
                    guild["eventBossNodeUnlockedTime"] = now + Number(guild, "eventBossNodeUnlockedTime");
                }
                Sync(store, guild);
            }
        }

        private static double Relative(double time, long now)
        {
            return time <= 0 ? now + time : time;
        }

        private static void GrantToPlayer(Dictionary<string, object> account, List<object> grants)
        {
            Dictionary<string, object> resources = PlayerState.Section(Player(account), "resources");
            foreach (object grantObj in grants)
            {
                Dictionary<string, object> grant = (Dictionary<string, object>)grantObj;
                if (grant.GetOrDefault("GrantType") as string == "ResourceGrant")
                {
                    string id = grant["EntityTemplateId"] as string;
                    resources[id] = Number(resources, id) + Convert.ToDouble(grant["Quantity"]);
                }
            }
        }

        // ---- look-ups

        private static Dictionary<string, object> MyGuild(Call call)
        {
            Dictionary<string, object> guild = GuildOf(call.Store, UserId(call.Account));
            if (guild != null)
            {
                Members(guild).GetSubtree(UserId(call.Account))["lastActive"] = Now();
            }
            return guild;
        }

        private static Dictionary<string, object> GuildOf(Store store, string userId)
        {
            foreach (object guildObj in store.Section("guilds").Values)
            {
                Dictionary<string, object> guild = (Dictionary<string, object>)guildObj;
                if (!IsDeleted(guild) && Members(guild).ContainsKey(userId))
                {
                    return guild;
                }
            }
            return null;
        }

        private static Dictionary<string, object> FindByName(Store store, string name)
        {
            foreach (object guildObj in store.Section("guilds").Values)
            {
                Dictionary<string, object> guild = (Dictionary<string, object>)guildObj;
                if (!IsDeleted(guild) && string.Equals(guild["name"] as string, name.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return guild;
                }
            }
            return null;
        }

        private static Dictionary<string, object> GuildReply(Call call, Dictionary<string, object> guild)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            if (guild != null)
            {
                reply["guild"] = View(call.Store, guild, UserId(call.Account));
            }
            return reply;
        }

        private static List<object> RequirementList(Dictionary<string, object> collection, string setName)
        {
            return collection == null ? new List<object>() : collection.GetOrDefault(setName) as List<object> ?? new List<object>();
        }

        private static int LevelCurve(Store store, Dictionary<string, object> guild, string curve)
        {
            List<object> values = (PlayerState.Component(store, "e_guild_level_curve", "GuildLevelCurve") ?? new Dictionary<string, object>()).GetOrDefault(curve) as List<object>;
            int level = Convert.ToInt32(guild["level"]);
            return Convert.ToInt32(values[Math.Max(0, Math.Min(level, values.Count) - 1)]);
        }

        private static int Capacity(Store store, Dictionary<string, object> guild)
        {
            return LevelCurve(store, guild, "Capacity");
        }

        private static int RelicSlots(Store store, Dictionary<string, object> guild)
        {
            return LevelCurve(store, guild, "RelicSlots");
        }

        private static double GuildCost(Store store)
        {
            return Convert.ToDouble((PlayerState.Component(store, "e_game_tuning", "GameTuning") ?? new Dictionary<string, object>()).GetOrDefault("GuildCost"));
        }

        private static bool Owns(Dictionary<string, object> guild, string relicId)
        {
            return Number(PlayerState.Section(guild, "resources"), relicId) > 0 || ((List<object>)guild["relics"]).Contains(relicId);
        }

        private static Dictionary<string, object> Members(Dictionary<string, object> guild)
        {
            return PlayerState.Section(guild, "members");
        }

        private static string Role(Dictionary<string, object> guild, string userId)
        {
            Dictionary<string, object> member = Members(guild).GetSubtree(userId);
            return member == null ? null : member["role"] as string;
        }

        private static void SetRole(Dictionary<string, object> guild, string userId, string role)
        {
            Members(guild).GetSubtree(userId)["role"] = role;
        }

        private static bool IsOfficer(Dictionary<string, object> guild, string userId)
        {
            string role = Role(guild, userId);
            return role == "MASTER" || role == "OFFICER" || role == "SECRETMASTER";
        }

        private static bool IsDeleted(Dictionary<string, object> guild)
        {
            return Equals(guild.GetOrDefault("deleted"), true);
        }

        private static string Policy(string policy)
        {
            return policy == "Approval" ? "Approval" : "Open";
        }

        private static string UserId(Dictionary<string, object> account)
        {
            return account["userId"] as string;
        }

        private static Dictionary<string, object> Player(Dictionary<string, object> account)
        {
            return PlayerState.Section(account, "player");
        }

        private static double Number(Dictionary<string, object> dict, string key)
        {
            object value = dict == null ? null : dict.GetOrDefault(key);
            return value == null ? 0 : Convert.ToDouble(value);
        }

        private static Dictionary<string, object> Result(string result)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["result"] = result;
            return reply;
        }
    }
}
