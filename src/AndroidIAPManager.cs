using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles all Android store calls - follows interface IIAPManager
/// </summary>
public class AndroidIAPManager : IIAPManager
{
	protected Callback m_InitCallback;
	protected IAPCompleteCallback m_CompleteCallback;

	// IAP fields
	private bool m_PurchaseInProgress = false;
	private InAppPurchaseComponent m_CurrentItem = null;
	private System.Object m_extraData = null;

	// Catalog
	protected List<InAppPurchaseComponent> Catalog;
	protected List<GooglePurchase> m_PurchaseHistory;


	/// <summary>
	/// The init callback is not called here. It comes later from billingNotSupportedEvent,
	/// queryInventorySucceededEvent or queryInventoryFailedEvent.
	/// </summary>
	public void Init(Callback callback)
	{
		// Cache off callback
		m_InitCallback = callback;
		m_PurchaseHistory = new List<GooglePurchase>();

		string androidKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

		GoogleIAB.init(androidKey);

		loadCatalog();

		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;

		GameLog.debug("ANDROID_IAP: Completed catalog fetch, waiting for init");
	}

    /// <summary>
    /// Every handler is removed before Init adds it again, so each event stays bound once and its
    /// handler does not run twice after a reset.
    /// </summary>
    public void Reset(Callback callback)
    {
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		
        Init(callback);
    }
	
	
	/// <summary>
	/// ReconcilePurchaseHistory(true) also calls this to query the store again. It asks only for
	/// the SKUs now in Catalog, so items dropped by an earlier query are not asked for again.
	/// </summary>
	private void billingSupportedEvent()
	{
		// This calls means Google was able to properly talk to the store + is initialized (we're connected) - we can now request inventory/items from the store know that we'll
		// have valid data we can load from
		
		List<string> availableSkus = new List<string>();
		
		foreach(InAppPurchaseComponent itm in Catalog)
		{
			availableSkus.Add(itm.SkuName);
		}
		GameLog.debug("ANDROID_IAP: Billing supported verified, querying Google");
		GoogleIAB.queryInventory( availableSkus.ToArray() );
	}
	
	/// <summary>
	/// This leaves an empty catalogue so GetAvailablePurchases returns no items. The init callback
	/// still runs so startup is not left waiting, but it is not cleared.
	/// </summary>
	private void billingNotSupportedEvent(String error) 
	{
		GameLog.warnSample("ANDROID_IAP: Billing not supported: "+error);
		
		Catalog = new List<InAppPurchaseComponent>();
		
		if(m_InitCallback!=null)
		{
			m_InitCallback();
		}
	}
	
		
	/// <summary>
	/// Keeps only entities tagged "iap" that are for the Android platform and marked Available,
	/// ordered by DefaultMSRP.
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
	/// Sorts ascending by DefaultMSRP. Equal prices return 0, and List.Sort is not stable, so the
	/// order of items with the same price can change between sorts.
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
	/// Returns the live list, not a copy. Each load or query assigns a new list, so a caller
	/// holding the old reference keeps the old items.
	/// </summary>
	public List<InAppPurchaseComponent> GetAvailablePurchases()
	{
		return Catalog;
	}


	/// <summary>
	/// Rebuilds Catalog from only the SKUs the store returned, so any catalogue item the store does
	/// not report is dropped from sale.
	/// </summary>
	private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		GameLog.warnSample("ANDROID_IAP: Query successful, found: " + skus.ToArray() + " and " + purchases.Count + " prior purchases" );

		m_PurchaseHistory = purchases;

		// This comes back as an unordered collection - we have to sort it
		List<InAppPurchaseComponent> orderedList = new List<InAppPurchaseComponent>();

		foreach (GoogleSkuInfo sku in skus)
		{
			GameLog.debug("ANDROID_IAP: Checking sku " + sku.ToString());
			foreach (InAppPurchaseComponent itm in Catalog)
			{
				if(sku.productId==itm.SkuName || sku.productId==itm.SkuName)
				{
					itm.FormattedPrice = sku.price;
					// Keeps the title up to the space before the first '(', so "100 Gems (Game)"
					// becomes "100 Gems"; a title without one is kept whole.
					itm.ItemName = sku.title.IndexOf('(') > 0 ? sku.title.Substring(0, sku.title.IndexOf('(') - 1) : sku.title;
					itm.ItemDescription = sku.description;
					itm.DeriveCurrencyCodeAndPrice();
					orderedList.Add(itm);
				}
			}
		}
		Catalog = orderedList;

		// The store returns SKUs in no set order, and sorting by DefaultMSRP here gives the same
		// order loadCatalog produced.
		Catalog.Sort(SortIAP);

		if(m_InitCallback!=null)
		{
			// The callback is cleared before it is called, so a later inventory query (such as an
			// aggressive reconcile) does not run the startup step again.
			Callback cb = m_InitCallback;
			m_InitCallback = null;
			cb();
		}
		
