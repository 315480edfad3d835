/*
 * Lets a player sign in to an existing account by email and password or through Facebook. An email
 * login checks the fields locally, shows a waiting screen and queues a credentials check; its
 * callback, OnCheckComplete, reports the result once that screen has closed. A Facebook login adds
 * a one-shot session listener and requests the login. When the session opens, the listener fetches
 * the profile id and queues the same check with the Facebook mapping type, which OnCheckFbMapping
 * answers. On success, either path stores the mapping, loads the returned user data and shows a
 * popup whose button restarts the game.
 */
using System;
using UnityEngine;

public class EmailLoginPopup : PopupBehavior
{
    // variables we can tweak
    public GameObject BackButton;
    public GameObject LoginButton;
    public tk2dTextMesh SearchingText;
    public tk2dUITextInput EmailTextField;
    public tk2dUITextInput PasswordTextField;
    
    public GameObject ForgetYourPasswordGO;
    public GameObject EmailErrorGO;
    public GameObject PasswordErrorGO;

    /// <summary>
    /// Set only when a Facebook id comes back. OnCheckFbMapping judges success by it and the account data.
    /// </summary>
    private string fbid = string.Empty;
    /// <summary>
    /// Holds the current session-opened handler so it can be removed before a new one is added, and
    /// again in CleanUp.
    /// </summary>
    private Action fbSessionOpened;

    void Start()
    {
        SetupUI();
    }

    // UI Helpers

    private void SetupUI()
    {
        // Localizes the forgot-password label, routes the on-screen keyboard's done key to the
        // login submit, and hides the searching text.
        ForgetYourPasswordGO.Loc ("forgot_password");

        if (tk2dUIManager.Instance != null)
        {
            // Removed in CleanUp; otherwise a destroyed popup would still be called when the
            // keyboard finishes.
            tk2dUIManager.Instance.keyboardDone += onKeyboardDone;
        }

        SearchingText.gameObject.SetActive (false);
    }

	/// <summary>
	/// Finishing the on-screen keyboard submits the form just as the login button does.
	/// </summary>
	public void onKeyboardDone() {
        OnLoginClicked();
	}

    public override void HandleEscapeIntent()
    {
        // Escape closes the popup without signing in.
        onExitClicked();
    }

    //Input Validation
    protected void Prevalidate()
    {
        // Hides both error labels, so only the problems the next Validate call finds are shown.
        EmailErrorGO.SetActive(false);
        PasswordErrorGO.SetActive(false);
    }
    
    protected void OnForgotPasswordClicked()
    {
        // Hands the current email field text, unvalidated and possibly empty, to the
        // reset-password popup.
        ResetPasswordPopup.Open (EmailTextField.Text);
    }
    
    protected bool Validate()
    {
        // Checks both fields and shows every error found, so a bad email and a bad password are
        // reported together. Returns true only when neither field has an error.
        bool valid = true;

        string badEmail = null;
        string badPassword = null;

        string email = EmailTextField.Text;
        string password = PasswordTextField.Text;

        // An empty email gets the missing message; otherwise a malformed one gets the invalid
        // message, so at most one email error is set.
        if (String.IsNullOrEmpty(email))
        {
            badEmail = HB.Loc("login_error_email_missing");
        }else if(!RegexUtilities.IsValidEmail(email))
        {
            badEmail = HB.Loc("login_error_email");
        }


        if (String.IsNullOrEmpty(password))
        {
            badPassword = HB.Loc("login_error_password_missing");
        }else if(password.Length < 4)
        {
            badPassword = HB.Loc("login_error_password_too_short");
        }

        //now do the logic for actually setting the error labels
        if (badPassword != null)
        {
            PasswordErrorGO.SetActive(true);
            PasswordErrorGO.GetComponent<tk2dTextMesh>().text = badPassword;
            PasswordErrorGO.GetComponent<tk2dTextMesh>().Commit(false);
            valid = false;
        }

        if (badEmail != null)
        {
            EmailErrorGO.SetActive(true);
            EmailErrorGO.GetComponent<tk2dTextMesh>().text = badEmail;
            EmailErrorGO.GetComponent<tk2dTextMesh>().Commit(false);
            valid = false;
        }
        return valid;
    }

    public void OnLoginClicked()
    {
        // Clears old error labels first, so a corrected field stops showing its earlier error.
        Prevalidate ();
        GameLog.warn ("loginclicked ");

        if (Validate ()) 
        {
            string email = EmailTextField.Text;
            string password = PasswordTextField.Text;

            // The waiting screen stays up until OnCheckComplete closes it.
            WaitingScreen.OpenScreen (HB.Loc ("server_searching_body", "General"));
            SearchingText.gameObject.SetActive (false);

            //then check my local account
            System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object> ();
            // The password travels in the extra data map, while the email is the key checked under
            // the email mapping type.
            data ["password"] = password;

            CheckCredentialsTransaction ct = new CheckCredentialsTransaction (email, UserIdentificationManager.EMAIL_MAPPING_TYPE, data);
            ct.TransactionCompleteCallback += OnCheckComplete;
            ct.queue ();
        }
    }

