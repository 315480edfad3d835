/// <summary>
/// Equips an owned relic in the player's guild, into a free slot, or in place of swapOutId which
/// goes back to the guild's inventory.
/// </summary>
public class GuildEquipRelicTransaction : BaseTransaction
{
    public GuildEquipRelicTransaction(string relicId, string swapOutId)
        : base("guild", "equipRelic")
    {
        Args["relicId"] = relicId;
        Args["swapOutId"] = swapOutId;
    }
}
