/*
 * Builds the rituals screen's visuals and sub-popups as a lazily created singleton. PrefetchAssets
 * starts three bundle loads and a library chiclet prefetch. Each completion sets a flag and calls
 * checkForPrefetchComplete, which fires the stored callback once all four flags are set. Show then
 * fills texts, configures the HUD and picks active or locked ritual buttons from research state.
 * Button clicks open the evolve, fortify or retire popups with a tinted floor light, and
 * OnSubPopupClosed restores the screen. Hide ejects the bundles, destroys the object and clears
 * the singleton, so each visit rebuilds everything. Light effects are iTween value tweens that
 * call back into methods by name.
 */
using UnityEngine;
using System.Collections;

public class HeroManagementSceneElements : MonoBehaviour {

    public LibraryPopup LibraryPopup;

    public GameObject EvolveButtonObject;
    public GameObject FortifyButtonObject;
    public GameObject RetireButtonObject;
    public GameObject TitleRoot;

    public tk2dButton EvolveButtonActive;
    public tk2dButton FortifyButtonActive;
    public tk2dButton RetireButtonActive;

    public tk2dButton EvolveButtonInactive;
    public tk2dButton FortifyButtonInactive;
    public tk2dButton RetireButtonInactive;

    public tk2dSprite EvolveStarsInactiveSprite;
    public tk2dSprite FortifyXPBarSprite;
    public tk2dSprite RetireCoinSprite;

    public GameObject HomeButton;
    public tk2dTextMesh NarratorText;
    public GameObject NarratorSpeechBubble;
    public Transform NarratorIdleSpriteAnchor;
    public Transform NarratorActiveSpriteAnchor;

    private tk2dSprite m_narratorIdleSprite;
    private tk2dSprite m_narratorActiveSprite;
    /// <summary>
    /// Returns whichever narrator sprite SetNarratorState last made current; it is null until the
    /// first call.
    /// </summary>
    public tk2dSprite NarratorSprite
    {
        get
        {
            return m_narratorSprite;
        }
    }

    private bool m_narratorSpritesLoaded;

    public Transform FloorLightAnchor;
    public tk2dSprite LightDimmerSprite;
    public tk2dSprite LightFlashSprite;
    public Transform BackgroundAnchor;
    public HeroManagementScene ControllerScene;

    /// <summary>
    /// The four readiness flags start false on every new instance and are never cleared. Because
    /// Hide destroys the instance, the next visit begins with all of them false again.
    /// </summary>
    private bool m_libraryPopupPrefetched = false;
    private bool m_heroManagementBackgroundLoaded = false;
    private bool m_ritualsFloorlightLoaded = false;
    /// <summary>
    /// Holds Time.time when PrefetchAssets starts and, once everything has arrived, the elapsed
    /// seconds instead.
    /// </summary>
    private float m_prefetchTimer;

    public tk2dTextMesh EvolveButtonDescriptionTextActive;
    public tk2dTextMesh FortifyButtonDescriptionTextActive;
    public tk2dTextMesh RetireButtonDescriptionTextActive;

    public tk2dTextMesh EvolveButtonDescriptionTextInactive;
    public tk2dTextMesh FortifyButtonDescriptionTextInactive;
    public tk2dTextMesh RetireButtonDescriptionTextInactive;

    public tk2dTextMesh EvolvePopupTitleActive;
    public tk2dTextMesh EvolvePopupTitleInactive;
    public tk2dTextMesh FortifyPopupTitleActive;
    public tk2dTextMesh FortifyPopupTitleInactive;
    public tk2dTextMesh RetirePopupTitleActive;
    public tk2dTextMesh RetirePopupTitleInactive;

    System.Action m_prefetchCompleteCallback;

    private string m_evolveButtonDescription;
    private string m_fortifyButtonDescription;
    private string m_retireButtonDescription;

