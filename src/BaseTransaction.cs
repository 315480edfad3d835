using System.Collections.Generic;

/// <summary>
/// A server call whose reply reaches SuccessCallback. A reply with an "error" entry is
/// unsuccessful and carries that error as ErrorMessage.
/// </summary>
public class BaseTransaction : ReadOnlyTransaction
{
    public TransactionSuccessHandler SuccessCallback;
    public bool Successful;
    public string ErrorMessage;
    public Dictionary<string, object> ResultsRaw;

    public BaseTransaction(string service, string method)
        : base(service, method)
    {
    }

    public override void onHandleSuccess(Dictionary<string, object> data)
    {
        ResultsRaw = data;
        Successful = !data.ContainsKey("error");
        ErrorMessage = Successful ? null : data["error"] as string;
        handleResults(data);
        if (SuccessCallback != null)
        {
            SuccessCallback(this);
        }
    }

    /// <summary>
    /// Reads the reply into the transaction's own fields before SuccessCallback runs.
    /// </summary>
    protected virtual void handleResults(Dictionary<string, object> data)
    {
    }
}
