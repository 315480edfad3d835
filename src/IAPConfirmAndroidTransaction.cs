/// <summary>
/// Asks the server to verify a Google Play receipt and grant its contents. A recovered purchase
/// (isRetry) is one the store still held from an earlier session.
/// </summary>
public class IAPConfirmAndroidTransaction : BaseTransaction
{
    public InAppPurchaseComponent IAPPurchased;
    public bool DoGrantOnSuccess;
    public bool IsRetry;
    // The receipt's signature; hides the batch sequence number of the base class.
    public new string TransactionId;

    public IAPConfirmAndroidTransaction(string purchaseData, string signature, string currencyCode, double price, bool isRetry, bool isNewPurchase, System.Object extraData)
        : base("iap", "confirmAndroid")
    {
        IsRetry = isRetry;
        TransactionId = signature;
        Args["purchaseData"] = purchaseData;
        Args["signature"] = signature;
        Args["currencyCode"] = currencyCode;
        Args["price"] = price;
        Args["isRetry"] = isRetry;
        Args["isNewPurchase"] = isNewPurchase;
        Args["extraData"] = extraData;
    }
}
