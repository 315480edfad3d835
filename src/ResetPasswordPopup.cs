/*
 * Requests a password reset for an email address. Open prefills the field, and Start wires the
 * buttons and hides the error text. On send, the address is checked locally, a waiting screen
 * opens and a reset transaction is queued. Its callback closes the waiting screen first, then
 * either closes the popup with a confirmation or shows a localized error.
 */
using UnityEngine;

/// <summary>
/// Asks for the email of an account and has the server send it a password reset.
/// </summary>
public class ResetPasswordPopup : PopupBehavior
{
    public tk2dUITextInput EmailTextField;
    public tk2dTextMesh ErrorText;
    public tk2dButton SendButton;
    public tk2dButton CloseButton;

    void Start()
    {
        SendButton.targetObject = gameObject;
        SendButton.messageName = "OnSendClicked";
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        // The error line stays hidden until a failed check or a failed request shows it.
        ErrorText.gameObject.SetActive(false);
    }

    public static ResetPasswordPopup Open(string email)
    {
        ResetPasswordPopup popup = ServiceLocator.ResourceCache.Create("ResetPasswordPopup").GetComponent<ResetPasswordPopup>();
        popup.EmailTextField.Text = email;
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void OnSendClicked()
    {
        string email = EmailTextField.Text;
        // An address that fails the local format check is never sent to the server.
        if (!RegexUtilities.IsValidEmail(email))
        {
            ShowError(HB.Loc("login_error_email"));
            return;
        }
        // A previous error is hidden before the new attempt starts.
        ErrorText.gameObject.SetActive(false);
        WaitingScreen.OpenScreen(HB.Loc("server_searching_body", "General"));
        new ResetPasswordTransaction(email) { SuccessCallback = OnResetRequested }.queue();
    }

    private void OnResetRequested(BaseTransaction transaction)
    {
        // The outcome is handled only once the waiting screen has closed, so the confirmation or
        // the error is never hidden behind it.
        WaitingScreen.CloseScreen(delegate()
        {
            if (transaction.Successful)
            {
                // The popup closes before the confirmation opens.
                Close();
                OKPopupBehavior.Open(HB.Loc("reset_password_sent_title"), HB.Loc("reset_password_sent_body"));
            }
            else
            {
                // The error key is built from the server's message, e.g. "reset_password_error_"
                // followed by that message.
                ShowError(HB.Loc("reset_password_error_" + transaction.ErrorMessage));
            }
        });
    }

    private void ShowError(string message)
    {
        ErrorText.gameObject.SetActive(true);
        ErrorText.text = message;
        ErrorText.Commit();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override string PopupName { get { return "ResetPasswordPopup"; } }
}
