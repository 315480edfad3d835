using System.Collections.Generic;

/// <summary>
/// Accepts a player's request to join the player's guild. Result is "OK" (Member is the new
/// member), "Full", "NotFound", "AlreadyAccepted" or "AlreadyAcceptedNotOurGuild".
/// </summary>
public class GuildAcceptRequestTransaction : BaseTransaction
{
    public string Result;
    public GuildMember Member;

    public GuildAcceptRequestTransaction(string userId)
        : base("guild", "acceptRequest")
    {
        Args["userId"] = userId;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Result = Successful ? data.GetOrDefault("result") as string : ErrorMessage;
        if (data.GetSubtree("member") != null)
        {
            Member = new GuildMember(Args["userId"] as string, data.GetSubtree("member"));
        }
    }
}
