using System.Collections.Generic;

/// <summary>
/// Asks the server for the account behind a credential mapping. The completion callback gets the
/// account's user data, or null when the mapping or its password is refused.
/// </summary>
public class CheckCredentialsTransaction : BaseTransaction
{
    public delegate void TransactionCompleteHandler(Dictionary<string, object> data);

    public event TransactionCompleteHandler TransactionCompleteCallback;

    public CheckCredentialsTransaction(string mappingId, string mappingType, Dictionary<string, object> data)
        : base("account", "checkCredentials")
    {
        Args["mappingId"] = mappingId;
        Args["mappingType"] = mappingType;
        Args["data"] = data;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        if (TransactionCompleteCallback != null)
        {
            TransactionCompleteCallback(data.GetSubtree("user"));
        }
    }
}
