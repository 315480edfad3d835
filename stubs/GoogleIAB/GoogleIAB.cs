// Stand-in for the Prime31 Google IAB plugin's GoogleIAB: a billing service that lists the game's catalog prices and answers every purchase unpaid, unless a test sets Paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using UnityEngine;

public static class GoogleIAB
{
	/// <summary>
	/// Off by default: a purchase ends as cancelled by the user. Only a test's own call sets it,
	/// and then a purchase is charged and held by the store until consumed.
	/// </summary>
	public static bool Paid;

	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	static int orderCount;

	public static void init(string publicKey)
	{
		GoogleIABManager.Post(GoogleIABManager.RaiseBillingSupported);
	}

	/// <summary>
	/// Lists the asked-for products that the game's catalog prices, and the purchases not yet consumed.
	/// </summary>
	public static void queryInventory(string[] skus)
	{
		List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
		foreach (string sku in skus)
		{
			Dictionary<string, object> product = FindProduct(sku);
			if (product != null)
			{
				GoogleSkuInfo info = new GoogleSkuInfo();
				info.productId = sku;
				info.type = "inapp";
				info.price = "$" + Convert.ToDouble(product["DefaultMSRP"], CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture);
				// Google Play names a product after the app too: "100 Gems (Game)".
				info.title = product["ItemName"] + " (Game)";
				info.description = product["ItemDescription"] as string;
				infos.Add(info);
			}
		}
		List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
		GoogleIABManager.Post(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, infos));
	}

	public static void purchaseProduct(string sku)
	{
		if (FindProduct(sku) == null)
		{
			GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("Item unavailable. (response: 4:Item Unavailable)"));
			return;
		}
		if (!Paid)
		{
			GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseFailed("User canceled. (response: -1005:User cancelled)"), GoogleIABManager.PurchaseSheetSeconds);
			return;
		}
		orderCount++;
		GooglePurchase purchase = new GooglePurchase();
		purchase.packageName = "com.standin.game";
		purchase.orderId = "GPA.0000-" + orderCount;
		purchase.productId = sku;
		purchase.purchaseToken = Guid.NewGuid().ToString("N");
		purchase.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
		Dictionary<string, object> json = new Dictionary<string, object>();
		json["orderId"] = purchase.orderId;
		json["packageName"] = purchase.packageName;
		json["productId"] = sku;
		json["purchaseState"] = 0;
		json["purchaseToken"] = purchase.purchaseToken;
		purchase.originalJson = Json.Serialize(json);
		purchase.signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
		owned.Add(purchase);
		GoogleIABManager.Post(() => GoogleIABManager.RaisePurchaseSucceeded(purchase), GoogleIABManager.PurchaseSheetSeconds);
	}

	public static void consumeProduct(string sku)
	{
		owned.RemoveAll(p => p.productId == sku);
	}

	/// <summary>
	/// The InAppPurchase data of the catalog entity sold under this SKU, or null.
	/// </summary>
	static Dictionary<string, object> FindProduct(string sku)
	{
		foreach (UnityEngine.Object asset in Resources.LoadAll("Data/Catalog"))
		{
			TextAsset file = asset as TextAsset;
			Dictionary<string, object> entities = file == null ? null : Json.Deserialize(file.text) as Dictionary<string, object>;
			if (entities == null) continue;
			foreach (object entity in entities.Values)
			{
				Dictionary<string, object> data = entity as Dictionary<string, object>;
				Dictionary<string, object> components = data == null ? null : data.GetValueOrDefault("components") as Dictionary<string, object>;
				Dictionary<string, object> iap = components == null ? null : components.GetValueOrDefault("InAppPurchase") as Dictionary<string, object>;
				if (iap != null && iap.GetValueOrDefault("SkuName") as string == sku)
				{
					return iap;
				}
			}
		}
		return null;
	}
}
