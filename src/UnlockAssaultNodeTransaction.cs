/// <summary>
/// Spends one of each of the guild event's four keys to open the assault map's boss node.
/// </summary>
public class UnlockAssaultNodeTransaction : BaseTransaction
{
    public UnlockAssaultNodeTransaction()
        : base("guild", "unlockAssaultNode")
    {
    }
}