		DescribePurchaseHistory();

		// If we already have a player then we're probably doing init at a bad time - only do this check during startup
		if(GameState.Player!=null) 
		{
			// Reconciling reads purchase orders from GameState.Player, so it is skipped while
			// there is no player.
			ReconcilePurchaseHistory(false);
		}
	}
	
	/// <summary>
	/// Same outcome as billingNotSupportedEvent: an empty catalogue, and the init callback is
	/// called but not cleared.
	/// </summary>
	private void queryInventoryFailedEvent(String error)
	{
		Catalog = new List<InAppPurchaseComponent>();

		GameLog.warnSample("ANDROID_IAP: Android IAP Query Failed: "+error);
		
		if(m_InitCallback!=null)
		{
			m_InitCallback();
		}
	}



	// IAP specific implementation
	// --------------------------------------------------------------------------------------------
	// Step 1 call this to start, it will call the callback upon completion with the results.
	public void BeginPurchase(InAppPurchaseComponent purchase, IAPCompleteCallback resultCallback, System.Object extraData)
	{
		// Only one purchase may be open. A second call gets an immediate failed result and leaves
		// the open purchase's state untouched.
		if(!m_PurchaseInProgress)
		{
			WaitingScreen.OpenScreen(HB.Loc("guildmemberentry_loading"));

			// The store events read m_CurrentItem, m_extraData and m_CompleteCallback, so all of
			// them must be set before purchaseProduct is called.
			m_PurchaseInProgress = true;
			m_CurrentItem = purchase;
			m_extraData = extraData;
            ServiceLocator.Stats.Count("PurchaseDiamonds.Start", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());
			m_CompleteCallback = resultCallback;
			
			GoogleIAB.purchaseProduct(purchase.SkuName);
			
			GameLog.debug("ANDROID_IAP: Starting purchase on "+purchase.SkuName);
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

	private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
	{
		WaitingScreen.CloseScreen( () =>
		{
			IAPResult result = new IAPResult();
			result.Successful = true;
			
			GameLog.info("ANDROID_IAP: Enqueueing a transaction to do a grant");
           GameLog.warn("[PURCHASE] Enquieing purchase xact: " + purchaseData + " sig: " + signature);

            // The completion is recorded on the player, keyed by signature, before server
            // confirmation is queued.
            GameState.Player.RecordIAPComplete(m_CurrentItem.SkuName, signature);
			
			// Queue up the transaction immediately
			IAPConfirmAndroidTransaction xact = new IAPConfirmAndroidTransaction(purchaseData, signature, m_CurrentItem.CurrencyCode, m_CurrentItem.Price, false, true, m_extraData);
			xact.IAPPurchased = m_CurrentItem;
			// With DoGrantOnSuccess false, onIAPConfirmComplete grants no gems for a fresh
			// purchase.
			xact.DoGrantOnSuccess = false;
			xact.SuccessCallback = onIAPConfirmComplete;
			xact.queue();
			
			// The caller is told the purchase succeeded once confirmation is queued, before the
			// server has answered.
			if(m_CompleteCallback!=null)
			{
				m_CompleteCallback(result);
			}
			
			// The slot is freed only inside the close callback. Until the waiting screen closes,
			// BeginPurchase keeps rejecting new purchases.
			m_PurchaseInProgress = false;
			m_CurrentItem = null;
		});
	}
	
	/// <summary>
	/// Handles both fresh and recovered purchases. The product is consumed whatever the outcome, so
	/// the SKU can be bought again.
	/// </summary>
	public void onIAPConfirmComplete(BaseTransaction bt)
	{
		IAPConfirmAndroidTransaction ast = (bt as IAPConfirmAndroidTransaction);
		
		if(bt!=null)
		{
			// Once the transaction is confirmed to be saved - consume the purchase so we get the item back in the store.
			GoogleIAB.consumeProduct(ast.IAPPurchased.SkuName);
		
			if(ast.Successful)
			{
                ServiceLocator.Stats.Count("PurchaseDiamonds.Complete", ast.IAPPurchased.PremiumCurrencyAmount.ToString(), ast.IAPPurchased.GetEntityTemplateId());
                ServiceLocator.Stats.BuyIn(ast.IAPPurchased.PremiumCurrencyAmount, ast.IAPPurchased.DefaultMSRP, "USD", "Google");
                // Only recovered purchases grant gems here, and they are recorded on the player
                // before the grant.
                if (ast.DoGrantOnSuccess)
				{
					GameLog.warn("[PURCHASE] RECOVERED PURCHASE FOR "+ast.IAPPurchased.PremiumCurrencyAmount+ " Gems!");
					GameState.Player.RecordIAPComplete(ast.IAPPurchased.SkuName, ast.TransactionId);
					GameState.Player.GrantResource("e_resource_premiumgem", ast.IAPPurchased.PremiumCurrencyAmount);
				}
			}
			else if(ast.IsRetry)
			{
				GameLog.warn("[PURCHASE] ATTEMPTED TO RECOVER "+ast.IAPPurchased.PremiumCurrencyAmount+ " Gems but retry failed - Assuming it was processed already");
			}
			else
			{
				GameLog.warn("[PURCHASE] PURCHASE FAILED TO BE CONFIRMED FOR "+ast.IAPPurchased.PremiumCurrencyAmount+ " Gems");
			}
		}
	}
	
	/// <summary>
	/// Logs each purchase from the last inventory query. An empty history logs nothing.
	/// </summary>
	public void DescribePurchaseHistory()
	{
		foreach (GooglePurchase p in m_PurchaseHistory)
        {
            GameLog.warn("Purchase Order: " + p.signature);
            GameLog.warn("JSON " + p.originalJson);
            GameLog.warn("Product ID -- " + p.productId);
			GameLog.warn("State -- " + p.purchaseState);
			GameLog.warn("Package -- " + p.packageName);
        }
	}
	
	/// <summary>
	/// Aggressive mode re-queries the store. Reconciliation then runs non-aggressively from
	/// queryInventorySucceededEvent, and only if a player exists.
	/// </summary>
	public void ReconcilePurchaseHistory(bool aggressive)
	{
		GameLog.warn("Attempting reconciliation - aggressive? "+aggressive);
		// Do our best to resolve purchases
		if(aggressive)
		{
			this.billingSupportedEvent();
		}
		else
		{
			foreach (GooglePurchase p in m_PurchaseHistory)
			{				
				// If it was non consumed it might be a lost transaction
				if(p.purchaseState==GooglePurchase.GooglePurchaseState.Purchased)
				{
					// If not a valid signature, then yes, reconcile
					PurchaseOrder po = GameState.Player.GetPurchaseOrderById(p.signature);
					if(po==null)
					{
						RecoverLostPurchase(p);
					}
					else
					{
						// A purchase order already exists for this signature, so only the store
						// side is finished by consuming it.
						GoogleIAB.consumeProduct(p.productId);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Matches the catalogue by productId; if several items share it, the last one wins. An unknown
	/// product is only logged and stays unconsumed.
	/// </summary>
	public void RecoverLostPurchase(GooglePurchase gp)
	{
		GameLog.warn("Recovering lost purchase! "+gp.signature);
		
		// We need to find this purchase in our catalog
		InAppPurchaseComponent iap = null;
		foreach(InAppPurchaseComponent id in Catalog)
		{
			if(gp.productId==id.SkuName)
			{
				iap = id;
			}
		}
		
		if(iap!=null)
		{
			IAPConfirmAndroidTransaction receipt = new IAPConfirmAndroidTransaction(gp.originalJson, gp.signature, iap.CurrencyCode, iap.Price, true, false, null);
			receipt.IAPPurchased = iap;
			// This makes onIAPConfirmComplete record the purchase and grant the gems once the
			// server confirms.
			receipt.DoGrantOnSuccess = true;
			receipt.SuccessCallback = onIAPConfirmComplete;
			receipt.queue();
		}
		else
		{
			GameLog.warn("Unknown stranded purchase "+gp.productId);	
		}
	}

	/// <summary>
	/// Only logs. Consuming happens in onIAPConfirmComplete and ReconcilePurchaseHistory.
	/// </summary>
	private void purchaseSucceededEvent(GooglePurchase purchase)
	{
		// Note: This signal is emitted BEFORE the Successful event is emitted above
		
		// To play nicely we need to Consume this, meaning Google returns the item back to the store - if we don't
		// the feature flag will prevent us from keeping ANY second purchase (and therefore we can't help our users)
		// Need to detect these orphaned purchases and restore them
		GameLog.debug("ANDROID_IAP: Starting consume on "+purchase.productId);
	}
	
	private void purchaseFailedEvent(string error)
	{
		WaitingScreen.CloseScreen( () =>
		{
            ServiceLocator.Stats.Count("PurchaseDiamonds.Fail", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());
            GameLog.warn("ANDROID_IAP: Failed to purchase with error: " + error);
			if(m_CompleteCallback!=null)
			{
				IAPResult result = new IAPResult();
				result.Successful = false;
				result.Message = error;
				result.AttemptedPurchase = m_CurrentItem;
				m_CompleteCallback(result);
			}
			
			m_CurrentItem = null;
			m_PurchaseInProgress = false;
			
			// A "Bad response received" error makes the app re-query the store, so a charge that
			// did go through can still be found and recovered.
			if(error.Contains("Bad response received"))
			{
				ReconcilePurchaseHistory(true);
			}
		});
	}

	public void ReceiveExternalResponse(string data)
	{
	}
	
}
