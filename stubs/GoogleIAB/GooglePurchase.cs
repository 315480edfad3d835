// Stand-in for the Prime31 Google IAB plugin's GooglePurchase: one purchase the store holds for the player.
public class GooglePurchase
{
	public enum GooglePurchaseState
	{
		Purchased,
		Canceled,
		Refunded
	}

	public string packageName;
	public string orderId;
	public string productId;
	public string purchaseToken;
	public GooglePurchaseState purchaseState;
	public string originalJson;
	public string signature;

	public override string ToString()
	{
		return "<GooglePurchase> productId: " + productId + ", state: " + purchaseState + ", orderId: " + orderId;
	}
}
