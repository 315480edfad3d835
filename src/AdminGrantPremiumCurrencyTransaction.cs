/// <summary>
/// The dev store's request to grant gems without payment (the server refuses admin grants).
/// </summary>
public class AdminGrantPremiumCurrencyTransaction : BaseTransaction
{
    public AdminGrantPremiumCurrencyTransaction(int packageId, int amount, float price)
        : base("admin", "grantPremiumCurrency")
    {
        Args["packageId"] = packageId;
        Args["amount"] = amount;
        Args["price"] = price;
    }
}
