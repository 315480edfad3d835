// Stand-in for the Prime31 Google IAB plugin's GoogleSkuInfo: a product as the store lists it.
public class GoogleSkuInfo
{
	public string title;
	public string price;
	public string type;
	public string description;
	public string productId;

	public override string ToString()
	{
		return "<GoogleSkuInfo> " + productId + ": " + title + ", " + price;
	}
}
