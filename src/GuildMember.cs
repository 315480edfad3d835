/*
 * Builds one guild member from server data: role, social data, lifetime donations per aether id,
 * and a ready-made text for how long ago they were active.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One member of a guild: {"role": "MASTER"|"OFFICER"|"MEMBER", "lastActive": ms, "donations":
/// {aetherId: lifetime amount}, "user": the member's social data}.
/// </summary>
public class GuildMember
{
    public string UserId;
    public string Role;
    public string lastActive;
    public SocialData UserData;
    public Dictionary<string, double> AetherDonations = new Dictionary<string, double>();

    public GuildMember(string userId, Dictionary<string, object> data)
    {
        UserId = userId;
        // A missing role reads as "MEMBER". Missing user data still yields a SocialData built from
        // an empty dictionary.
        Role = data.GetOrDefault("role") as string ?? "MEMBER";
        UserData = new SocialData(data.GetSubtree("user") ?? new Dictionary<string, object>());
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("donations") ?? new Dictionary<string, object>())
        {
            AetherDonations[pair.Key] = Convert.ToDouble(pair.Value);
        }
        double lastActiveTime = data.SafeGetDouble("lastActive", 0);
        // Game time and lastActive share one unit, so the difference divided by 1000 gives
        // seconds, and future timestamps clamp to 0. Example: game time 1,000,000 and lastActive
        // 940,000 give 60 seconds.
        double secondsAgo = Math.Max(0, (ServiceLocator.time.gameTime - lastActiveTime) / 1000);
        // A zero or missing timestamp shows "-".
        lastActive = lastActiveTime <= 0 ? "-" : TimeSpan.FromSeconds(secondsAgo).ToHumanTime();
    }

    public string RoleFriendlyName
    {
        // Role "OFFICER" looks up "guild_role_officer".
        get { return HB.Loc("guild_role_" + Role.ToLower()); }
    }

    public double GetLifetimeAetherDonation(string aetherId)
    {
        return AetherDonations.GetOrDefault(aetherId);
    }
}
