/*
 * Runs purchases through Amazon's IAP plugin. Init creates a persistent "AmazonIAP" GameObject
 * with an AmazonIAPManager, subscribes to its events and sends one item data request for the
 * catalog entries whose platform is Android. Init then completes in steps: item data result, then
 * a sorted catalog, then a user id request, then onGetUserIdResponseEvent, which calls the init
 * callback once. A purchase holds its item, extra data and callback in fields until the success or
 * failure handler clears them. Success also queues an IAPConfirmAmazonTransaction whose completion
 * reports stats and grants gems only when DoGrantOnSuccess is set, which the purchase path here
 * sets to false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles all Android store calls - follows interface IIAPManager
/// </summary>
public class KindleIAPManager : IIAPManager
{
	/// <summary>
	/// onGetUserIdResponseEvent clears this before calling it. queryInventoryFailedEvent calls it
	/// without clearing it.
	/// </summary>
	protected Callback m_InitCallback;
	protected IAPCompleteCallback m_CompleteCallback;

	// IAP fields
	private bool m_PurchaseInProgress = false;
	private InAppPurchaseComponent m_CurrentItem = null;
	private System.Object m_extraData = null;

	// Catalog
	protected List<InAppPurchaseComponent> Catalog;

	private bool m_TestMode;

	/// <summary>
	/// Stays null until the user id response arrives. It is appended to the receipt token to form
	/// the transaction id.
	/// </summary>
	private string m_AmazonUserId = null;
	/// <summary>
	/// Makes loadCatalogFromAmazon run only once. Reset clears it so that a new Init can query
	/// again.
	/// </summary>
	private bool m_Initted = false;
	private AmazonIAPManager m_Instance;

	public void Init(Callback callback)
	{
		// Cache off callback
		m_InitCallback = callback;
		GameLog.warn("KINDLE_IAP: INIT START");

		GameObject AmazonObj = new GameObject();
        AmazonObj.name = "AmazonIAP";
		AmazonObj.AddComponent<AmazonIAPManager>();
		// Keeps the plugin object and its component across scene loads.
		UnityEngine.Object.DontDestroyOnLoad(AmazonObj);

		AmazonIAP.kickIt();
		// The handlers are attached before the item data request at the end of Init, so its answer
		// has somewhere to go.
		AmazonIAPManager.itemDataRequestFailedEvent += queryInventoryFailedEvent;
		AmazonIAPManager.itemDataRequestFinishedEvent += queryInventorySucceededEvent;
		AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
		AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
		AmazonIAPManager.onGetUserIdResponseEvent += onGetUserIdResponseEvent;

		loadCatalogFromAmazon(false);
	}

    public void Reset(Callback callback)
    {
        // Every handler is removed before Init adds it again, so each store event runs it once.
        AmazonIAPManager.itemDataRequestFailedEvent -= queryInventoryFailedEvent;
        AmazonIAPManager.itemDataRequestFinishedEvent -= queryInventorySucceededEvent;
        AmazonIAPManager.purchaseFailedEvent -= purchaseFailedEvent;
        AmazonIAPManager.purchaseSuccessfulEvent -= purchaseSuccessfulEvent;
        AmazonIAPManager.onGetUserIdResponseEvent -= onGetUserIdResponseEvent;
        m_Initted = false;
        Init(callback);
    }
	
	
	/// <summary>
	/// Returns early once it has run. Otherwise it rebuilds the catalog from templates and asks
	/// Amazon about every SkuName in it.
	/// </summary>
	private void loadCatalogFromAmazon(bool testMode)
	{
		if(m_Initted)
		{
			return;
		}
		
		loadCatalog();
		m_Initted = true;
		m_TestMode = testMode;
		GameLog.warn("KINDLE_IAP: Billing supported verified, querying Amazon test mode: "+testMode);
		
		List<string> availableSkus = new List<string>();
		
		foreach(InAppPurchaseComponent itm in Catalog)
		{
			availableSkus.Add(itm.SkuName);
		}
		AmazonIAP.initiateItemDataRequest(availableSkus.ToArray());
	}

	/// <summary>
	/// This is the last init step. The callback is copied to a local and the field is nulled before
	/// the call. If the callback itself calls Reset, the new callback that Init stores is therefore
	/// not wiped, and a second response does not call the callback again.
	/// </summary>
	private void onGetUserIdResponseEvent(string userId)
	{
		GameLog.warn("KINDLE_IAP: Successfully loaded user id:" + userId);
		m_AmazonUserId = userId;

		if(m_InitCallback!=null)
		{
			Callback cb = m_InitCallback;
			m_InitCallback = null;
			cb();
		}
	}

	/// <summary>
	/// Uses the Android-platform entity templates that are marked available, sorted by DefaultMSRP.
	/// </summary>
	protected void loadCatalog()
	{
		// Here we want to iterate over the entity collection and load all registered platforms
		Catalog = new List<InAppPurchaseComponent>();
		
		List<GameObject> availableIAP = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("iap");
		
		for(int i=0; i<availableIAP.Count; i++)
		{
			InAppPurchaseComponent itm = availableIAP[i].GetComponent<InAppPurchaseComponent>();
			
			if(itm.Platform==RuntimePlatform.Android.ToString() && itm.Available)
			{
				itm.EntityTemplateId = availableIAP[i].GetEntityTemplateId();
				Catalog.Add(itm);
			}
		}
		Catalog.Sort(SortIAP);
	}
	
	/// <summary>
	/// Sorts in ascending order of DefaultMSRP. Ties return 0 and may end up in any order.
	/// </summary>
	private int SortIAP(InAppPurchaseComponent a, InAppPurchaseComponent b)
	{
		if(a.DefaultMSRP<b.DefaultMSRP)
		{
			return -1;
		}
		else if(a.DefaultMSRP>b.DefaultMSRP)
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}
	
	/// <summary>
	/// Returns the live list. Before item data arrives it holds the unpriced template entries, and
	/// afterwards only the items Amazon returned.
	/// </summary>
	public List<InAppPurchaseComponent> GetAvailablePurchases()
	{
		return Catalog;
	}
	
	/// <summary>
	/// Rebuilds the catalog from Amazon's answer. Catalog items that Amazon did not return are
	/// dropped. For example, a catalog of A, B and C with Amazon returning C and A gives C and A,
	/// which are then sorted by MSRP.
	/// </summary>
	private void queryInventorySucceededEvent(List<string> unavaibleSkus, List<AmazonItem> skus)
	{
		GameLog.warn("KINDLE_IAP: Query successful, found: " + skus.ToArray() + " and "+unavaibleSkus.Count + " unsupported skus" );
		foreach(string unavail in unavaibleSkus)
		{
			GameLog.warn("Unsupported: "+unavail);
		}
		
		// This comes back as an unordered collection - we have to sort it
		List<InAppPurchaseComponent> orderedList = new List<InAppPurchaseComponent>();

		foreach (AmazonItem sku in skus)
		{
			GameLog.warn("KINDLE_IAP: Checking sku " + sku.ToString());
			foreach (InAppPurchaseComponent itm in Catalog)
			{
				if(sku.sku==itm.SkuName)
				{
					itm.FormattedPrice = sku.price;
					itm.ItemName = sku.title;
					itm.ItemDescription = sku.title;	 // amazon uses the description to load the gem amount, no other description.
					itm.DeriveCurrencyCodeAndPrice();
					orderedList.Add(itm);
				}
			}
		}
		Catalog = orderedList;
		Catalog.Sort(SortIAP);

		// Now that we have the initial catalog loaded we need to query the user id, this will then
		// trigger the UX to load.
		AmazonIAP.initiateGetUserIdRequest();
	}
	
	/// <summary>
	/// Leaves an empty catalog and calls the init callback directly, so Init needs a non-null
	/// callback. No user id request follows on this path.
	/// </summary>
	private void queryInventoryFailedEvent()
	{
		Catalog = new List<InAppPurchaseComponent>();

		GameLog.warn("KINDLE_IAP: Android IAP Query Failed:");
		
		m_InitCallback();
	}	


	
	// IAP specific implementation
	// --------------------------------------------------------------------------------------------
	// Step 1 call this to start, it will call the callback upon completion with the results.
	public void BeginPurchase(InAppPurchaseComponent purchase, IAPCompleteCallback resultCallback, System.Object extraData)
	{
		// A rejected call gets a failure result straight away and leaves the held purchase
		// untouched.
		if(!m_PurchaseInProgress)
		{
			WaitingScreen.OpenScreen(HB.Loc("guildmemberentry_loading"));

			m_CurrentItem = purchase;
			m_extraData = extraData;
            m_PurchaseInProgress = true;
            ServiceLocator.Stats.Count("PurchaseDiamonds.Start", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());
            m_CompleteCallback = resultCallback;

			// The answer comes back through purchaseSuccessfulEvent or purchaseFailedEvent, and
			// both close the waiting screen opened above.
			AmazonIAP.initiatePurchaseRequest(purchase.SkuName);
			
			GameLog.warn("KINDLE_IAP: Starting purchase on "+purchase.SkuName);
		}
		else
		{
			GameLog.warn("Purchase already in progress for item "+purchase.GetEntityTemplateId());
			if(resultCallback!=null)
			{
				IAPResult result = new IAPResult();
				result.Successful = false;
				result.Message = "Purchase already in progress";
				result.AttemptedPurchase = purchase;
				resultCallback(result);
			}
		}
	}

	
	
	// The platform calls this upon success of a transaction
	private void purchaseSuccessfulEvent(AmazonReceipt rec)
	{
		// The work runs after the screen closes, so the held fields are read at that point, not
		// when the event fires.
		WaitingScreen.CloseScreen( () =>
		{
			IAPResult result = new IAPResult();
			result.Successful = true;
			
			ServiceLocator.Stats.Count("PurchaseDiamonds.Complete", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());

			GameLog.info("KINDLE_IAP: Enqueueing a transaction to do a grant");

			// Include the amazon user ID in our clientside record
			string userId = m_AmazonUserId;
			// With token "abc" and user id "u1" this gives "abc:u1". If the user id has not
			// arrived yet it gives "abc:", because concatenating a null string adds nothing.
			string transactionId = rec.token + ":" + userId;

            GameLog.warn("[PURCHASE] Enqueueing a purchase user id: " + userId + " sig: " + transactionId);

            GameState.Player.RecordIAPComplete(m_CurrentItem.SkuName, transactionId);

			// Queue up the transaction immediately
			IAPConfirmAmazonTransaction xact = new IAPConfirmAmazonTransaction(transactionId, m_CurrentItem.SkuName, m_CurrentItem.CurrencyCode, m_CurrentItem.Price, false, true, m_extraData);
			xact.IAPPurchased = m_CurrentItem;
			xact.DoGrantOnSuccess = false;
			xact.SuccessCallback += onIAPConfirmComplete;
			xact.queue();
			
			// The caller is told of success as soon as the transaction is queued, before the
			// server confirms it.
			if(m_CompleteCallback!=null)
			{
				m_CompleteCallback(result);
			}
			
			m_PurchaseInProgress = false;
			m_CurrentItem = null;
		});
	}
	
	/// <summary>
	/// Reports BuyIn only for a successful transaction. A failed confirmation produces no stats or
	/// log here.
	/// </summary>
	public void onIAPConfirmComplete(BaseTransaction bt)
	{
		IAPConfirmAmazonTransaction xact = bt as IAPConfirmAmazonTransaction;
		
		if(bt!=null && xact.Successful)
		{
			ServiceLocator.Stats.BuyIn(xact.IAPPurchased.PremiumCurrencyAmount, xact.IAPPurchased.DefaultMSRP, "USD", "Amazon");
            if(xact.DoGrantOnSuccess)
			{
                GameLog.warn("[PURCHASE] RECOVERED PURCHASE FOR "+xact.IAPPurchased.PremiumCurrencyAmount+ " Gems!");
                GameState.Player.RecordIAPComplete(xact.IAPPurchased.SkuName, xact.TransactionId);
                GameState.Player.GrantResource("e_resource_premiumgem", xact.IAPPurchased.PremiumCurrencyAmount);
			}
		}
	}
	
	public void ReconcilePurchaseHistory(bool aggressive)
	{
		// n/a: Amazon has different behaviors and doesn't require this external of lost transaction recovery
	}
	
#region Purchase Process methods

	/// <summary>
	/// Unlike the Google path, AttemptedPurchase is left null.
	/// </summary>
	private void purchaseFailedEvent(string error)
	{
		WaitingScreen.CloseScreen( () =>
		{
			// Reads the held item, so this handler relies on a purchase having been started.
			ServiceLocator.Stats.Count("PurchaseDiamonds.Fail", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());
			GameLog.warn("KINDLE_IAP: Failed to purchase with error: " + error);
			IAPResult result = new IAPResult();
			result.Successful = false;
			result.Message = error;
			
			if(m_CompleteCallback!=null)
			{
				m_CompleteCallback(result);
			}
			m_CurrentItem = null;
			m_PurchaseInProgress = false;
		});
	}

	public void ReceiveExternalResponse(string data)
	{
	}
	
	#endregion Purchase Process methods
}
