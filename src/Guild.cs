/*
 * Builds a guild from the server's parsed reply and keeps it as the client's working copy. Member,
 * invite and reload requests go out as queued transactions, and their success callbacks change
 * that copy. Roster and MemberById hold the same GuildMember objects, and every change goes
 * through both. Resource, relic and capacity figures come from Inventory and the level curve
 * service, so they follow Level. Roster changes reach guild chat only when the player's chat has
 * the guild channel. RefreshGuild swaps in a whole new Guild object rather than updating this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A guild as the server sends it: {"guildId", "name", "level", "description", "motd", "policy"
/// ("Open"/"Approval"), "herald", "channel", "members": {userId: member}, "requests": {userId: request},
/// "resources": {id: amount} (aether, keys, owned relics), "relics": [equipped relic ids],
/// "raids": {raidId: raid}, "raidRewards": {raidId: this player's reward}, "eventBossNodeUnlockedTime",
/// "eventBossNodeUnlocked", "lbCurrency": {id: amount}}.
/// </summary>
public class Guild
{
    public string GuildId;
    public string GuildName;
    public int Level;
    public string Description;
    public string GuildMOTD;
    public string Policy;
    public string Herald;
    public string RealTimeChannel;
    /// <summary>
    /// Game time when the object was built; 0 if the time service isn't available yet.
    /// </summary>
    public double LoadedOnDate;

    public List<GuildMember> Roster = new List<GuildMember>();
    /// <summary>
    /// Holds the same members as Roster, keyed by user id; AddMember and ChangeMember update both,
    /// so lookups and the list never disagree.
    /// </summary>
    public Dictionary<string, GuildMember> MemberById = new Dictionary<string, GuildMember>();
    public List<GuildInvite> ReceivedGuildRequests = new List<GuildInvite>();
    public Inventory Inventory = new Inventory();
    public List<GearComponent> ActiveRelics = new List<GearComponent>();
    public Dictionary<string, RaidEntry> Raids = new Dictionary<string, RaidEntry>();
    public Dictionary<string, RaidRewardEntry> RaidRewards = new Dictionary<string, RaidRewardEntry>();
    public Dictionary<string, double> LBCurrency = new Dictionary<string, double>();
    public long EventBossNodeUnlockedTime;
    public bool EventBossNodeUnlocked;

    public Guild(Dictionary<string, object> data)
    {
        GuildId = data.GetOrDefault("guildId") as string;
        GuildName = data.GetOrDefault("name") as string;
        // Missing fields take defaults: level 1, an empty description and message of the day, and
        // policy "Open". Id, name, herald and channel stay null.
        Level = data.SafeGetInt("level", 1);
        Description = data.GetOrDefault("description") as string ?? string.Empty;
        GuildMOTD = data.GetOrDefault("motd") as string ?? string.Empty;
        Policy = data.GetOrDefault("policy") as string ?? "Open";
        Herald = data.GetOrDefault("herald") as string;
        RealTimeChannel = data.GetOrDefault("channel") as string;
        EventBossNodeUnlockedTime = (long)data.SafeGetDouble("eventBossNodeUnlockedTime", 0);
        EventBossNodeUnlocked = data.SafeGetBool("eventBossNodeUnlocked", false);
        LoadedOnDate = ServiceLocator.time != null ? ServiceLocator.time.gameTime : 0;

        // Each member and request value must be a dictionary, or the cast throws. A missing
        // subtree reads as empty.
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("members") ?? new Dictionary<string, object>())
        {
            GuildMember member = new GuildMember(pair.Key, (Dictionary<string, object>)pair.Value);
            Roster.Add(member);
            MemberById[pair.Key] = member;
        }
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("requests") ?? new Dictionary<string, object>())
        {
            ReceivedGuildRequests.Add(new GuildInvite(pair.Key, (Dictionary<string, object>)pair.Value));
        }
        Inventory.loadFromServerData(data.GetSubtree("resources") ?? new Dictionary<string, object>());
        List<object> relics = data.GetOrDefault("relics") as List<object> ?? new List<object>();
        foreach (object relicId in relics)
        {
            // Relic ids with no matching template are skipped, so ActiveRelics can hold fewer
            // entries than the server listed.
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(relicId as string);
            if (template != null)
            {
                ActiveRelics.Add(template.GetComponent<GearComponent>());
            }
        }
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("raids") ?? new Dictionary<string, object>())
        {
            Raids[pair.Key] = new RaidEntry(pair.Key, (Dictionary<string, object>)pair.Value);
        }
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("raidRewards") ?? new Dictionary<string, object>())
        {
            RaidRewards[pair.Key] = new RaidRewardEntry((Dictionary<string, object>)pair.Value);
        }
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("lbCurrency") ?? new Dictionary<string, object>())
        {
            LBCurrency[pair.Key] = Convert.ToDouble(pair.Value);
        }
    }

    public bool IsPlayerGuild
    {
        // Compares ids, so a separately loaded copy of the player's guild also counts as theirs.
        get { return GameState.Player.Guild != null && GameState.Player.Guild.GuildId == GuildId; }
    }

    public string MyRole
    {
        // Null when the signed-in player isn't in MemberById.
        get { return getMemberRole(GameState.Authentication.PlatformUserId); }
    }

    public int GetCapacity()
    {
        return ServiceLocator.GuildLevelCurveManager.GetCapacity(Level);
    }

    public int GetRelicCapacity()
    {
        return ServiceLocator.GuildLevelCurveManager.GetRelicSlots(Level);
    }

    public int GetMaxValue(string resourceName)
    {
        // The cap depends on Level only, so every resource name gets the same value, truncated to
        // int.
        return (int)ServiceLocator.GuildLevelCurveManager.GetResourceCap(Level);
    }

    public double GetResourceValue(string resourceName)
    {
        // An id the inventory doesn't hold reads as 0.
        return Inventory.Values.ContainsKey(resourceName) ? Inventory.Values[resourceName].Quantity : 0;
    }

    /// <summary>
    /// Guild resources do not regenerate, so the current value is the stored one.
    /// </summary>
    public double GetResourceValue(string resourceName, bool current)
    {
        return GetResourceValue(resourceName);
    }

    public void GrantResource(string resourceName, double amount)
    {
        Inventory.Add(resourceName, amount);
    }

    public string getMemberRole(string userId)
    {
        // Null for a user not in the roster.
        GuildMember member = MemberById.GetOrDefault(userId);
        return member != null ? member.Role : null;
    }

    public string GetRankForPlayer(string userId)
    {
        return getMemberRole(userId);
    }

    public bool hasRequestedJoin(string userId)
    {
        // Linear scan of pending requests by user id.
        foreach (GuildInvite invite in ReceivedGuildRequests)
        {
            if (invite.UserId == userId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The server's answer ("OK", "Full", "NotFound", "AlreadyAccepted"...) reaches the callback; on
    /// "OK" the new member is in the roster.
    /// </summary>
    public void acceptInvite(GuildInvite invite, Action<GuildInvite, string> callback)
    {
        // The callback runs with the server's result on every answer, but the roster only grows on
        // "OK" with a member attached. The request itself stays in ReceivedGuildRequests until
        // removeInvite takes it out.
        new GuildAcceptRequestTransaction(invite.UserId)
        {
            SuccessCallback = delegate(BaseTransaction txn)
            {
                GuildAcceptRequestTransaction accept = (GuildAcceptRequestTransaction)txn;
                if (accept.Result == "OK" && accept.Member != null)
                {
                    AddMember(accept.Member);
                }
                callback(invite, accept.Result);
            }
        }.queue();
    }

    public void declineInvite(GuildInvite invite)
    {
        // Only queues the server request; nothing local changes and no callback reports the
        // result.
        new GuildDeclineRequestTransaction(invite.UserId).queue();
    }

    public void removeInvite(GuildInvite invite)
    {
        // Local only; no request reaches the server.
        ReceivedGuildRequests.Remove(invite);
    }

    public void promoteMember(GuildMember member, Action<GuildMember, string> callback)
    {
        ChangeMember("promote", member, callback);
    }

    public void demoteMember(GuildMember member, Action<GuildMember, string> callback)
    {
        ChangeMember("demote", member, callback);
    }

    public void kickMember(GuildMember member, Action<GuildMember, string> callback)
    {
        ChangeMember("kick", member, callback);
    }

    /// <summary>
    /// Applies the server's new roles (or the removal) to the roster before the callback runs.
    /// </summary>
    private void ChangeMember(string change, GuildMember member, Action<GuildMember, string> callback)
    {
        // One server request covers promote, demote and kick; the change word picks which.
        new GuildMemberChangeTransaction(change, member.UserId)
        {
            SuccessCallback = delegate(BaseTransaction txn)
            {
                GuildMemberChangeTransaction result = (GuildMemberChangeTransaction)txn;
                // "ABDICATED" is applied the same way as "OK".
                if (result.Result == "OK" || result.Result == "ABDICATED")
                {
                    if (change == "kick")
                    {
                        // A kick drops the member from both collections before roles are applied,
                        // so any role the server sends for them is ignored.
                        Roster.Remove(member);
                        MemberById.Remove(member.UserId);
                        SendSystemMessage(member.UserData.ScreenName + " was removed from our Guild");
                    }
                    // Roles for ids not in the roster are skipped and the others are overwritten,
                    // so one answer can change several members.
                    foreach (KeyValuePair<string, string> role in result.Roles)
                    {
                        if (MemberById.ContainsKey(role.Key))
                        {
                            MemberById[role.Key].Role = role.Value;
                        }
                    }
                    BroadcastUpdate();
                }
                // Runs for failure results as well, after any local changes.
                callback(member, result.Result);
            }
        }.queue();
    }

    private void AddMember(GuildMember member)
    {
        // Replacing by user id keeps one roster entry per user; the new object goes to the end of
        // the list.
        if (MemberById.ContainsKey(member.UserId))
        {
            Roster.Remove(MemberById[member.UserId]);
        }
        Roster.Add(member);
        MemberById[member.UserId] = member;
    }

    /// <summary>
    /// Adds the player's freshly earned event currency to their own performance and the guild total.
    /// </summary>
    public void liveUpdateMyPerformance(string resourceId, int amount)
    {
        // Only currencies the guild already tracks are counted. Other ids change nothing, not even
        // the player's own performance.
        if (!LBCurrency.ContainsKey(resourceId))
        {
            return;
        }
        // Example: LBCurrency holds 100 and amount is 5, so the guild total becomes 105 and the
        // player's own entry also rises by 5.
        LBCurrency[resourceId] += amount;
        GuildMember me = MemberById.GetOrDefault(GameState.Authentication.PlatformUserId);
        if (me != null && me.UserData != null)
        {
            me.UserData.GuildEventPerformance[resourceId] = me.UserData.GuildEventPerformance.GetOrDefault(resourceId) + amount;
        }
    }

    /// <summary>
    /// Equipped relics give their buffs through the GearComponents in ActiveRelics; after a change
    /// the list is made to match the guild's relic slots.
    /// </summary>
    public void ResetRelicBuffs()
    {
        // Extra relics are taken off from the end and returned to the guild inventory, one each.
        // Example: with capacity 3 and five relics, the last two go back and three stay.
        while (ActiveRelics.Count > GetRelicCapacity())
        {
            GrantResource(ActiveRelics[ActiveRelics.Count - 1].GetEntityTemplateId(), 1);
            ActiveRelics.RemoveAt(ActiveRelics.Count - 1);
        }
        // Null entries are cleared after the trim, so the list can end below capacity.
        ActiveRelics.RemoveAll(relic => relic == null);
    }

    public void SendSystemMessage(string message)
    {
        // With no channel the message is dropped silently; the same holds for every broadcast
        // below.
        ChannelConfiguration channel = GuildChannel();
        if (channel != null)
        {
            ServiceLocator.Chat.SendSystemMessageToChannel(channel, message);
        }
    }

    public void BroadcastUpdate()
    {
        // "guild" and "relics" updates carry the guild id; MOTD and herald updates carry the new
        // text.
        BroadcastGuildUpdate("guild", GuildId);
    }

    public void BroadcastMOTDUpdate(string motd)
    {
        BroadcastGuildUpdate("motd", motd);
    }

    public void BroadcastHeraldUpdate(string herald)
    {
        BroadcastGuildUpdate("herald", herald);
    }

    public void BroadcastRelicUpdate()
    {
        BroadcastGuildUpdate("relics", GuildId);
    }

    private void BroadcastGuildUpdate(string type, string param)
    {
        ChannelConfiguration channel = GuildChannel();
        if (channel != null)
        {
            ServiceLocator.Chat.SendGuildUpdateToChannel(channel, type, param);
        }
    }

    /// <summary>
    /// The guild's chat channel, once the player's chat has joined it.
    /// </summary>
    private ChannelConfiguration GuildChannel()
    {
        // Returns null until chat and its configuration exist and the guild has a channel id;
        // after that, looks the channel up by that id.
        if (ServiceLocator.Chat == null || ServiceLocator.Chat.ChatConfiguration == null || RealTimeChannel == null)
        {
            return null;
        }
        return ServiceLocator.Chat.ChatConfiguration.ChannelById.GetOrDefault(RealTimeChannel);
    }

    /// <summary>
    /// Reloads the player's guild from the server and makes the answer the player's guild.
    /// </summary>
    public void RefreshGuild()
    {
        // Replaces GameState.Player.Guild with a new object, so code still holding this instance
        // keeps its old data.
        new GuildLoadTransaction(GuildId)
        {
            SuccessCallback = delegate(BaseTransaction txn)
            {
                GuildLoadTransaction load = (GuildLoadTransaction)txn;
                // The answer is applied only if the player still belongs to this guild when it
                // arrives, so a reply after leaving or switching guilds is dropped.
                if (load.GuildFound && GameState.Player.Guild != null && GameState.Player.Guild.GuildId == GuildId)
                {
                    GameState.Player.Guild = load.GuildLoaded;
                }
            }
        }.queue();
    }
}
