/*
 * Reads one guild's search-result summary from parsed server data into plain fields, with no
 * server calls. Missing counts read as 0, and a missing deleted flag reads as false.
 */
using System.Collections.Generic;

/// <summary>
/// A guild's summary in search results: {"guildId", "name", "leaderName", "policy", "memberCount",
/// "capacity", "herald", "deleted"}.
/// </summary>
public class GuildDigest
{
    public string GuildId;
    public string GuildName;
    public string LeaderName;
    public string Policy;
    public int MemberCount;
    public int Capacity;
    public string Herald;
    public bool Deleted;

    public GuildDigest(Dictionary<string, object> data)
    {
        GuildId = data.GetOrDefault("guildId") as string;
        GuildName = data.GetOrDefault("name") as string;
        LeaderName = data.GetOrDefault("leaderName") as string;
        // Unlike Guild, there is no "Open" default here: a missing policy stays null.
        Policy = data.GetOrDefault("policy") as string;
        MemberCount = data.SafeGetInt("memberCount", 0);
        Capacity = data.SafeGetInt("capacity", 0);
        Herald = data.GetOrDefault("herald") as string;
        Deleted = data.SafeGetBool("deleted", false);
    }
}
