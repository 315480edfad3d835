/*
 * Shows a guild assault event map popup with four mission flags, four key counters, a boss node
 * and the player's event currency total. Open builds the popup under an owner object and hands it
 * to the popup service. Unity then runs Start, which reads the player's primary event, works out
 * which keys the guild holds and when the boss closes, sets the boss button label, creates the
 * bundle art and localizes the labels. Update refreshes both countdowns every frame and the key
 * counts at most twice per second. The flag buttons built at runtime send "OnMissionClicked" to
 * this popup's game object.
 */
using System;
using UnityEngine;


public class GuildAssaultMapPopup : PopupBehavior
{
	/// <summary>
	/// Set by Open from the owner object; OnEventInfoClicked forwards to it, so it stays null if
	/// the owner has no GuildEventsInterior.
	/// </summary>
	public GuildEventsInterior guildEventsInterior;
	/// <summary>
	/// Not serialized; Start fetches it from this same game object before SetupBundleAssets adds
	/// the created flags to its FlagNodes.
	/// </summary>
	[System.NonSerialized]
	public GuildAssaultMapPopupFlagBehavior guildAssaultMapPopupFlagBehavior;
	
	/// <summary>
	/// Assigned in Start from the player's primary event, replacing any inspector value.
	/// </summary>
	public EventsComponent Event;
	/// <summary>
	/// Open fills this with the event template's LocPrefix.
	/// </summary>
	public string EventName;
  	
	public GameObject Key1IconRoot;
	public GameObject Key2IconRoot;
	public GameObject Key3IconRoot;
	public GameObject Key4IconRoot;
	public tk2dTextMesh Key1Text;
	public tk2dTextMesh Key2Text;
	public tk2dTextMesh Key3Text;
	public tk2dTextMesh Key4Text;
	public GameObject CurrencyIconRoot;
	public tk2dTextMesh TotalCurrencyText;

	public GameObject BossNodeIcon;
	public GameObject BossEnterButton;
	public tk2dTextMesh BossEnterText;
	public GameObject BossKey1Root;
	public GameObject BossKey2Root;
	public GameObject BossKey3Root;
	public GameObject BossKey4Root;
	
	public tk2dTextMesh EndsInHeader;
	public tk2dTextMesh EndInValue;
	public tk2dTextMesh PopupTitle;

	public GameObject Background;
	public GameObject EventBackgroundRoot;

    /// <summary>
    /// Set once in Start from guild resources. Sync only updates the counter texts, so these keep
    /// their startup values while the popup is open.
    /// </summary>
    public bool hasKey1 = false;
    public bool hasKey2 = false;
    public bool hasKey3 = false;
    public bool hasKey4 = false;
   
	/// <summary>
	/// Start renames these to the event's mission ids, and each flag created under them copies that
	/// name.
	/// </summary>
	public GameObject MapFlagRoot1;
	public GameObject MapFlagRoot2;
	public GameObject MapFlagRoot3;
	public GameObject MapFlagRoot4;

    /// <summary>
    /// Time.time of the last Sync; it starts at 0, so the first Sync runs once Time.time passes
    /// 0.5.
    /// </summary>
    protected float lastUpdate;

	public GameObject CallToActionContainer;
	public tk2dTextMesh Title;
	public tk2dTextMesh CTAText;
	public tk2dTextMesh CTATitle;

	public GameObject BossCloseContainer;
	public tk2dTextMesh BossClosesIn;
	public tk2dTextMesh BossClosesTimeText;
	/// <summary>
	/// Seconds left before the boss node closes. It can go negative, and that case resets the
	/// unlock state in Update.
	/// </summary>
	public long BossClosesTime = 0;
   	
