/// <summary>
/// Asks the server to send a password reset to the account behind an email.
/// </summary>
public class ResetPasswordTransaction : BaseTransaction
{
    public ResetPasswordTransaction(string email)
        : base("account", "requestPasswordReset")
    {
        Args["email"] = email;
    }
}
