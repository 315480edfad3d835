/*
 * Stands in for a store during front-end work, with no platform billing involved. Init builds the
 * catalog from entity templates tagged "iap" whose platform is IPhonePlayer and that are marked
 * available. It fills in a price, a "$" symbol and localized name and description for each one,
 * sorts the list by Price and calls the init callback at once. BeginPurchase queues an
 * IAPConfirmEditorTransaction with a fresh GUID, and onFauxPurchaseComplete turns the result into
 * stats, a recorded purchase and an IAPResult for the caller. There is no in-progress check, so
 * each BeginPurchase replaces the held item and callback.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles Front End development store calls - works with interface IIAPManager
/// </summary>
public class EditorIAPManager : IIAPManager
{


    protected Callback m_InitCallback;

    // IAP fields
    private InAppPurchaseComponent m_CurrentItem = null;
    protected IAPCompleteCallback m_CompleteCallback;

    // Catalog
    protected List<InAppPurchaseComponent> Catalog;

    public void Init(Callback initCallback)
    {
        m_InitCallback = initCallback;
        GameLog.info("IAP Init");
        loadCatalog();
        // The callback is invoked directly, so Init needs a non-null callback.
        m_InitCallback();
    }

    /// <summary>
    /// There are no event subscriptions to undo here, so Reset only rebuilds the catalog and calls
    /// the callback again.
    /// </summary>
    public void Reset(Callback callback)
    {
        Init(callback);
    }

    #region Catalog methods

    protected void loadCatalog()
    {
        // Here we want to iterate over the entity collection and load all registered platforms
        Catalog = new List<InAppPurchaseComponent>();

        List<GameObject> availableIAP = ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("iap");

        for (int i = 0; i < availableIAP.Count; i++)
        {
            InAppPurchaseComponent itm = availableIAP[i].GetComponent<InAppPurchaseComponent>();

            if (itm.Platform == RuntimePlatform.IPhonePlayer.ToString() && itm.Available)
            {
                itm.EntityTemplateId = availableIAP[i].GetEntityTemplateId();
                // Price is copied from DefaultMSRP, so sorting by Price gives the same order as
                // sorting by MSRP.
                itm.Price = itm.DefaultMSRP;
                itm.CurrencySymbol = "$";
                // With an EntityTemplateId of X, the key is "entity_X_MarketDescription" in the
                // "MarketItems" table.
                itm.ItemDescription = HB.Loc("entity_" + itm.EntityTemplateId + "_MarketDescription", "MarketItems");
                itm.ItemName = HB.Loc("entity_" + itm.EntityTemplateId + "_MarketName", "MarketItems");
                // N2 gives two decimals in the current culture, so a Price of 4.99 becomes
                // "$4.99".
                itm.FormattedPrice = itm.CurrencySymbol + itm.Price.ToString("N2");
                itm.DeriveCurrencyCodeAndPrice();
                Catalog.Add(itm);
            }
        }
        Catalog.Sort(SortIAP);

    }
    #endregion Catalog methods

    /// <summary>
    /// There is no store purchase history to check here.
    /// </summary>
    public void ReconcilePurchaseHistory(bool aggressive)
    {

    }

    /// <summary>
    /// Sorts in ascending order of Price. Equal prices return 0, and List.Sort is not stable, so
    /// items with the same price may come out in any order.
    /// </summary>
    private int SortIAP(InAppPurchaseComponent a, InAppPurchaseComponent b)
    {
        if (a.Price < b.Price)
        {
            return -1;
        }
        else if (a.Price > b.Price)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns the live Catalog list, not a copy.
    /// </summary>
    public List<InAppPurchaseComponent> GetAvailablePurchases()
    {
        return Catalog;
    }

    #region Purchase Process methods

    // IAP specific implementation
    // --------------------------------------------------------------------------------------------
    // Step 1 call this to start, it will call the callback upon completion with the results.
    public void BeginPurchase(InAppPurchaseComponent purchase, IAPCompleteCallback resultCallback, System.Object extraData)
    {
        // onFauxPurchaseComplete reads this when the transaction finishes, to fill in the result
        // and the stats.
        m_CurrentItem = purchase;

        // Queue up the transaction immediately
        IAPConfirmEditorTransaction xact = new IAPConfirmEditorTransaction(System.Guid.NewGuid().ToString(), purchase.SkuName, purchase.CurrencyCode, purchase.Price, extraData);

        ServiceLocator.Stats.Count("PurchaseDiamonds.Start", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());
        m_CompleteCallback = resultCallback;
        // The transaction's completion is the only path that reports back to the caller.
        xact.SuccessCallback = onFauxPurchaseComplete;
        xact.queue();
    }

    /// <summary>
    /// Builds the IAPResult from the transaction outcome. m_CompleteCallback is invoked without a
    /// null check on both paths, so BeginPurchase needs a non-null resultCallback.
    /// </summary>
    protected void onFauxPurchaseComplete(BaseTransaction xact)
    {
        IAPConfirmEditorTransaction ex = xact as IAPConfirmEditorTransaction;
        IAPResult result = new IAPResult();
        result.AttemptedPurchase = m_CurrentItem;

        // Without a store the server's answer is the purchase: a refusal ends it unpaid.
        if (!ex.Successful)
        {
            ServiceLocator.Stats.Count("PurchaseDiamonds.Fail", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());
            m_CurrentItem = null;
            result.Message = ex.ErrorMessage;
            m_CompleteCallback(result);
            return;
        }

        ServiceLocator.Stats.Count("PurchaseDiamonds.Complete", m_CurrentItem.PremiumCurrencyAmount.ToString(), m_CurrentItem.GetEntityTemplateId());

        m_CurrentItem = null;
        result.Successful = true;

        // Records the purchase under the GUID that was generated in BeginPurchase.
        GameState.Player.RecordIAPComplete(ex.SkuName, ex.TransactionId);

        m_CompleteCallback(result);
    }
    #endregion Purchase Process methods

    public void ReceiveExternalResponse(string data)
    {
    }
}
