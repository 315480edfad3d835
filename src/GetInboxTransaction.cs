/// <summary>
/// Reads the player's inbox: {"messages": [...], "socialBlobs": {screen name: social data}}.
/// </summary>
public class GetInboxTransaction : BaseTransaction
{
    public GetInboxTransaction()
        : base("inbox", "getMessages")
    {
    }
}
