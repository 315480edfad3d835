using System.Collections.Generic;

/// <summary>
/// Joins an Open guild, or asks to join an Approval guild (error "PendingApproval"). A full
/// guild refuses with "Full".
/// </summary>
public class JoinGuildTransaction : BaseTransaction
{
    public bool JoinSuccess;
    public string GuildId;

    public JoinGuildTransaction(string guildId)
        : base("guild", "join")
    {
        Args["guildId"] = guildId;
        GuildId = guildId;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        JoinSuccess = Successful && data.SafeGetBool("joined", false);
    }
}