	void Start()
	{
        // The event comes from the player's primary event, not from the eventId passed to Open.
        this.Event = GameState.Player.PrimaryEvent;

        BossNodeIcon.name = (Event.BossMapTemplate);
        // MissionList must hold at least four entries, or indexing throws here.
        MapFlagRoot1.name = (Event.MissionList[0]);
        MapFlagRoot2.name = (Event.MissionList[1]);
        MapFlagRoot3.name = (Event.MissionList[2]);
        MapFlagRoot4.name = (Event.MissionList[3]);

	    guildAssaultMapPopupFlagBehavior = gameObject.GetComponent<GuildAssaultMapPopupFlagBehavior>();

		// Fixed placement under the owner; the -400 z moves it toward the camera's side of the
		// owner's content.
		gameObject.transform.localPosition = new Vector3(0, 20f, -400f);

		// A key counts as held at 1 or more in the guild's resources.
		hasKey1 = GameState.Player.Guild.GetResourceValue(this.Event.EventKey1) >= 1;
		hasKey2 = GameState.Player.Guild.GetResourceValue(this.Event.EventKey2) >= 1;
		hasKey3 = GameState.Player.Guild.GetResourceValue(this.Event.EventKey3) >= 1;
		hasKey4 = GameState.Player.Guild.GetResourceValue(this.Event.EventKey4) >= 1;

        long playerNowTime = GameState.Player.PlayerNowTime;
        // Open time plus unlock time minus now, divided by 1000. For example, 3,600,000 +
        // 10,000,000 - 12,000,000 = 1,600,000, which gives 1600. Integer division truncates toward
        // zero, so any difference from -999 to 999 gives 0.
        BossClosesTime = (Event.BossOpenTime + GameState.Player.Guild.EventBossNodeUnlockedTime - playerNowTime) / 1000L;

		// This must follow the BossClosesTime calculation and the key flags, because SetupButton
		// reads both.
		SetupButton();

	    // This needs the key flags and the flag behavior set above, because it reads hasKey1
	    // through hasKey4 and adds to FlagNodes.
	    SetupBundleAssets();
		Localization();

	    // While the player is locked to a mission, the call-to-action panel is hidden.
	    if (GameState.Player.MissionLockedTo != String.Empty)
	    {
            CallToActionContainer.SetActive(false);
	    }
	}
    
	void Update()
	{
		if (Event != null)
		{
			// The event timer is looked up by the event's template id and formatted for display.
			string timeLeft = Util.FormatTime(ServiceLocator.TimerManager.TimerForEvent(Event.gameObject.GetEntityTemplateId()).TimeLeft);
			EndInValue.text = timeLeft;
			EndInValue.Commit();

            long playerNowTime = GameState.Player.PlayerNowTime;
            // Same formula as in Start, recomputed each frame so the countdown and the close check
            // track the current time.
            BossClosesTime = (Event.BossOpenTime + GameState.Player.Guild.EventBossNodeUnlockedTime - playerNowTime) / 1000L;

            string bossTimeLeft = Util.FormatTime(BossClosesTime);
		    BossClosesTimeText.text = bossTimeLeft;
		    BossClosesTimeText.Commit();
		}

	    // This sits outside the null guard, so it uses the last computed value. Once the value is
	    // negative, this block runs on every later frame and repeats the same reset.
	    if (BossClosesTime < 0)
	    {
            // Clearing the flag makes SetupButton fall back to the "unlock" or "locked" label,
            // depending on the keys held at startup.
            GameState.Player.Guild.EventBossNodeUnlocked = false;
            BossCloseContainer.SetActive(false);
            SetupButton();
	    }

	    if (Time.time - lastUpdate > .5f)
        {
            // Don't call more than twice per second.
            lastUpdate = Time.time;
            Sync();
        }
    }

