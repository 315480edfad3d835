/// <summary>
/// Buys a quantity of a consumable or resource at its catalog price, as the client has already
/// done locally: the server takes the cost and grants the item.
/// </summary>
public class BuyConsumableTransaction : BaseTransaction
{
    public BuyConsumableTransaction(string itemId, int quantity)
        : base("shop", "buyConsumable")
    {
        Args["itemId"] = itemId;
        Args["quantity"] = quantity;
    }
}
