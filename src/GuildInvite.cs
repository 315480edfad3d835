using System.Collections.Generic;

/// <summary>
/// A player's request to join a guild: {"requestedOn": ms, "user": the player's social data}.
/// </summary>
public class GuildInvite
{
    public string UserId;
    public double RequestedOn;
    public SocialData SocialData;

    public GuildInvite(string userId, Dictionary<string, object> data)
    {
        UserId = userId;
        RequestedOn = data.SafeGetDouble("requestedOn", 0);
        SocialData = new SocialData(data.GetSubtree("user") ?? new Dictionary<string, object>());
    }
}