	public void Sync()
	{
	    // Keys are guild resources. Their counts are shown with default double formatting, so 2
	    // shows as "2".
	    double key1Count = GameState.Player.Guild.GetResourceValue(this.Event.EventKey1);
        double key2Count = GameState.Player.Guild.GetResourceValue(this.Event.EventKey2);
        double key3Count = GameState.Player.Guild.GetResourceValue(this.Event.EventKey3);
        double key4Count = GameState.Player.Guild.GetResourceValue(this.Event.EventKey4);

	    Key1Text.text = key1Count.ToString();
	    Key2Text.text = key2Count.ToString();
	    Key3Text.text = key3Count.ToString();
	    Key4Text.text = key4Count.ToString();

        Key1Text.Commit();
        Key2Text.Commit();
        Key3Text.Commit();
        Key4Text.Commit();
	}

	public void SetupButton()
	{
		// && binds tighter than ||, so this means (all four keys) or (boss already unlocked).
		if (hasKey1 && hasKey2 && hasKey3 && hasKey4 || GameState.Player.Guild.EventBossNodeUnlocked)
        {
            // The "enter" label and the countdown appear only while the boss is unlocked and time
            // remains. Being unlocked with no time left, or holding all keys while not unlocked,
            // shows the "unlock" label instead.
            if (GameState.Player.Guild.EventBossNodeUnlocked && BossClosesTime > 0)
            {
                BossCloseContainer.SetActive(true);
                BossEnterText.text = HB.Loc("button_label_enter");
                BossEnterText.Commit();
            }
		    else
            {
                BossEnterText.text = HB.Loc("armory_unlock");
                BossEnterText.Commit();
                BossCloseContainer.SetActive(false);
            }

		}
		else
		{
            // With neither all keys nor an unlock, the button reads as locked and the countdown
            // stays hidden.
            BossEnterText.text = HB.Loc("shop_item_locked");
            BossEnterText.Commit();
            BossCloseContainer.SetActive(false);
        }
	}

	public void ToggleCallToAction()
	{
        // This flips based on activeInHierarchy, so if a parent is inactive, the container is set
        // active.
        CallToActionContainer.SetActive(!CallToActionContainer.activeInHierarchy);
	}

	public void Localization()
	{
        Title.text = HB.Loc("Assault_Map_Title"); Title.Commit();
		// Event-specific keys are built from LocPrefix and looked up in the "Events" table.
		CTAText.text = HB.Loc(Event.LocPrefix + "_CTA_Text", "Events"); CTAText.Commit();
		CTATitle.text = HB.Loc(Event.LocPrefix + "_CTA_Title", "Events"); CTATitle.Commit();
		BossClosesIn.text = HB.Loc("guild_event_closes");
		BossClosesIn.Commit();
        PopupTitle.text = HB.Loc("Assault_Map_Title", "Events"); PopupTitle.Commit();
	}

    public void OnEnterClicked()
	{
	}

