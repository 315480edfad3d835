using System.Collections.Generic;

/// <summary>
/// Handles all Apple store calls - follows interface IIAPManager
/// </summary>
public class IOSIAPManager : IIAPManager
{
    /// <summary>
    /// Every member is a no-op: Init never calls its callback, BeginPurchase never calls its result
    /// callback, and the catalogue is always empty.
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
    }
}
