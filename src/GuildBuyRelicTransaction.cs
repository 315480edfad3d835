/// <summary>
/// Buys a relic for the player's guild with the guild's aether. The reply's "result" is "OK", or
/// "Error" when the guild can't buy it.
/// </summary>
public class GuildBuyRelicTransaction : BaseTransaction
{
    public GuildBuyRelicTransaction(string relicId)
        : base("guild", "buyRelic")
    {
        Args["relicId"] = relicId;
    }
}