    private string m_narrationInit;
    private string m_narrationNotResearched;
    private string m_fortifyNotResearchedTitle;
    private string m_fortifyNotResearchedBody;
    private string m_evolveNotResearchedTitle;
    private string m_evolveNotResearchedBody;
    private string m_retireNotResearchedTitle;
    private string m_retireNotResearchedBody;
    private string m_evolvePopupTitle;
    private string m_fortifyPopupTitle;
    private string m_retirePopupTitle;

	private tk2dSprite m_narratorSprite;

    private CompositeBundle m_heroManagementBackground;
    private CompositeBundle m_ritualsFloorlight;
    private CompositeBundle m_ritualsNarratorCommon;
    private tk2dSprite m_ritualsFloorLightSprite;

    /// <summary>
    /// The ritual popup currently open. It is set by the evolve, fortify and retire clicks and
    /// cleared by OnSubPopupClosed; Hide and OnHeroManagementDialogButtonClicked act on it.
    /// </summary>
    private PopupBehavior m_openedSubPopup;

    private static HeroManagementSceneElements m_Instance;

    private bool m_areHeroManagementButtonsVisible;

    public GameObject ExitTarget;
    public string ExitMessage;

    public enum NarratorState
    {
        Idle,
        Active
    }

	public static HeroManagementSceneElements Instance
	{
		get
		{
			// Unity's == null also holds after the object has been destroyed. After Hide, this
			// therefore creates a fresh object from ResourceCache, deactivated at once so it stays
			// hidden until Show activates it.
			if(m_Instance == null)
			{
				GameObject go = ServiceLocator.ResourceCache.Create("HeroManagementSceneElements");
                go.SetActive(false);
				m_Instance = go.GetComponent<HeroManagementSceneElements>();
			}
			
			return m_Instance;
		}
	}

    /// <summary>
    /// Starts all loads without waiting; each callback records its own flag, so they may finish in
    /// any order. The library prefetch starts only when the EvolveHeroPopup, FortifyHeroPopup and
    /// RetireHeroPopup instances all exist. Otherwise m_libraryPopupPrefetched stays false and the
    /// completion callback is not reached.
    /// </summary>
    public void PrefetchAssets(System.Action OnCompleteCallback)
    {
        m_prefetchTimer = Time.time;
        m_prefetchCompleteCallback = OnCompleteCallback;

        m_heroManagementBackground = new CompositeBundle();
        m_heroManagementBackground.bundleName = "Town-HeroManagementBackground";
        m_heroManagementBackground.Load(onHeroManagementBackgroundLoaded);

        m_ritualsFloorlight = new CompositeBundle();
        m_ritualsFloorlight.bundleName = "Town-RitualsFloorlight";
        m_ritualsFloorlight.Load(onRitualsFloorLightLoaded);

        m_ritualsNarratorCommon = new CompositeBundle();
        m_ritualsNarratorCommon.bundleName = "Narrators-All";
        m_ritualsNarratorCommon.Load(onNarratorSpriteBundleLoaded);

        if (EvolveHeroPopup.Instance != null && FortifyHeroPopup.Instance != null && RetireHeroPopup.Instance != null)
        {
            LibraryPopup = global::LibraryPopup.Open();
            // Chiclets are prefetched for the deck's non-commander heroes;
            // onLibraryPopupPrefetched runs when they are ready.
            LibraryPopup.PrefetchChiclets(GameState.Deck.GetNonCommandersInDeck(), onLibraryPopupPrefetched);
            LibraryPopup.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Dialogs2"));
        }
    }

    void onHeroManagementBackgroundLoaded(CompositeBundle cb)
    {
        // If this object has been destroyed before the bundle arrives, the bundle is ejected
        // instead of being instantiated into a dead scene.
        if(this != null)
        {
            GameObject bg = cb.CreateObject("HeroManagementBackground");
            bg.AnchorTo(BackgroundAnchor);
            m_heroManagementBackgroundLoaded = true;
            checkForPrefetchComplete();           
        }
        else cb.Eject();
    }

