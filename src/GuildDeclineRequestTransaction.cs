/// <summary>
/// Turns down a player's request to join the player's guild.
/// </summary>
public class GuildDeclineRequestTransaction : BaseTransaction
{
    public GuildDeclineRequestTransaction(string userId)
        : base("guild", "declineRequest")
    {
        Args["userId"] = userId;
    }
}
