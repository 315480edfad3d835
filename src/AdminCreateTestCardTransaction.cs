/// <summary>
/// Debug call asking the server to add a card of the given template with the given id to the
/// deck. The server refuses admin grants.
/// </summary>
public class AdminCreateTestCardTransaction : BaseTransaction
{
    public AdminCreateTestCardTransaction(string templateName, string entityId)
        : base("admin", "createTestCard")
    {
        Args["templateName"] = templateName;
        Args["entityId"] = entityId;
    }
}
