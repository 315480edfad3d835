/// <summary>
/// The editor store's purchase: there is no receipt, so the server is asked to grant on the
/// client's word (and refuses).
/// </summary>
public class IAPConfirmEditorTransaction : BaseTransaction
{
    public string SkuName;
    // The GUID made for the purchase; hides the batch sequence number of the base class.
    public new string TransactionId;

    public IAPConfirmEditorTransaction(string transactionId, string skuName, string currencyCode, double price, System.Object extraData)
        : base("iap", "confirmEditor")
    {
        SkuName = skuName;
        TransactionId = transactionId;
        Args["transactionId"] = transactionId;
        Args["sku"] = skuName;
        Args["currencyCode"] = currencyCode;
        Args["price"] = price;
        Args["extraData"] = extraData;
    }
}
