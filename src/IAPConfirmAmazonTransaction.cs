/// <summary>
/// Asks the server to verify an Amazon receipt ("token:userId") and grant its contents.
/// </summary>
public class IAPConfirmAmazonTransaction : BaseTransaction
{
    public InAppPurchaseComponent IAPPurchased;
    public bool DoGrantOnSuccess;
    public bool IsRetry;
    // The receipt's "token:userId"; hides the batch sequence number of the base class.
    public new string TransactionId;

    public IAPConfirmAmazonTransaction(string transactionId, string sku, string currencyCode, double price, bool isRetry, bool isNewPurchase, System.Object extraData)
        : base("iap", "confirmAmazon")
    {
        IsRetry = isRetry;
        TransactionId = transactionId;
        Args["transactionId"] = transactionId;
        Args["sku"] = sku;
        Args["currencyCode"] = currencyCode;
        Args["price"] = price;
        Args["isRetry"] = isRetry;
        Args["isNewPurchase"] = isNewPurchase;
        Args["extraData"] = extraData;
    }
}
