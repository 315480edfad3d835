using UnityEngine;

/// <summary>
/// Asks a player without a screen name for one; the server refuses a name already taken.
/// </summary>
public class CreateScreennamePopup : PopupBehavior
{
    public tk2dUITextInput ScreenNameTextField;
    public tk2dTextMesh ErrorText;
    public tk2dButton OkButton;

    void Start()
    {
        OkButton.targetObject = gameObject;
        OkButton.messageName = "OnOkClicked";
        ErrorText.gameObject.SetActive(false);
    }

    public static CreateScreennamePopup Open()
    {
        CreateScreennamePopup popup = ServiceLocator.ResourceCache.Create("CreateScreennamePopup").GetComponent<CreateScreennamePopup>();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    /// <summary>
    /// Names are 3 to 16 characters after trimming.
    /// </summary>
    public void OnOkClicked()
    {
        string screenName = ScreenNameTextField.Text.Trim();
        if (screenName.Length < 3 || screenName.Length > 16)
        {
            ShowError(HB.Loc("screenname_error_length"));
            return;
        }
        WaitingScreen.OpenScreen(HB.Loc("server_searching_body", "General"));
        new SetScreenNameTransaction(screenName) { SuccessCallback = OnScreenNameSet }.queue();
    }

    private void OnScreenNameSet(BaseTransaction transaction)
    {
        WaitingScreen.CloseScreen(delegate()
        {
            if (transaction.Successful)
            {
                GameState.Authentication.ScreenName = ((SetScreenNameTransaction)transaction).ScreenName;
                Close();
            }
            else
            {
                ShowError(HB.Loc("screenname_error_" + transaction.ErrorMessage));
            }
        });
    }

    private void ShowError(string message)
    {
        ErrorText.gameObject.SetActive(true);
        ErrorText.text = message;
        ErrorText.Commit();
    }

    public override void HandleEscapeIntent()
    {
        // A screen name is required, so the back key does not close this popup.
    }

    public override string PopupName { get { return "CreateScreennamePopup"; } }
}
