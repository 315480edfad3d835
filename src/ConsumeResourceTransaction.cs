/// <summary>
/// Tells the server the player used one of a consumable on a hero.
/// </summary>
public class ConsumeResourceTransaction : BaseTransaction
{
    public ConsumeResourceTransaction(string resourceName, string entityId)
        : base("player", "consume")
    {
        Args["resource"] = resourceName;
        Args["entityId"] = entityId;
    }
}
