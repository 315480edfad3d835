/// <summary>
/// Gives the signed-in account an email and password it can be logged in with from any device.
/// </summary>
public class CreateEmailMappingTransaction : BaseTransaction
{
    public CreateEmailMappingTransaction(string email, string password)
        : base("account", "addEmailMapping")
    {
        Args["email"] = email;
        Args["password"] = password;
    }
}
