using System.Collections.Generic;

/// <summary>
/// The platform's store: its catalogue of gem packs and offers, and purchases through it.
/// </summary>
public interface IIAPManager
{
    void Init(Callback callback);

    void Reset(Callback callback);

    List<InAppPurchaseComponent> GetAvailablePurchases();

    void BeginPurchase(InAppPurchaseComponent purchase, IAPCompleteCallback resultCallback, System.Object extraData);

    void ReconcilePurchaseHistory(bool aggressive);

    void ReceiveExternalResponse(string data);
}
