/// <summary>
/// Collects the reward of an arena title the player has reached.
/// </summary>
public class TitleCollectTransaction : BaseTransaction
{
    public TitleCollectTransaction(double titleLevel)
        : base("player", "collectTitle")
    {
        Args["level"] = (int)titleLevel;
    }
}
