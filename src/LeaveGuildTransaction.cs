/// <summary>
/// Leaves the player's guild; a master who is the last member abolishes it.
/// </summary>
public class LeaveGuildTransaction : BaseTransaction
{
    public LeaveGuildTransaction()
        : base("guild", "leave")
    {
    }
}
