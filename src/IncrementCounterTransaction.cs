/// <summary>
/// Adds to one of the player's counters on the server.
/// </summary>
public class IncrementCounterTransaction : BaseTransaction
{
    public IncrementCounterTransaction(string counterName, int amount)
        : base("player", "incrementCounter")
    {
        Args["name"] = counterName;
        Args["amount"] = amount;
    }
}