    public void SetupBundleAssets()
    {
        // The dictionary indexer throws if no promo bundle is registered for the primary event's
        // template id.
        CompositeBundle compositeBundle = GameState.CrossSceneState.EventPromoBundles[GameState.Player.PrimaryEvent.GetEntityTemplateId()];
        if (Background != null)
        {
            // The scene's placeholder background is removed before the bundle's background is
            // added under EventBackgroundRoot. Destroy takes effect at the end of the frame.
            UnityEngine.Object.Destroy(Background);
        }

        // Each bundle asset is optional; a name missing from the bundle skips that piece without
        // error.
        if (compositeBundle.HasObject("map_assaultkeyflag_blue"))
        {
            GameObject node1gameObject = compositeBundle.CreateObject("map_assaultkeyflag_blue");
            node1gameObject.transform.parent = MapFlagRoot1.transform;
            node1gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            // The layer matches the root so the same camera renders the new flag.
            node1gameObject.SetLayerRecursively(MapFlagRoot1.layer);
            // Carries the mission id set in Start, so the button, which passes itself as the
            // argument, identifies its mission by name.
            node1gameObject.name = MapFlagRoot1.name;

            // AddComponent attaches the button; GetComponent then fetches that same instance to
            // configure it.
            node1gameObject.AddComponent<tk2dButton>();
            var node1button = node1gameObject.GetComponent<tk2dButton>();
            // All three states use one sprite, so a press shows only the scale-up to 1.1 over 0.05
            // s, followed by a 0.3 s wait.
            node1button.buttonDownSprite = "map_assaultkeyflag_blue";
            node1button.buttonUpSprite = "map_assaultkeyflag_blue";
            node1button.buttonPressedSprite = "map_assaultkeyflag_blue";
            node1button.targetObject = gameObject;
            node1button.messageName = "OnMissionClicked";
            node1button.targetScale = 1.1f;
            node1button.scaleTime = 50f / 1000f;
            node1button.pressedWaitTime = 300f / 1000f;
            node1button.PastSelfAsArg = true;
            var node1sprite = node1gameObject.GetComponent<tk2dBaseSprite>();
            // The chained assignment sets both axes to 0.5 before MakePixelPerfect sizes the
            // sprite.
            node1sprite.pixelPerfectScaleY = node1sprite.pixelPerfectScaleX = 0.5f;
            node1sprite.MakePixelPerfect();
            guildAssaultMapPopupFlagBehavior.FlagNodes.Add(node1gameObject);
        }

        if (compositeBundle.HasObject("map_assaultkeyflag_red"))
        {
            // Same setup as the first flag, for slot 2 with the red art.
            GameObject node2gameObject = compositeBundle.CreateObject("map_assaultkeyflag_red");
            node2gameObject.transform.parent = MapFlagRoot2.transform;
            node2gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            node2gameObject.SetLayerRecursively(MapFlagRoot2.layer);
            node2gameObject.name = MapFlagRoot2.name;

            node2gameObject.AddComponent<tk2dButton>();
            var node2button = node2gameObject.GetComponent<tk2dButton>();
            node2button.buttonDownSprite = "map_assaultkeyflag_red";
            node2button.buttonUpSprite = "map_assaultkeyflag_red";
            node2button.buttonPressedSprite = "map_assaultkeyflag_red";
            node2button.targetObject = gameObject;
            node2button.messageName = "OnMissionClicked";
            node2button.targetScale = 1.1f;
            node2button.scaleTime = 50f / 1000f;
            node2button.pressedWaitTime = 300f / 1000f;
            node2button.PastSelfAsArg = true;
            var node2sprite = node2gameObject.GetComponent<tk2dBaseSprite>();
            node2sprite.pixelPerfectScaleY = node2sprite.pixelPerfectScaleX = 0.5f;
            node2sprite.MakePixelPerfect();
            guildAssaultMapPopupFlagBehavior.FlagNodes.Add(node2gameObject);
        }

        if (compositeBundle.HasObject("map_assaultkeyflag_yellow"))
        {
            // Same setup as the first flag, for slot 3 with the yellow art.
            GameObject node3gameObject = compositeBundle.CreateObject("map_assaultkeyflag_yellow");
            node3gameObject.transform.parent = MapFlagRoot3.transform;
            node3gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            node3gameObject.SetLayerRecursively(MapFlagRoot3.layer);
            node3gameObject.name = MapFlagRoot3.name;

            node3gameObject.AddComponent<tk2dButton>();
            var node3button = node3gameObject.GetComponent<tk2dButton>();
            node3button.buttonDownSprite = "map_assaultkeyflag_yellow";
            node3button.buttonUpSprite = "map_assaultkeyflag_yellow";
            node3button.buttonPressedSprite = "map_assaultkeyflag_yellow";
            node3button.targetObject = gameObject;
            node3button.messageName = "OnMissionClicked";
            node3button.targetScale = 1.1f;
            node3button.scaleTime = 50f / 1000f;
            node3button.pressedWaitTime = 300f / 1000f;
            node3button.PastSelfAsArg = true;
            var node3sprite = node3gameObject.GetComponent<tk2dBaseSprite>();
            node3sprite.pixelPerfectScaleY = node3sprite.pixelPerfectScaleX = 0.5f;
            node3sprite.MakePixelPerfect();
            guildAssaultMapPopupFlagBehavior.FlagNodes.Add(node3gameObject);
        }

        if (compositeBundle.HasObject("map_assaultkeyflag_green"))
        {
            // Same setup as the first flag, for slot 4 with the green art.
            GameObject node4gameObject = compositeBundle.CreateObject("map_assaultkeyflag_green");
            node4gameObject.transform.parent = MapFlagRoot4.transform;
            node4gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            node4gameObject.SetLayerRecursively(MapFlagRoot4.layer);
            node4gameObject.name = MapFlagRoot4.name;

            node4gameObject.AddComponent<tk2dButton>();
            var node4button = node4gameObject.GetComponent<tk2dButton>();
            node4button.buttonDownSprite = "map_assaultkeyflag_green";
            node4button.buttonUpSprite = "map_assaultkeyflag_green";
            node4button.buttonPressedSprite = "map_assaultkeyflag_green";
            node4button.targetObject = gameObject;
            node4button.messageName = "OnMissionClicked";
            node4button.targetScale = 1.1f;
            node4button.scaleTime = 50f / 1000f;
            node4button.pressedWaitTime = 300f / 1000f;
            node4button.PastSelfAsArg = true;
            var node4sprite = node4gameObject.GetComponent<tk2dBaseSprite>();
            node4sprite.pixelPerfectScaleY = node4sprite.pixelPerfectScaleX = 0.5f;
            node4sprite.MakePixelPerfect();
            guildAssaultMapPopupFlagBehavior.FlagNodes.Add(node4gameObject);
        }

        if (compositeBundle.HasObject("assault_map_bg"))
        {
            GameObject backgroundgameObject = compositeBundle.CreateObject("assault_map_bg");
            backgroundgameObject.transform.parent = EventBackgroundRoot.transform;
            backgroundgameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            backgroundgameObject.SetLayerRecursively(EventBackgroundRoot.layer);
        }

        // The key counter icon appears whenever the art exists. A second copy goes on the boss
        // node's key slot only if that key was held at Start.
        if (compositeBundle.HasObject("assault_key_red_s"))
        {
            GameObject key1gameObject = compositeBundle.CreateObject("assault_key_red_s");
            key1gameObject.transform.parent = Key1IconRoot.transform;
            key1gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            key1gameObject.SetLayerRecursively(Key1IconRoot.layer);
            if (hasKey1)
            {
                GameObject bosskey1gameObject = compositeBundle.CreateObject("assault_key_red_s");
                bosskey1gameObject.transform.parent = BossKey1Root.transform;
                bosskey1gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                bosskey1gameObject.SetLayerRecursively(BossKey1Root.layer);
            }
        }
        
        if (compositeBundle.HasObject("assault_key_blue_s"))
        {
            GameObject key2gameObject = compositeBundle.CreateObject("assault_key_blue_s");
            key2gameObject.transform.parent = Key2IconRoot.transform;
            key2gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            key2gameObject.SetLayerRecursively(Key2IconRoot.layer);
            if (hasKey2)
            {
                GameObject bosskey2gameObject = compositeBundle.CreateObject("assault_key_blue_s");
                bosskey2gameObject.transform.parent = BossKey2Root.transform;
                bosskey2gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                bosskey2gameObject.SetLayerRecursively(BossKey2Root.layer);
            }
        }
        
        if (compositeBundle.HasObject("assault_key_green_s"))
        {
            GameObject key3gameObject = compositeBundle.CreateObject("assault_key_green_s");
            key3gameObject.transform.parent = Key3IconRoot.transform;
            key3gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            key3gameObject.SetLayerRecursively(Key3IconRoot.layer);
            if (hasKey3)
            {
                GameObject bosskey3gameObject = compositeBundle.CreateObject("assault_key_green_s");
                bosskey3gameObject.transform.parent = BossKey3Root.transform;
                bosskey3gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                bosskey3gameObject.SetLayerRecursively(BossKey3Root.layer);
            }
        }
        
        if (compositeBundle.HasObject("assault_key_yellow_s"))
        {
            GameObject key4gameObject = compositeBundle.CreateObject("assault_key_yellow_s");
            key4gameObject.transform.parent = Key4IconRoot.transform;
            key4gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            key4gameObject.SetLayerRecursively(Key4IconRoot.layer);
            if (hasKey4)
            {
                GameObject bosskey4gameObject = compositeBundle.CreateObject("assault_key_yellow_s");
                bosskey4gameObject.transform.parent = BossKey4Root.transform;
                bosskey4gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                bosskey4gameObject.SetLayerRecursively(BossKey4Root.layer);
            }
        }
        
        // Boss node art is parented under BossNodeIcon, whose name Start set to the boss map
        // template.
        if (compositeBundle.HasObject("assault_bossmapnode"))
        {
            GameObject bossNodegameObject = compositeBundle.CreateObject("assault_bossmapnode");
            bossNodegameObject.transform.parent = BossNodeIcon.transform;
            bossNodegameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            bossNodegameObject.SetLayerRecursively(BossNodeIcon.layer);
        }

        // Takes the part after the first ':'. For example, "pack:coin" gives "coin". A value with
        // no ':' makes the [1] index throw.
        string currencyIcon = Event.Leaderboard1Icon.Split(new Char[] { ':' })[1];
        if (compositeBundle.HasObject(currencyIcon))
        {
            GameObject currencygameObject = compositeBundle.CreateObject(currencyIcon);
            currencygameObject.transform.parent = CurrencyIconRoot.transform;
            currencygameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            currencygameObject.SetLayerRecursively(CurrencyIconRoot.layer);
            currencygameObject.transform.setLocalScale(.75f);
        }

        // The currency total is set only here, not in Sync, so it is not refreshed while the popup
        // is open.
        setupCurrentCurrency();
    }

