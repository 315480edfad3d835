/*
 * Start wires the buttons and hides both error labels. Creating validates the fields, shows a
 * waiting screen and queues a transaction mapping the email and password to the account; the
 * result is handled only once the waiting screen has closed. On success the email mapping is
 * stored locally and a confirmation replaces this popup; on failure the transaction's error
 * message picks the text shown under the email field.
 */
using UnityEngine;

/// <summary>
/// Saves the player's account under an email and password, so it can be logged in to from
/// another device; or moves on to logging in to an account saved before.
/// </summary>
public class CreateAccountPopup : PopupBehavior
{
    public tk2dUITextInput EmailTextField;
    public tk2dUITextInput PasswordTextField;
    public tk2dTextMesh EmailErrorText;
    public tk2dTextMesh PasswordErrorText;
    public tk2dButton CreateButton;
    public tk2dButton LoginButton;
    public tk2dButton CloseButton;

    void Start()
    {
        CreateButton.targetObject = gameObject;
        CreateButton.messageName = "OnCreateClicked";
        LoginButton.targetObject = gameObject;
        LoginButton.messageName = "OnLoginClicked";
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        EmailErrorText.gameObject.SetActive(false);
        PasswordErrorText.gameObject.SetActive(false);
    }

    public static CreateAccountPopup Open()
    {
        CreateAccountPopup popup = ServiceLocator.ResourceCache.Create("CreateAccountPopup").GetComponent<CreateAccountPopup>();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    /// <summary>
    /// The same checks as logging in: a valid email and a password of at least 4 characters.
    /// </summary>
    public void OnCreateClicked()
    {
        string email = EmailTextField.Text;
        string password = PasswordTextField.Text;
        bool valid = true;
        // Old errors are cleared first so only this attempt's problems show, and both fields are
        // checked so both errors can appear together.
        EmailErrorText.gameObject.SetActive(false);
        PasswordErrorText.gameObject.SetActive(false);
        if (!RegexUtilities.IsValidEmail(email))
        {
            ShowError(EmailErrorText, HB.Loc(string.IsNullOrEmpty(email) ? "login_error_email_missing" : "login_error_email"));
            valid = false;
        }
        // A three-character password gets the too-short text; an empty one gets the missing text.
        if (password.Length < 4)
        {
            ShowError(PasswordErrorText, HB.Loc(password.Length == 0 ? "login_error_password_missing" : "login_error_password_too_short"));
            valid = false;
        }
        if (!valid)
        {
            return;
        }
        WaitingScreen.OpenScreen(HB.Loc("server_searching_body", "General"));
        new CreateEmailMappingTransaction(email, password) { SuccessCallback = OnAccountSaved }.queue();
    }

    private void OnAccountSaved(BaseTransaction transaction)
    {
        WaitingScreen.CloseScreen(delegate()
        {
            if (transaction.Successful)
            {
                // The stored email is read from the field again at this point, not kept from when
                // it was sent.
                ServiceLocator.userIdManager.StoreMapping(UserIdentificationManager.EMAIL_MAPPING_TYPE, EmailTextField.Text);
                ServiceLocator.Stats.Count("Account.Create.Email");
                Close();
                OKPopupBehavior.Open(HB.Loc("create_account_success_title"), HB.Loc("create_account_success_body"));
            }
            else
            {
                // The key is "create_account_error_" followed by the transaction's error message,
                // so each distinct error needs its own localized entry.
                ShowError(EmailErrorText, HB.Loc("create_account_error_" + transaction.ErrorMessage));
            }
        });
    }

    private void ShowError(tk2dTextMesh errorText, string message)
    {
        errorText.gameObject.SetActive(true);
        errorText.text = message;
        errorText.Commit();
    }

    public void OnLoginClicked()
    {
        Close();
        // Closes first so the login popup replaces this one.
        EmailLoginPopup.Open();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override string PopupName { get { return "CreateAccountPopup"; } }
}
