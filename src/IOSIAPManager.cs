using System.Collections.Generic;

/// <summary>
/// Handles all Apple store calls - follows interface IIAPManager
/// </summary>
public class IOSIAPManager : IIAPManager
{
    /// <summary>
    /// Init never calls its callback and the catalogue is always empty. There is no store, so a
    /// purchase ends unpaid at once.
    /// </summary>
    public void Init(Callback callback)
    {
    }

    public void ReceiveExternalResponse(string data)
    {
    }

    public void Reset(Callback callback)
    {
    }

    public List<InAppPurchaseComponent> GetAvailablePurchases()
    {
        return new List<InAppPurchaseComponent>();
    }

    public void ReconcilePurchaseHistory(bool aggressive)
    {
    }

    public void BeginPurchase(InAppPurchaseComponent purchase, IAPCompleteCallback resultCallback, System.Object extraData)
    {
        if (resultCallback != null)
        {
            IAPResult result = new IAPResult();
            result.Message = "In-app purchases are not available on this platform";
            result.AttemptedPurchase = purchase;
            resultCallback(result);
        }
    }
}