    /// <summary>
    /// Creates the popup prefab, parents it to owner and fills guildEventsInterior and EventName
    /// before opening it. Unity runs Start later, so these fields are set by then. An unknown
    /// eventId makes the template lookup chain fail.
    /// </summary>
    public static GuildAssaultMapPopup Open(string eventId, GameObject owner)
    {
        GameObject popup = ServiceLocator.ResourceCache.Create("GuildAssaultMapPopup");
        popup.transform.parent = owner.transform;
        
        GuildAssaultMapPopup display = popup.GetComponent<GuildAssaultMapPopup>();
        display.guildEventsInterior = owner.GetComponent<GuildEventsInterior>();
	    display.EventName = ServiceLocator.EntityTemplates
            .getEntityTemplateByName(eventId)
            .GetComponent<EventsComponent>().LocPrefix;

        ServiceLocator.Popups.OpenPopup(display);
        
        return display;
    }

    /// <summary>
    /// Constant name, the same string Open uses to create the prefab.
    /// </summary>
    public override string PopupName
    {
        get
        {
            return "GuildAssaultMapPopup";
        }
    }

    public void OnEventInfoClicked()
    {
        // Throws if the owner had no GuildEventsInterior when Open ran.
        this.guildEventsInterior.OnEventInfoClicked();
    }

    public void OnCloseClicked()
    {
        this.Close();
    }

    private void setupCurrentCurrency()
    {
        // Unlike the keys, currency is read from the player's own resources, not the guild's.
        double currentCurrency = GameState.Player.GetResourceValue(Event.EventCurrencyId);
        TotalCurrencyText.text = currentCurrency.ToString();
        TotalCurrencyText.Commit();     
    }
}
