/// <summary>
/// Opens a chest: the server rolls its loot table, keeps the grant and sends it back ("grant").
/// </summary>
public class OpenChestTransaction : BaseTransaction
{
    public OpenChestTransaction(string lootTable)
        : base("dungeon", "openChest")
    {
        Args["lootTable"] = lootTable;
    }
}