    void onRitualsFloorLightLoaded(CompositeBundle cb)
    {
        if(this != null)
        {
            m_ritualsFloorLightSprite = cb.CreateObject("RitualsFloorlight").GetComponent<tk2dSprite>();
            m_ritualsFloorLightSprite.gameObject.AnchorTo(FloorLightAnchor);
            // The floor light starts hidden; the ritual buttons turn it on and OnSubPopupClosed
            // turns it off.
            m_ritualsFloorLightSprite.gameObject.SetActive(false);
            m_ritualsFloorlightLoaded = true;
            checkForPrefetchComplete();
        } 
        else cb.Eject();
    }

	void onNarratorSpriteBundleLoaded(CompositeBundle cb)
	{
        if(this != null)
        {   
            // The idle and active narrator sprites use different scales and both start hidden;
            // SetNarratorState decides which one shows.
            m_narratorIdleSprite = cb.CreateObject("priestess-narrator-idle").GetComponent<tk2dSprite>();
            m_narratorIdleSprite.scale = new Vector3(0.375f, 0.375f, 1f);
            m_narratorIdleSprite.gameObject.AnchorTo(NarratorIdleSpriteAnchor);
            m_narratorIdleSprite.gameObject.SetActive(false);

            m_narratorActiveSprite = cb.CreateObject("priestess-narrator-active").GetComponent<tk2dSprite>();
            m_narratorActiveSprite.scale = new Vector3(0.6f, 0.6f, 1f);
            m_narratorActiveSprite.gameObject.AnchorTo(NarratorActiveSpriteAnchor);
            m_narratorActiveSprite.gameObject.SetActive(false);

            m_narratorSpritesLoaded = true;
            checkForPrefetchComplete();
        }
        else cb.Eject();
	}

    void onLibraryPopupPrefetched()
    {
        m_libraryPopupPrefetched = true;
        checkForPrefetchComplete();
    }

    /// <summary>
    /// Returns early until all four flags are set, so whichever callback arrives last runs the
    /// completion. Example: if the library prefetch finishes after the three bundles, the first
    /// three calls return here and onLibraryPopupPrefetched fires the callback.
    /// </summary>
    void checkForPrefetchComplete()
    {
        if (!m_ritualsFloorlightLoaded)
        {
            return;
        }
        if (!m_heroManagementBackgroundLoaded)
        {
            return;
        }
        if (!m_narratorSpritesLoaded)
        {
            return;
        }
        if (!m_libraryPopupPrefetched)
        {
            return;
        }
        
        if (m_prefetchCompleteCallback != null)
        {
            // Converts the stored start time into the duration of the prefetch.
            m_prefetchTimer = Time.time - m_prefetchTimer;
            m_prefetchCompleteCallback();
        }
    }

    #region Show and hide

