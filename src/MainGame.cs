using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The RootScreen scene's controller: creates the services, loads the templates, signs in, loads
/// the player and shows the town. It lives for the whole session.
/// </summary>
public class MainGame : BaseScreenController
{
    public bool IsKindle
    {
        get { return GameConstants.IS_KINDLE; }
    }

    public override void OnStart()
    {
        ServiceLocator.MainGame = this;
        ServiceLocator.CoroutineEngine = this;

        ServiceLocator.time = new GameTime();
        ServiceLocator.Stats = new StatsManager();
        ServiceLocator.Popups = new PopupManager();
        ServiceLocator.SceneManager = new SceneManager();
        ServiceLocator.ResourceCache = new ResourceCache();
        ServiceLocator.TransactionManager = new ReadOnlyTransactionManager();
        ServiceLocator.TransactionManager.Init();
        ServiceLocator.userIdManager = new UserIdentificationManager();
        ServiceLocator.SoundManager = gameObject.AddComponent<SoundManager>();
        ServiceLocator.LoadingScreen = gameObject.AddComponent<ShowLoadingAndAssetRequests>();
        ServiceLocator.GameTuningManager = new GameTuningManager();
        ServiceLocator.GrowthCurveManager = new GrowthCurveManager();
        ServiceLocator.TimerManager = new TimerManager();
        ServiceLocator.EventsManager = new EventsManager();
        ServiceLocator.EventStreakBonusManager = new EventStreakBonusManager();
        ServiceLocator.PvpTitleCurveManager = new PvpTitleCurveManager();
        ServiceLocator.PvpManager = new PvpManager();
        ServiceLocator.InboxManager = new InboxManager();
        ServiceLocator.QuestManager = new QuestManager();
        ServiceLocator.VipManager = new VipManager();
        ServiceLocator.AchievementManager = new AchievementManager();
        ServiceLocator.Toasters = gameObject.AddComponent<ToasterManager>();
        new ResearchCompleteObserver().Init();
        ServiceLocator.FeatureTabMenuManager = new FeatureTabMenuManager();
        ServiceLocator.Guilds = new GuildManager();
        ServiceLocator.GuildLevelCurveManager = new GuildLevelCurveManager();
        ServiceLocator.AetherManager = new AetherManager();
        ServiceLocator.Chat = gameObject.AddComponent<WebChatManager>();
        new GameObject("SocketIO").AddComponent<SocketIO.SocketIOComponent>().url = GameConstants.BASE_SERVER_URL + "chat";
        ServiceLocator.LtoManager = new LtoManager();
        ServiceLocator.LtoExpiryObserver = new LtoExpiryObserver();
        ServiceLocator.PremiumCurrencyManager = new PremiumCurrencyManager();
        ServiceLocator.IAP = CreateIAPManager();
        ServiceLocator.EntityTemplates = new EntityTemplateManager();
        ServiceLocator.EntityTemplates.onTemplatesLoaded += OnTemplatesLoaded;
        ServiceLocator.EntityTemplates.onTemplatesLoaded += delegate { ServiceLocator.IAP.Init(delegate { GameLog.info("IAP store ready"); }); };
        ServiceLocator.EntityTemplates.loadTemplatesFromPrefab();
    }

    /// <summary>
    /// The store of the platform the game runs on; Kindle on the Amazon build of Android.
    /// </summary>
    private IIAPManager CreateIAPManager()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return GameConstants.IS_KINDLE ? (IIAPManager)new KindleIAPManager() : new AndroidIAPManager();
            case RuntimePlatform.IPhonePlayer:
                return new IOSIAPManager();
            case RuntimePlatform.WindowsWebPlayer:
            case RuntimePlatform.OSXWebPlayer:
                return new WebIAPManager();
            default:
                return new EditorIAPManager();
        }
    }

    private void OnTemplatesLoaded()
    {
        ServiceLocator.userIdManager.SignIn(OnSignedIn);
    }

    private void OnSignedIn(Dictionary<string, object> userData)
    {
        if (userData == null)
        {
            PanicExplicit("SignIn", "Sign In", "This device's account could not be signed in.");
            return;
        }
        ServiceLocator.userIdManager.LoadUserData(userData);
        ServiceLocator.SceneManager.showScene("TownScene");
    }

    /// <summary>
    /// Each frame: the timed updates, then the device's back key goes to the top popup or, with
    /// none on screen, to the scene.
    /// </summary>
    public override void OnUpdate()
    {
        BaseUpdateable.UpdateAll();
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            PopupBehavior top = ServiceLocator.Popups.TopPopup;
            if (top != null)
            {
                top.HandleEscapeIntent();
            }
            else if (ServiceLocator.SceneManager.getActiveScene() != null)
            {
                ServiceLocator.SceneManager.getActiveScene().HandleEscapeIntent();
            }
        }
    }

    /// <summary>
    /// Asks to confirm a serious step; the confirm button answers once delaySeconds have passed.
    /// </summary>
    public static void DelayedConfirm(string title, string body, float delaySeconds, Callback onConfirmed)
    {
        DelayedConfirmPopup.Open(title, body, delaySeconds, onConfirmed);
    }

    public static void Alert(string title, string body)
    {
        OKPopupBehavior.Open(title, body);
    }

    public void Panic(string message)
    {
        PanicExplicit("Panic", "Error", message);
    }

    /// <summary>
    /// Stops the game with a message; its OK restarts the game.
    /// </summary>
    public void PanicExplicit(string panicType, string title, string body)
    {
        GameLog.fatal(panicType + ": " + body);
        ServiceLocator.Stats.Count("SYSTEM.Panic", panicType);
        OKPopupBehavior.Open(title, body, gameObject, "Restart");
    }

    public void VersionPanic()
    {
        PanicExplicit("Version", "Update Required", "A new version of the game is available. Please update to keep playing.");
    }

    public void ManifestVersionPanic()
    {
        PanicExplicit("ManifestVersion", "Update Required", "New game data is available. Please restart to keep playing.");
    }

    /// <summary>
    /// Ends the session and boots the game again from the preloader.
    /// </summary>
    public void Restart()
    {
        ServiceLocator.Popups.CloseAllPopups();
        // The session's HUD, chat view and chat socket outlive scene loads; the new session makes its own.
        GetComponent<WebChatManager>().OnDisconnected();
        Destroy(GameObject.Find("SocketIO"));
        if (ServiceLocator.HUD != null)
        {
            Destroy(ServiceLocator.HUD.gameObject);
        }
        BaseUpdateable.ClearAll();
        ServiceLocator.MainGame = null;
        Destroy(gameObject);
        Application.LoadLevel("Preloader");
    }

    public void Quit()
    {
        Application.Quit();
    }
}
