// Stand-in for the Amazon In-App Purchasing plugin's AmazonIAP: a store that lists the game's catalog prices and answers every purchase unpaid, unless a test sets Paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using UnityEngine;

public static class AmazonIAP
{
	/// <summary>
	/// Off by default: a purchase ends failed. Only a test's own call sets it, and then a purchase
	/// is charged and answered with a receipt.
	/// </summary>
	public static bool Paid;

	public const string UserId = "amzn1.account.STANDIN";

	/// <summary>
	/// Starts the plugin's service; the stand-in's store needs no start.
	/// </summary>
	public static void kickIt()
	{
	}

	/// <summary>
	/// Lists the asked-for products that the game's catalog prices; the others come back unavailable.
	/// </summary>
	public static void initiateItemDataRequest(string[] skus)
	{
		List<string> unavailable = new List<string>();
		List<AmazonItem> items = new List<AmazonItem>();
		foreach (string sku in skus)
		{
			Dictionary<string, object> product = FindProduct(sku);
			if (product == null)
			{
				unavailable.Add(sku);
				continue;
			}
			AmazonItem item = new AmazonItem();
			item.sku = sku;
			item.type = "CONSUMABLE";
			item.price = "$" + Convert.ToDouble(product["DefaultMSRP"], CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture);
			item.title = product["ItemName"] as string;
			item.description = product["ItemDescription"] as string;
			items.Add(item);
		}
		AmazonIAPManager.Post(() => AmazonIAPManager.RaiseItemDataRequestFinished(unavailable, items));
	}

	public static void initiateGetUserIdRequest()
	{
		AmazonIAPManager.Post(() => AmazonIAPManager.RaiseGetUserIdResponse(UserId));
	}

	public static void initiatePurchaseRequest(string sku)
	{
		if (!Paid || FindProduct(sku) == null)
		{
			AmazonIAPManager.Post(() => AmazonIAPManager.RaisePurchaseFailed("FAILED"), AmazonIAPManager.PurchaseSheetSeconds);
			return;
		}
		AmazonReceipt receipt = new AmazonReceipt();
		receipt.type = "CONSUMABLE";
		receipt.sku = sku;
		receipt.token = Guid.NewGuid().ToString("N");
		AmazonIAPManager.Post(() => AmazonIAPManager.RaisePurchaseSuccessful(receipt), AmazonIAPManager.PurchaseSheetSeconds);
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