    /// <summary>
    /// Reached after prefetch completion, so LibraryPopup and the narrator sprites exist by now;
    /// the LibraryPopup access and SetNarratorState below depend on that.
    /// </summary>
    public void Show()
    {   

        ServiceLocator.HUD.HUDEnabled = false;
        ServiceLocator.HUD.MoveToLayer(ServiceLocator.HUD.transform, LayerMask.NameToLayer("Dialogs"));
        // Puts the HUD's z 50 units below this object's z; Hide restores it to a fixed -50.
        ServiceLocator.HUD.transform.localPosition = new Vector3(ServiceLocator.HUD.transform.localPosition.x, ServiceLocator.HUD.transform.localPosition.y, gameObject.transform.localPosition.z - 50f);
        gameObject.SetActive(true);
        tk2dCameraAnchor tkCamAnchor = GetComponent<tk2dCameraAnchor>();
        tkCamAnchor.tk2dCamera = ServiceLocator.GameboardCamera;

        HeroManagementButtonsVisible = true;

        // The library popup opened during prefetch stays hidden until it is needed.
        LibraryPopup.gameObject.SetActive(false);

        // GetHeroManagementNarration prefixes the key, so this reads
        // "e_narration_heromanagement_init".
        m_narrationInit = GetHeroManagementNarration("heromanagement_init");
        m_narrationNotResearched = Language.Get("e_narration_heromanagement_init_locked", "General");
        m_fortifyNotResearchedTitle = Language.Get("e_description_fortify_notresearched_title", "General");
        m_fortifyNotResearchedBody = Language.Get("e_description_fortify_notresearched_body", "General");
        m_evolveNotResearchedTitle = Language.Get("e_description_evolve_notresearched_title", "General");
        m_evolveNotResearchedBody = Language.Get("e_description_evolve_notresearched_body", "General");
        m_retireNotResearchedTitle = Language.Get("e_description_retire_notresearched_title", "General");
        m_retireNotResearchedBody = Language.Get("e_description_retire_notresearched_body", "General");

        m_evolveButtonDescription = Language.Get("evolve_feature_description", "General");
        m_fortifyButtonDescription = Language.Get("fortify_feature_description", "General");
        m_retireButtonDescription = Language.Get("retire_feature_description", "General");

        m_evolvePopupTitle = Language.Get("e_description_evolve_button_title", "General");
        m_fortifyPopupTitle = Language.Get("e_description_fortify_button_title", "General");
        m_retirePopupTitle = Language.Get("e_description_retire_button_title", "General");

        EvolvePopupTitleActive.text = m_evolvePopupTitle;
        EvolvePopupTitleActive.Commit();
        EvolvePopupTitleInactive.text = m_evolvePopupTitle;
        EvolvePopupTitleInactive.Commit();
        
        FortifyPopupTitleActive.text = m_fortifyPopupTitle;
        FortifyPopupTitleActive.Commit();
        FortifyPopupTitleInactive.text = m_fortifyPopupTitle;
        FortifyPopupTitleInactive.Commit();

        RetirePopupTitleActive.text = m_retirePopupTitle;
        RetirePopupTitleActive.Commit();
        RetirePopupTitleInactive.text = m_retirePopupTitle;
        RetirePopupTitleInactive.Commit();
        
        EvolveButtonDescriptionTextActive.text = m_evolveButtonDescription;
        EvolveButtonDescriptionTextActive.Commit();
        EvolveButtonDescriptionTextInactive.text = m_evolveButtonDescription;
        EvolveButtonDescriptionTextInactive.Commit();

        FortifyButtonDescriptionTextActive.text = m_fortifyButtonDescription;
        FortifyButtonDescriptionTextActive.Commit();
        FortifyButtonDescriptionTextInactive.text = m_fortifyButtonDescription;
        FortifyButtonDescriptionTextInactive.Commit();

        RetireButtonDescriptionTextActive.text = m_retireButtonDescription;
        RetireButtonDescriptionTextActive.Commit();
        RetireButtonDescriptionTextInactive.text = m_retireButtonDescription;
        RetireButtonDescriptionTextInactive.Commit();

        NarratorSpeechBubble.gameObject.SetActive(true);
        // The opening narration depends only on retire research, not on evolve or fortify.
        if(GameState.Player.HasCompletedRetireResearch)
            SetNarratorText(m_narrationInit);
        else
            SetNarratorText(m_narrationNotResearched);

        SetNarratorState(NarratorState.Idle);

        // Each ritual gets its active button when its research is done or ENABLE_RITUALS is set;
        // otherwise it gets the inactive button, some branches with grayed sprites. Only the
        // chosen button is activated here.
        if (GameState.Player.HasCompletedEvolveResearch || GameConstants.ENABLE_RITUALS)
            EvolveButtonActive.gameObject.SetActive(true);
        else
        {
            EvolveButtonInactive.gameObject.SetActive(true);
            EvolveStarsInactiveSprite.GrayOut();
        }
            
        if (GameState.Player.HasCompletedFortifyResearch || GameConstants.ENABLE_RITUALS)
            FortifyButtonActive.gameObject.SetActive(true);
        else
        {
            FortifyButtonInactive.gameObject.SetActive(true);
            FortifyXPBarSprite.GrayOut();
            RetireCoinSprite.GrayOut();
        }

        if (GameState.Player.HasCompletedRetireResearch || GameConstants.ENABLE_RITUALS)
            RetireButtonActive.gameObject.SetActive(true);
        else
            RetireButtonInactive.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlocked: counts the start stat, shows the floor light with this ritual's tint, attaches
    /// OnSubPopupClosed before showing the popup, and records the popup as m_openedSubPopup.
    /// Locked: opens ResearchRequiredPopup with the research key and the not-researched body text
    /// loaded in Show, so Show must have run first.
    /// </summary>
    public void OnEvolveButtonClicked()
    {
        if(GameState.Player.HasCompletedEvolveResearch || GameConstants.ENABLE_RITUALS)
        {
            ServiceLocator.Stats.Count("Rituals.EvolveStart");
            m_ritualsFloorLightSprite.gameObject.SetActive(true);
            m_ritualsFloorLightSprite.color = new Color(72f / 255f, 1f, 229f / 255f, 1f);
            EvolveHeroPopup.Instance.OnPopupClosed += OnSubPopupClosed;
            EvolveHeroPopup.Instance.Show();
            m_openedSubPopup = EvolveHeroPopup.Instance;        }
        else
        {
            ServiceLocator.Stats.Count("Rituals.EvolveLocked");
            ResearchRequiredPopup popup = ResearchRequiredPopup.Open("e_research_cmd_ritual_2", m_evolveNotResearchedBody);
            popup.ControllerScene = ServiceLocator.SceneManager.getScene("HeroManagementScene");
        }
    }

    public void NoEvolutionPossible()
    {
        // Shows an error dialog using the General table's error title and the evolve selection
        // error text.
        OKPopupBehavior.Open(HB.Loc("screenname_error_title", "General"), HB.Loc("e_narration_evolve_selection_error", "General"));
    }

    /// <summary>
    /// Same pattern as evolve, using the fortify research key, stats and tint.
    /// </summary>
    public void OnFortifyButtonClicked()
    {
        if(GameState.Player.HasCompletedFortifyResearch || GameConstants.ENABLE_RITUALS)
        {
            ServiceLocator.Stats.Count("Rituals.FortifyStart");
            m_ritualsFloorLightSprite.gameObject.SetActive(true);
            m_ritualsFloorLightSprite.color = new Color(255f / 255f, 0.35f, 255f / 255f, 1f);
            FortifyHeroPopup.Instance.OnPopupClosed += OnSubPopupClosed;
            FortifyHeroPopup.Instance.Show();
            m_openedSubPopup = FortifyHeroPopup.Instance;
        }
        else
        {
            ServiceLocator.Stats.Count("Rituals.FortifyLocked");
            ResearchRequiredPopup popup = ResearchRequiredPopup.Open("e_research_cmd_ritual_3", m_fortifyNotResearchedBody);
            popup.ControllerScene = ServiceLocator.SceneManager.getScene("HeroManagementScene");
        }           
    }

    /// <summary>
    /// Same pattern as evolve, using the retire research key, stats and tint.
    /// </summary>
    public void OnRetireButtonClicked()
    {
        if(GameState.Player.HasCompletedRetireResearch || GameConstants.ENABLE_RITUALS)
        {
            ServiceLocator.Stats.Count("Rituals.RetireStart");
            m_ritualsFloorLightSprite.gameObject.SetActive(true);
            m_ritualsFloorLightSprite.color = new Color(255f / 255f, 242f / 255f, 153f / 255f, 1f);
            RetireHeroPopup.Instance.OnPopupClosed += OnSubPopupClosed;
            RetireHeroPopup.Instance.Show();
            m_openedSubPopup = RetireHeroPopup.Instance;
        }
        else
        {
            ServiceLocator.Stats.Count("Rituals.RetireLocked");
            ResearchRequiredPopup popup = ResearchRequiredPopup.Open("e_research_cmd_ritual_1", m_retireNotResearchedBody);
            popup.ControllerScene = ServiceLocator.SceneManager.getScene("HeroManagementScene");
        }
    }

    public string SceneName
    {
        get
        {
            // The same string that Instance passes to ResourceCache.Create.
            return "HeroManagementSceneElements";
        }
    }
    public void OnHomeButtonClicked()
    {
        // Delegates to the owning scene, which hides this object behind the loading screen; it
        // does nothing when no scene is assigned.
        if(ControllerScene != null)
            ControllerScene.OnHomeButtonClicked();
    }

    /// <summary>
    /// Requires PrefetchAssets to have run, since the three bundle fields are dereferenced below.
    /// The HUD returns to HUD_LAYER at z -50, undoing what Show set.
    /// </summary>
    public void Hide()
    {
        ServiceLocator.Popups.ClosePopup(LibraryPopup);
        ServiceLocator.HUD.HUDEnabled = true;
        ServiceLocator.HUD.MoveToLayer(ServiceLocator.HUD.transform, HUDBehaviorScript.HUD_LAYER);
        ServiceLocator.HUD.transform.localPosition = new Vector3(ServiceLocator.HUD.transform.localPosition.x, ServiceLocator.HUD.transform.localPosition.y, -50f);

        
        if(m_openedSubPopup != null)
        {
            // A ritual popup left open when the screen is exited is closed along with the library
            // popup.
            ServiceLocator.Popups.ClosePopup(m_openedSubPopup);
        }
        
        // The bundles PrefetchAssets loaded are let go; the next visit loads them again.
        m_heroManagementBackground.Eject();
        m_ritualsFloorlight.Eject();
        m_ritualsNarratorCommon.Eject();

        gameObject.SetActive(true);
        DestroyObject(gameObject);
        // Clearing the static lets the next Instance access build a new object with reset flags
        // and fresh bundles.
        m_Instance = null;
    }

    public bool HeroManagementButtonsVisible
    {
        get
        {
            return m_areHeroManagementButtonsVisible;
        }
        set
        {
            // The three ritual buttons and the title root are always shown or hidden together.
            m_areHeroManagementButtonsVisible = value;

            FortifyButtonObject.SetActive(value);
            RetireButtonObject.SetActive(value);
            EvolveButtonObject.SetActive(value);
            TitleRoot.SetActive(value);
        }
    }
    #endregion




    #region Events

    /// <summary>
    /// Undoes a ritual click: buttons back, HUD off, floor light hidden, narrator idle with the
    /// opening narration. The text is m_narrationInit even when retire research is not complete.
    /// </summary>
    public void OnSubPopupClosed()
    {
        HeroManagementButtonsVisible = true;
        ServiceLocator.HUD.HUDEnabled = false;
        m_ritualsFloorLightSprite.gameObject.SetActive(false);
        if(m_openedSubPopup != null)
        {
            m_openedSubPopup = null;
        }
        // do narrator animation, show sprite and text
        Instance.SetNarratorState(NarratorState.Idle);
        ShowNarrator(true);
        ShowHomeButton(true);
        SetNarratorText(m_narrationInit);
    }

    #endregion

    public void SetNarratorText(string text)
    {
        NarratorText.text = text;
        NarratorText.Commit();
    }

    /// <summary>
    /// Hides the current sprite before swapping, so at most one narrator sprite is active. It needs
    /// the narrator bundle loaded, because the chosen field is null until then.
    /// </summary>
    public void SetNarratorState(NarratorState state)
    {
        switch (state)
        {
            case NarratorState.Idle:
                if(m_narratorSprite != null)
                    m_narratorSprite.gameObject.SetActive(false);
                m_narratorSprite = m_narratorIdleSprite;
                m_narratorSprite.gameObject.SetActive(true);
                break;
            case NarratorState.Active:
                if(m_narratorSprite != null)
                    m_narratorSprite.gameObject.SetActive(false);
            	m_narratorSprite = m_narratorActiveSprite;
                m_narratorSprite.gameObject.SetActive(true);
                break;


        }
    }

    public void ShowNarrator(bool show)
    {
        ShowNarratorSprite(show);
        ShowNarratorSpeechBubble(show);
    }

    public void ShowNarratorSprite(bool show)
    {
        // Acts on the sprite chosen by SetNarratorState, so that must have run first.
        m_narratorSprite.gameObject.SetActive(show);
    }

    public void ShowNarratorSpeechBubble(bool show)
    {
        NarratorSpeechBubble.gameObject.SetActive(show);
    }

    public delegate void LightTweenCompleteCallback();
    LightTweenCompleteCallback m_dimLightsCompleteCallBack;
    /// <summary>
    /// Tweens the dimmer's alpha over 2 seconds with easeOutCirc. Dimming goes from 0 to 190/255
    /// (about 0.75); undimming goes from that value back to 0.
    /// </summary>
    public void DimLights(bool willDimLights, LightTweenCompleteCallback onCompleteCallback)
    {
        m_dimLightsCompleteCallBack = onCompleteCallback;

        LightDimmerSprite.gameObject.SetActive(true);

        Color from;
        Color to;
        float alpha = 190f / 255f;
        if (willDimLights)
        {
            from = new Color(1f, 1f, 1f, 0f);
            to = new Color(1f, 1f, 1f, alpha);
        }
        else
        {
            from = new Color(1f, 1f, 1f, alpha);
            to = new Color(1f, 1f, 1f, 0f);
        }

        Hashtable ht = new Hashtable();    
        ht["from"] = from;
        ht["to"] = to;
        ht["time"] = 2f;
        // iTween calls OnUpdate and OnComplete by method name on this GameObject, so
        // LightDimmerColorUpdate and OnDimLightsComplete must keep these exact names.
        ht["OnUpdate"] = "LightDimmerColorUpdate";
        ht["OnComplete"] = "OnDimLightsComplete";
        ht["easetype"] = iTween.EaseType.easeOutCirc;

        iTween.ValueTo(gameObject, ht);
    }

    void LightDimmerColorUpdate(Color color)
    {
        LightDimmerSprite.color = color;
    }

    void OnDimLightsComplete()
    {
        // The callback is optional; with null, the tween simply ends.
        if (m_dimLightsCompleteCallBack != null)
            m_dimLightsCompleteCallBack();
    }

    /// <summary>
    /// Reads and replaces the same field FlashLights sets, so assigning it during a flash changes
    /// what runs when the flash ends.
    /// </summary>
    public LightTweenCompleteCallback FlashLightsOnCompleteCallback
    {
        get
        {
            return m_flashLightsOnCompleteCallback;
        }
        set
        {
            m_flashLightsOnCompleteCallback = value;
        }
    }
    LightTweenCompleteCallback m_flashLightsOnCompleteCallback;
    /// <summary>
    /// Flash in over 0.2 seconds, then FlashLightsTweenOut starts from the first tween's OnComplete
    /// and fades out over another 0.2 seconds. The callback runs after about 0.4 seconds in all.
    /// </summary>
    public void FlashLights(LightTweenCompleteCallback onCompleteCallback)
    { 
        m_flashLightsOnCompleteCallback = onCompleteCallback;
        LightFlashSprite.gameObject.SetActive(true);
        FlashLightsTweenIn();
    }

    void FlashLightsTweenIn()
    {
        Color from = new Color(1f, 1f, 1f, 0f);
        Color to = new Color(1f, 1f, 1f, 1f);
        
        Hashtable ht = new Hashtable();
        ht["from"] = from;
        ht["to"] = to;
        ht["time"] = 0.2f;
        ht["OnUpdate"] = "FlashLightsColorUpdate";
        ht["OnComplete"] = "FlashLightsTweenOut";
        ht["easetype"] = iTween.EaseType.easeInCirc;
            
        iTween.ValueTo(gameObject, ht);
    }

    void FlashLightsTweenOut()
    {
        Color from = new Color(1f, 1f, 1f, 1f);
        Color to = new Color(1f, 1f, 1f, 0f);
        
        Hashtable ht = new Hashtable();
        ht["from"] = from;
        ht["to"] = to;
        ht["time"] = 0.2f;
        ht["OnUpdate"] = "FlashLightsColorUpdate";
        ht["OnComplete"] = "OnFlashLightsComplete";
        ht["easetype"] = iTween.EaseType.easeOutCirc;
        
        iTween.ValueTo(gameObject, ht);
    }

    void FlashLightsColorUpdate(Color color)
    {
        LightFlashSprite.color = color;
    }

    void OnFlashLightsComplete()
    {
        if (m_flashLightsOnCompleteCallback != null)
            m_flashLightsOnCompleteCallback();
    }

    /// <summary>
    /// Uses the flash sprite but the dim-lights callback field and completion method. Whichever of
    /// DimLights and FillToWhite was called last supplies the callback that both completions
    /// invoke.
    /// </summary>
    public void FillToWhite(bool willFillToWhite, LightTweenCompleteCallback onCompleteCallback)
    {
        m_dimLightsCompleteCallBack = onCompleteCallback;
        
        LightFlashSprite.gameObject.SetActive(true);
        
        Color from;
        Color to;

        if (willFillToWhite)
        {
            from = new Color(1f, 1f, 1f, 0f);
            to = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            from = new Color(1f, 1f, 1f, 1f);
            to = new Color(1f, 1f, 1f, 0f);
        }
        
        Hashtable ht = new Hashtable();    
        ht["from"] = from;
        ht["to"] = to;
        // A 2-second fade, matching DimLights rather than the 0.2-second flash steps.
        ht["time"] = 2f;
        ht["OnUpdate"] = "FlashLightsColorUpdate";
        ht["OnComplete"] = "OnDimLightsComplete";
        ht["easetype"] = iTween.EaseType.easeOutCirc;
        
        iTween.ValueTo(gameObject, ht);
    }

    public void ShowHomeButton(bool show)
    {
        HomeButton.SetActive(show);
    }

    public void OnSpawnHeroButtonClicked()
    {
    }

    /// <summary>
    /// Creates a hero from the named template at level 1 with no XP and adds it to the bench. It
    /// then queues an admin transaction carrying the template name and the new entity id.
    /// </summary>
    void CreateTestHero()
    {
        GameObject testHero = ServiceLocator.EntityTemplates.createEntityByName("e_9000_havenhuman_rog_c1_1");
        GameLog.assert(testHero != null, "TownElementsBehavior::CreateTestCard() : testCard != null");
        string heroId = testHero.GetEntityId();
        testHero.GetComponent<LevelUpComponent>().CurrentLevel = 1;
        testHero.GetComponent<LevelUpComponent>().XpInLevel = 0;
        GameState.Deck.Bench.Add(testHero);
        AdminCreateTestCardTransaction transaction 
            = new AdminCreateTestCardTransaction("e_9000_havenhuman_rog_c1_1", heroId);
        transaction.queue();
    }   

    public void OnHeroManagementDialogButtonClicked()
    {
        // Forwards the click by SendMessage to the open ritual popup's GameObject, so a ritual
        // popup must be open when this is called.
        m_openedSubPopup.gameObject.SendMessage("OnHeroManagementDialogButtonClicked");
    }

    /// <summary>
    /// Builds a General-table key by prefixing "e_narration_"; for example "heromanagement_init"
    /// becomes "e_narration_heromanagement_init".
    /// </summary>
    public static string GetHeroManagementNarration(string key)
    {
        return Language.Get("e_narration_"+key,"General");
    }

	public void Update()
	{
	}
}
