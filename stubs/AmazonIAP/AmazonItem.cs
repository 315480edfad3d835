// Stand-in for the Amazon In-App Purchasing plugin's AmazonItem: a product as the Amazon store lists it.
public class AmazonItem
{
	public string description;
	public string type;
	public string price;
	public string sku;
	public string smallIconUrl;
	public string title;

	public override string ToString()
	{
		return "<AmazonItem> " + sku + ": " + title + ", " + price;
	}
}
