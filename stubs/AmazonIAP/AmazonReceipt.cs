// Stand-in for the Amazon In-App Purchasing plugin's AmazonReceipt: the receipt of a charged purchase.
public class AmazonReceipt
{
	public string type;
	public string token;
	public string sku;

	public override string ToString()
	{
		return "<AmazonReceipt> " + sku + ", token: " + token;
	}
}
