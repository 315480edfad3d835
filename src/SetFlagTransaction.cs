/// <summary>
/// Saves one of the player's flags on the server.
/// </summary>
public class SetFlagTransaction : BaseTransaction
{
    public SetFlagTransaction(string flagName, int value)
        : base("player", "setFlag")
    {
        Args["name"] = flagName;
        Args["value"] = value;
    }
}
