/// <summary>
/// A store purchase the player has completed: the product's SKU and the store's id for the purchase
/// (the receipt signature, token or transaction id).
/// </summary>
public class PurchaseOrder
{
    public string Sku;
    public string OrderId;

    public PurchaseOrder(string sku, string orderId)
    {
        Sku = sku;
        OrderId = orderId;
    }
}