    public void OnCheckComplete(System.Collections.Generic.Dictionary<string, object> data)
    {
        // The result is handled inside the close callback, so it runs only after the waiting
        // screen has closed.
        WaitingScreen.CloseScreen(new Callback(()=>{

            //if we got an object back, the login worked.
            if(data != null)
            {
                foreach(string k in data.Keys)
                    GameLog.warn("logincomplete "+ k);

                ServiceLocator.Stats.Count("Account.LoginSuccess.Email");

                GameLog.debug ("Success: ");
                string email = EmailTextField.Text;
                // Stores the email under the email mapping type, then loads the account data
                // returned by the check.
                ServiceLocator.userIdManager.StoreMapping(UserIdentificationManager.EMAIL_MAPPING_TYPE, email);
                ServiceLocator.userIdManager.LoadUserData(data);

                ServiceLocator.SoundManager.PlayClip("sfx_short_victroy_chime");
                //close and open popus happen automatically as a result of setting new user account...
                OKPopupBehavior.Open(HB.Loc("login_success_title"),HB.Loc("login_success_body"), this.gameObject, "onLoginSuccessfulClicked");
            }else{
                //if it doesn't open a screen telling the user that their account is incorrect
                //the server doesn't allow us to distinguish between a bad login on username and bad username on password
                //so we tell them both accounts are incorrect

                ServiceLocator.Stats.Count("Account.LoginFail.Email");
                OKPopupBehavior.Open(HB.Loc("login_error_title"), HB.Loc("login_error_body"));

            }

        }));

    }
    
    public void onLoginSuccessfulClicked()
    {
        // Restarts the game once the player acknowledges the success popup.
        ServiceLocator.MainGame.Restart();
    }

    public void OnFbClicked()
    {
        // The profile lookup starts only once the session opens, which follows the login call at
        // the end of this method.
        // One listener at a time, however often the button is tapped; it leaves once the session opens.
        FacebookManager.sessionOpenedEvent -= fbSessionOpened;
        fbSessionOpened = () => {
            FacebookManager.sessionOpenedEvent -= fbSessionOpened;
            WaitingScreen.OpenScreen (HB.Loc ("server_searching_body", "General"));
            // The profile callback ends in one of three ways: an error popup, a silent return on
            // an empty id, or a queued credentials check.
            Facebook.instance.getMe (	delegate(string error, FacebookMeResult result) {

                if(error != null){
                    GameLog.warn("FB login attempt failed: "+ error);
                    WaitingScreen.CloseScreen(null);
                    OKPopupBehavior.Open(HB.Loc("login_error_header"),HB.Loc("login_error_fbconnect"));
                    return;
                }

                if(result == null){
                    GameLog.warn("FB login attempt returned null");
                    WaitingScreen.CloseScreen(null);
                    OKPopupBehavior.Open(HB.Loc("login_error_header"),HB.Loc("login_error_fbnoaccount"));
                    return;
                }

                string id = result.id;
                GameLog.debug ("Trying to create mapping with: "+id);
                // An empty id closes the waiting screen with no message and leaves fbid unchanged.
                if (id == string.Empty) {
                    WaitingScreen.CloseScreen (null);
                    return;
                }

                // Kept for OnCheckFbMapping, which stores this id as the Facebook mapping on
                // success.
                fbid = id;
                //then check my local account
                System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object> ();
                // No password here: the Facebook id alone is the key, sent with an empty data map.
                CheckCredentialsTransaction ct = new CheckCredentialsTransaction (id, UserIdentificationManager.FB_MAPPING_TYPE, data);
                ct.TransactionCompleteCallback += OnCheckFbMapping;
                ct.queue ();
            });
        };
        FacebookManager.sessionOpenedEvent += fbSessionOpened;

        // Requests read permissions for email and birthday; the session-opened handler above
        // carries the flow on.
        FacebookAndroid.loginWithReadPermissions(new string[]{"email", "user_birthday"});
    }
    
    public void OnCheckFbMapping(System.Collections.Generic.Dictionary<string, object> data)
    {
        WaitingScreen.CloseScreen(new Callback(()=>{
            
            string email = string.Empty;
            // Success needs fbid set and account data returned for it.
            if(fbid != string.Empty && data != null)
            {
                ServiceLocator.Stats.Count("Account.LoginSuccess.FB");
                ServiceLocator.userIdManager.StoreMapping(UserIdentificationManager.FB_MAPPING_TYPE, fbid);
                ServiceLocator.userIdManager.LoadUserData(data);

                ServiceLocator.SoundManager.PlayClip("sfx_short_victroy_chime");
                OKPopupBehavior.Open(HB.Loc("login_success_title"),HB.Loc("login_success_body"), this.gameObject, "onLoginSuccessfulClicked");
            }else{

                ServiceLocator.Stats.Count("Account.LoginFail.FB");
                OKPopupBehavior.Open(HB.Loc("login_error_noaccount"), HB.Loc("login_error_noaccount_body"));
            }
        }));
    }

    public void OnBackClicked()
    {
        // Replaces this popup with the account creation popup.
        Close();
        CreateAccountPopup.Open();
    }
    
    public void onExitClicked()
    {
        Close();
    }

    public override void CleanUp() 
    {
        if (tk2dUIManager.Instance != null) 
        {
            tk2dUIManager.Instance.keyboardDone -= onKeyboardDone;
        }
        // Removing a null or already removed handler does nothing, so this also holds when
        // Facebook login was never tapped.
        FacebookManager.sessionOpenedEvent -= fbSessionOpened;

        // Destroys the popup's GameObject only after both subscriptions are gone.
        DestroyObject(this.gameObject);
    }

    public static EmailLoginPopup Open() 
    {
        GameLog.debug ("Open CreateScreenname");
        // Instantiates the popup from the resource cache by name and registers it with the popup
        // manager.
        GameObject go = ServiceLocator.ResourceCache.Create ("EmailLoginPopup");
        EmailLoginPopup popup = go.GetComponent<EmailLoginPopup>();
        
        ServiceLocator.Popups.OpenPopup(popup);

        return popup;
    }

    public override bool ShowHUD
    { 
        get
        { 
            // The HUD stays visible exactly when the active scene has it enabled.
            return ServiceLocator.SceneManager.getActiveScene().HUDEnabled;
        } 
    } 
    public override string PopupName 
    { 
        get 
        { 
            return "EmailLoginPopup"; 
        } 
    }
}
