/*
 * Shows a message-of-the-day popup built from GameState.MOTDV2Matrix, whose "Platforms" map is
 * keyed by platform name and then by entry id. Start keeps the entries active at open time, sorts
 * them newest start first, and spawns one MOTDButton per entry in a horizontal scroll strip. It
 * clicks the first button, and selecting an entry leads to SetupEntry, which fills the title,
 * body, date, splash texts, action buttons and timer. Banners are downloaded by the SetupBanner
 * coroutine, cached by id, and drawn only while their entry is the active button.
 * CheckForForceOpenMOTD is a static check that decides whether the popup should open on its own,
 * and it also prunes the seen-id list in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MOTDPopupBehavior : PopupBehavior
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh ExpandedTitleText;
	public tk2dTextMesh BodyText;
	public tk2dTextMesh ExpandedBodyRightText;
	public tk2dTextMesh ExpandedBodyLeftText;
	public tk2dTextMesh ActionButtonLabel;
	public tk2dTextMesh ExpandedActionButtonLabel;

	public GameObject ScrollPanelContainer;
	public GameObject ScrollPanelAnchor;
	public GameObject TopScrollMask;
	public GameObject BottomScrollMask;
	public GameObject BottomScrollAlpha;

	public tk2dTextMesh DateText;
	public tk2dTextMesh TimerText;

	/// <summary>
	/// Holds the shown entry's body after its escape sequences are turned into real characters.
	/// </summary>
	public string OriginalBody;

	public tk2dUIScrollableArea ScrollPanel;

	public GameObject MainBodyContainer;
	public GameObject ExpandedBodyContainer;

	public GameObject ActionButton;
	public GameObject SplashText1GO;
	public GameObject SplashText2GO;
	
	public GameObject ExpandedActionButton;
	public GameObject CloseButton;
	public GameObject ReadMoreButton;

	public GameObject IconContainer;
	public GameObject TextBacking;

	public MOTDButton ActiveButton;

	/// <summary>
	/// Downloaded banner textures by entry id. SetupEntry treats a missing key or a null texture as
	/// not loaded and starts a download.
	/// </summary>
	private Dictionary<string, Texture> BannerMapping = new Dictionary<string, Texture>();
	/// <summary>
	/// Button pitch is ButtonWidth + PaddingRight = 159 units.
	/// </summary>
	private const float ButtonWidth = 150;
	private const float PaddingRight = 9;
	/// <summary>
	/// Used as the scroll anchor's y position when the entry shows no timer.
	/// </summary>
	private const float MaxTextHeight = 215f;

	/// <summary>
	/// Server time in milliseconds when the popup started. Entries must end at or after this time,
	/// in seconds, so an entry that expires while the popup is open stays listed and selectable.
	/// </summary>
	private double openTime;
	/// <summary>
	/// Time in seconds: negative shows the "ended" text, zero hides the timer, and a positive value
	/// is the end time the countdown runs to.
	/// </summary>
	private double motdEndTime;
	private string platform;
	/// <summary>
	/// Extra argument for the current entry's action, such as a shop page name or a URL.
	/// </summary>
	private string actionParam;
	private string currentMotdID;
	/// <summary>
	/// Time.time value after which the timer text is next refreshed.
	/// </summary>
	private double lastUpdate;

	private void Start()
	{
		if (this != null)
		{
			this.openTime = ServiceLocator.time.projectedServerTimeInMilliseconds;
			// Stores the open time in whole seconds. CheckForForceOpenMOTD only force-opens for
			// entries that start after this value.
			PlayerPrefs.SetInt("MOTD_LAST_SEEN", (int) (this.openTime / 1000));
			PlayerPrefs.Save();
		
			this.platform = Application.platform.ToString();

			// Editor runs read the iPhone entries.
			if (this.platform ==  RuntimePlatform.WindowsEditor.ToString() || this.platform == RuntimePlatform.OSXEditor.ToString())
			{
				this.platform = RuntimePlatform.IPhonePlayer.ToString();
			}

			if (this.platform == RuntimePlatform.Android.ToString() && ServiceLocator.MainGame.IsKindle)
			{
				this.platform = "Android";
			}

			// Sets each button's x position: button n sits at n*159-350, so the third button (n=2)
			// is at x=-32.
			int numAdded = 0;
			if (GameState.MOTDV2Matrix != null)
			{
				Dictionary<string, object> platforms = GameState.MOTDV2Matrix["Platforms"] as Dictionary<string, object>;
				Dictionary<string, object> entries = new Dictionary<string, object>();

				// A platform with no entries leaves the dictionary empty, so no buttons are made.
				if (platforms.ContainsKey(this.platform))
				{
					entries = platforms[this.platform] as Dictionary<string, object>;
				}

				List<Dictionary<string, object>> entriesToAdd = new List<Dictionary<string, object>>();
				foreach (var pair in entries)
				{
					if (pair.Value != null)
					{
						var entry = pair.Value as Dictionary<string, object>;
						// Writes the id into the matrix's own entry dictionary, so later readers
						// of GameState.MOTDV2Matrix see it too.
						entry["id"] = pair.Key;
						// Keeps entries whose startTime is at or before now and whose endTime is
						// at or after the open time, both in seconds. Entries without an endTime
						// are dropped.
						if (entry.ContainsKey("endTime") && Convert.ToInt32(entry["endTime"]) >= this.openTime / 1000 &&
						    Convert.ToInt32(entry["startTime"]) <= ServiceLocator.time.projectedServerTimeInMilliseconds / 1000)
						{
							entriesToAdd.Add(entry);
						}
					}

				}

				// Orders entries newest start first.
				entriesToAdd.Sort(CompareEntriesByTime);

				// Comma-separated ids the player has already viewed.
				string motdViewedString = PlayerPrefs.GetString("MOTD_SEEN_CSV", string.Empty);

				foreach (var entry in entriesToAdd)
				{
					GameObject motdButtonGO = ServiceLocator.ResourceCache.Create("MOTDButton");
					motdButtonGO.transform.parent = this.ScrollPanel.contentContainer.transform;
					motdButtonGO.transform.localPosition = new Vector3( numAdded * (ButtonWidth + PaddingRight) - 350, -150, 0 );
					tk2dUIItem parentComponent = motdButtonGO.AddComponent<tk2dUIItem>();
					parentComponent.ManuallySetParent( this.ScrollPanel.gameObject.GetComponent<tk2dUIItem>() );

					// The fourth argument is true when the id is not in the seen list. Putting
					// commas around both sides keeps id "1" from matching inside "12".
					motdButtonGO.GetComponent<MOTDButton>().Setup(
						entry["asset"].ToString(), entry["promo"].ToString(),  entry["id"].ToString(), !("," + motdViewedString + ",").Contains("," + entry["id"].ToString() + ","), this);
					motdButtonGO.SetActive(true);
					++numAdded;

					// While no button is active, the entry is counted and its button is clicked so
					// it becomes the shown entry. Otherwise only its banner download starts.
					if (ActiveButton == null)
					{
						ServiceLocator.Stats.Count("PopUp.MOTD." + entry["id"].ToString());
						motdButtonGO.GetComponent<MOTDButton>().OnClick();

					}
					else
					{
						StartCoroutine(SetupBanner(entry["asset"].ToString(), entry["id"].ToString()));
					}
				}

				// The content length is 1.25 times the strip width. For example, 4 entries give
				// 4*159 = 636, so the content length is 795.
				var width = entriesToAdd.Count * (ButtonWidth + PaddingRight);
				// Centres a 960-wide layout on the screen horizontally.
				this.ScrollPanel.transform.localPosition = new Vector3((GameConstants.SCREEN_WIDTH - 960) / 2f, 0);
				this.ScrollPanel.ContentLength = width * 1.25f;
				this.ScrollPanel.VisibleAreaLength = 445;
			}
		}
	}

	// Called every frame by Unity
	private void Update()
	{
		// Limits timer refreshes to about once per second of Time.time.
		if (Time.time > this.lastUpdate)
		{
			this.lastUpdate = Time.time + 1f;
			this.UpdateTimer();
		}
	}

	/// <summary>
	/// Draws one of three timer states from motdEndTime. In the positive state, the remaining
	/// seconds are motdEndTime minus gameTime/1000, passed to Util.FormatTime.
	/// </summary>
	private void UpdateTimer()
	{
		if (this.motdEndTime < 0)
		{
			this.TimerText.gameObject.SetActive(true);
			this.TimerText.text = HB.Loc("motd_ended");
			this.TimerText.Commit();
		}
		else if (this.motdEndTime == 0)
		{
			this.TimerText.gameObject.SetActive(false);

		}
		else if (this.motdEndTime > 0)
		{
			this.TimerText.gameObject.SetActive(true);
			this.TimerText.text = Util.FormatTime(this.motdEndTime - (ServiceLocator.time.gameTime / 1000), true, false);
			this.TimerText.Commit();
		}
	}

	public void ShowExpandedView()
	{
		MainBodyContainer.SetActive(false);
		ExpandedBodyContainer.SetActive(true);
	}

	public void HideExpandedView()
	{
		MainBodyContainer.SetActive(true);
		ExpandedBodyContainer.SetActive(false);
	}

	/// <summary>
	/// Finds the entry with this id on the current platform and checks the same time window as
	/// Start. If the entry fails the check, the fields keep whatever the previous entry set.
	/// Otherwise the whole view is rebuilt for this entry, starting from the collapsed main view.
	/// </summary>
	public void SetupEntry(string id)
	{
		this.HideExpandedView();
		var platforms = GameState.MOTDV2Matrix["Platforms"] as Dictionary<string, object>;
		var platformDict = platforms[this.platform] as Dictionary<string, object>;
		foreach (var entry in platformDict)
		{
			if (entry.Key == id)
			{

				var entryDict = entry.Value as Dictionary<string, object>;

				if (entryDict.ContainsKey("endTime") && Convert.ToInt32(entryDict["endTime"]) >= this.openTime / 1000 &&
					Convert.ToInt32(entryDict["startTime"]) <= ServiceLocator.time.projectedServerTimeInMilliseconds / 1000)
				{
					this.currentMotdID = id;
					// Cached banner: the old sprite is cleared, the new texture is assigned, and
					// the sprite is rebuilt at tk2d camera size while the container is hidden.
					if (BannerMapping.ContainsKey(id) && BannerMapping[id] != null)
					{
						IconContainer.SetActive(false);

						if (IconContainer.GetComponent<tk2dSpriteFromTexture>().texture != null)
						{
							IconContainer.GetComponent<tk2dSpriteFromTexture>().Clear();
						}

						IconContainer.GetComponent<tk2dSpriteFromTexture>().texture = BannerMapping[id];
						IconContainer.GetComponent<tk2dSpriteFromTexture>().spriteCollectionSize =
							tk2dSpriteCollectionSize.ForTk2dCamera();
						IconContainer.GetComponent<tk2dSpriteFromTexture>().ForceBuild();
						IconContainer.SetActive(true);
					}
					else
					{
						// The icon stays hidden until SetupBanner applies the downloaded texture.
						IconContainer.SetActive(false);
						StartCoroutine(SetupBanner(entryDict["asset"].ToString(), id));
					}

					ServiceLocator.Stats.Count("PopUp.MOTD." + id);

					// startTime is in seconds since the Unix epoch. It is shown as a local long
					// date.
					var date = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
					date = date.AddSeconds(Convert.ToInt32(entryDict["startTime"])).ToLocalTime();
					DateText.text = date.ToLongDateString();
					DateText.Commit();

					// The action string becomes the message name of both the main and the expanded
					// button. It also forms the localisation key "motd_action_" + action for their
					// labels.
					if (entryDict.ContainsKey("action") && entryDict["action"] != null && !String.IsNullOrEmpty(entryDict["action"].ToString()))
					{
						ActionButton.SetActive(true);
						ActionButton.GetComponent<tk2dButton>().messageName = entryDict["action"].ToString();
						ActionButtonLabel.text = HB.Loc("motd_action_" + entryDict["action"].ToString());
						ActionButtonLabel.Commit();

						ExpandedActionButton.SetActive(true);
						ExpandedActionButton.GetComponent<tk2dButton>().messageName = entryDict["action"].ToString();
						ExpandedActionButtonLabel.text = HB.Loc("motd_action_" + entryDict["action"].ToString());
						ExpandedActionButtonLabel.Commit();

						// When the entry has no actionParam, it is reset to null so the previous
						// entry's value is not reused.
						if (entryDict.ContainsKey("actionParam") && entryDict["actionParam"] != null)
						{
							this.actionParam = entryDict["actionParam"].ToString();
						}
						else
						{
							this.actionParam = null;
						}
					}
					else
					{
						ActionButton.SetActive(false);
						ExpandedActionButton.SetActive(false);
					}

					// A splash text is shown only when its key exists and holds a non-empty
					// string. Its colours are parsed by ColorUtil.FromRGBString, and its font name
					// gets "-Font" appended, so "Bold" becomes "Bold-Font".
					if (entryDict.ContainsKey("splashText1")) {
						string splash1String = entryDict["splashText1"] as string;
						if (!string.IsNullOrEmpty(splash1String))
						{
							string splash1Color1String = entryDict["splashText1Color1"] as string;
							string splash1Color2String = entryDict["splashText1Color2"] as string;
							string splash1FontString = entryDict["splashText1Font"] as string;

							SplashText1GO.SetActive(true);

							SplashText1GO.GetComponent<tk2dTextMesh>().Init();
							SplashText1GO.GetComponent<tk2dTextMesh>().text = splash1String;
							SplashText1GO.GetComponent<tk2dTextMesh>().color = ColorUtil.FromRGBString(splash1Color1String);
							SplashText1GO.GetComponent<tk2dTextMesh>().color2 = ColorUtil.FromRGBString(splash1Color2String);
							SplashText1GO.GetComponent<tk2dTextMesh>().FontName = splash1FontString + "-Font";
							SplashText1GO.GetComponent<tk2dTextMesh>().Commit();
						}
						else
						{
							SplashText1GO.SetActive(false);
						}
					}
					else
					{
						SplashText1GO.SetActive(false);
					}

					if (entryDict.ContainsKey("splashText2")) {
						string splashString = entryDict["splashText2"] as string;
						if (!string.IsNullOrEmpty(splashString))
						{
							string splashColor1String = entryDict["splashText2Color1"] as string;
							string splashColor2String = entryDict["splashText2Color2"] as string;
							string splashFontString = entryDict["splashText2Font"] as string;

							SplashText2GO.SetActive(true);

							SplashText2GO.GetComponent<tk2dTextMesh>().Init();
							SplashText2GO.GetComponent<tk2dTextMesh>().text = splashString;
							SplashText2GO.GetComponent<tk2dTextMesh>().color = ColorUtil.FromRGBString(splashColor1String);
							SplashText2GO.GetComponent<tk2dTextMesh>().color2 = ColorUtil.FromRGBString(splashColor2String);
							SplashText2GO.GetComponent<tk2dTextMesh>().FontName = splashFontString + "-Font";
							SplashText2GO.GetComponent<tk2dTextMesh>().Commit();
						}
						else
						{
							SplashText2GO.SetActive(false);
						}
					}
					else
					{
						SplashText2GO.SetActive(false);
					}

					ReadMoreButton.SetActive(false);

					// The body holds escape sequences as literal backslash pairs, and these become
					// real characters; for example the two characters \n become a newline.
					string body = entryDict["body"].ToString();
					body = body.Replace("\\n", "\n");
					body = body.Replace("\\t", "\t");
					body = body.Replace("\\r", "\r");
					body = body.Replace("\\'", "'");

					// An empty body also hides the text backing.
					if (body == string.Empty)
					{
						TextBacking.SetActive( false );
					}
					else
					{
						TextBacking.SetActive( true );
					}

					this.OriginalBody = body;
					this.BodyText.text = body;
					this.BodyText.Commit();
					// The scroll content is the printed text height plus 100 units.
					this.ScrollPanelContainer.GetComponent<tk2dUIScrollableArea>().ContentLength = 100 + this.BodyText.gameObject.GetComponent<tk2dTextMesh>().printedSize.y;

					// Every entry starts with no timer and a 252-unit viewport.
					this.motdEndTime = 0;
					float viewPortHeight = 252.0F;

					// showTime moves the scroll anchor and the top mask down to make room for the
					// timer, and shrinks the viewport to 242.
					if (entryDict.ContainsKey("showTime") && Convert.ToBoolean(entryDict["showTime"]))
					{
						this.motdEndTime = Convert.ToInt32(entryDict["endTime"]);
						this.ScrollPanelAnchor.transform.localPosition = new Vector3(10, 208f, 0);
						this.TopScrollMask.transform.localPosition = new Vector3(0, 474f, -100);
						viewPortHeight = 242.0F;
					}
					else
					{
						this.TopScrollMask.transform.localPosition = new Vector3(0, 491f, -100);
						this.ScrollPanelAnchor.transform.localPosition = new Vector3( 10, MaxTextHeight, 0 );
					}

					// Shows the bottom fade when the text overflows the viewport. For example, a
					// printed height of 250 shows it when there is a timer (242) but not without
					// one (252).
					if (this.BodyText.gameObject.GetComponent<tk2dTextMesh>().printedSize.y > viewPortHeight)					
					{
						BottomScrollAlpha.SetActive( true );
					}
					else 
					{
						BottomScrollAlpha.SetActive( false );
					}


					// For event entries, the timer follows the player's active events. Each event
					// overwrites motdEndTime, so the last event in the list decides: status "over"
					// gives -1, and any other status gives the event's end time divided by 1000.
					if (entryDict.ContainsKey("action") && entryDict["action"].ToString() == "ShowEventInfo")
					{
						var motdEvents = GameState.Player.GetActiveEvents();

						foreach (var eventId in motdEvents)
						{
							if ((GameState.Player.Events[eventId]["status"] as string) == "over")
							{
								this.motdEndTime = -1;
							}
							else
							{
								var eventTimes = ServiceLocator.EventsManager.GetCurrentEventTimes(eventId);
								this.motdEndTime = eventTimes["End"] / 1000;
							}
						}
					}

					// Refreshes the timer right away instead of waiting for the next timed Update.
					this.UpdateTimer();

					this.TitleText.text = entryDict["title"].ToString();
					this.TitleText.Commit();

					this.ExpandedTitleText.text = entryDict["title"].ToString();
					this.ExpandedTitleText.Commit();

					break;
				}
			}
		}
	}

	/// <summary>
	/// Downloads the banner for the current language and asset and caches it under the id. The
	/// texture is applied only if the active button still shows this id, so a download that
	/// finishes for another entry only fills the cache.
	/// </summary>
	private IEnumerator SetupBanner(string asset, string id)
	{
		WWW www = new WWW(GameConstants.BASE_STATIC_URL + "assets/motdV2/" + Language.CurrentLanguage().ToString() + "/" + asset + "/banner.png");
		yield return www;
		BannerMapping[id] = www.texture;
		if (ActiveButton.MOTDId == id)
		{
			IconContainer.SetActive(false);

			if (IconContainer.GetComponent<tk2dSpriteFromTexture>().texture != null) {
				IconContainer.GetComponent<tk2dSpriteFromTexture>().Clear();
			}

			IconContainer.GetComponent<tk2dSpriteFromTexture>().texture = BannerMapping[id];
			IconContainer.GetComponent<tk2dSpriteFromTexture>().spriteCollectionSize =
				tk2dSpriteCollectionSize.ForTk2dCamera();
			IconContainer.GetComponent<tk2dSpriteFromTexture>().ForceBuild();
			IconContainer.SetActive(true);
		}
	}

	/// <summary>
	/// Sorts by startTime, descending. For example, start 200 against 100 returns -1, so 200 comes
	/// first. List.Sort is not stable, so entries with equal start times can end up in any order.
	/// </summary>
	public static int CompareEntriesByTime(Dictionary<string, object> a, Dictionary<string, object> b)
	{
		var aStart = Convert.ToInt32(a["startTime"]);
		var bStart = Convert.ToInt32(b["startTime"]);
		if (aStart > bStart) return -1;
		else if (bStart > aStart) return 1;
		return 0;
	}

	/// <summary>
	/// Closes the popup, then opens the hero details popup for the deck's commander, wrapped in a
	/// new Slot.
	/// </summary>
	public void ShowCommanderHDP()
	{
		this.OnCloseClicked();
		ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".HDP");

		GameObject heroDetailsPopup = ServiceLocator.ResourceCache.Create("HeroDetailsPopup");
		heroDetailsPopup.GetComponent<tk2dCameraAnchor>().tk2dCamera = ServiceLocator.HUDCamera;
		HeroDetailsPopup hdp = heroDetailsPopup.GetComponent<HeroDetailsPopup>();
		Slot slot = new Slot();

		slot.EntityInstance = GameState.Deck.Commander;
		slot.Animation = GameState.Deck.Commander.GetAnimation();
		
		hdp.actor = slot;
		ServiceLocator.Popups.OpenPopup(hdp);

		hdp.startAnimation();
	}

	public void OpenCardPack()
	{
		// The work runs in the callback given to the loading screen. When the shop exits, it sends
		// "GoHome" to this game object.
		ServiceLocator.LoadingScreen.BeginShow(() =>
		{
			this.OnCloseClicked();
			ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".ShopHeroes");
			ShopPopup shopPopup = ShopPopup.Open("Heroes");
			shopPopup.ExitMessage = "GoHome";
			shopPopup.ExitTarget = this.gameObject;
		});
	}

	public void OpenShopPage()
	{
		ServiceLocator.LoadingScreen.BeginShow(() =>
		{
			this.OnCloseClicked();
			ShopPopup shopPopup = null;
			// With no actionParam, the default shop page opens. Otherwise actionParam names the
			// page and is added to the stat key.
			if (String.IsNullOrEmpty(this.actionParam))
			{
				ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".Shop");
				shopPopup = ShopPopup.Open();
			}
			else
			{
				ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".Shop" + actionParam);
				shopPopup = ShopPopup.Open(actionParam);
			}

			shopPopup.ExitMessage = "GoHome";
			shopPopup.ExitTarget = this.gameObject;
		});

	}

	/// <summary>
	/// Opens actionParam as a URL. Only the stat key depends on GameConstants.IS_KINDLE.
	/// </summary>
	public void CrossPromo()
	{
		this.OnCloseClicked();


		if (GameConstants.IS_KINDLE)
		{
			ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".xpromo.kindle." + actionParam);
			Application.OpenURL(this.actionParam);
		}
		else
		{
			ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".xpromo.android." + actionParam);
			Application.OpenURL(this.actionParam);
		}
	}

	public override void HandleEscapeIntent()
	{
		this.OnCloseClicked();
	}

	/// <summary>
	/// Acts only in the town scene. In any other scene the popup simply closes.
	/// </summary>
	public void OpenResearch()
	{
		this.OnCloseClicked();

		var scene = ServiceLocator.SceneManager.getActiveScene();
		if (scene is TownScene)
		{
			ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".Research");
			((scene as TownScene).TownElements).GetComponent<TownElementsBehavior>().OpenResearch();
		}
	}

	public void OpenWorldMap()
	{
		this.OnCloseClicked();

		var scene = ServiceLocator.SceneManager.getActiveScene();
		if (scene is TownScene)
		{
			ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".WorldMap");

			((scene as TownScene).TownElements).GetComponent<TownElementsBehavior>().OnWorldMapClicked(null);
		}
	}

	/// <summary>
	/// Looks only at the first active event, and opens the guild view only when that event's type
	/// is "guild".
	/// </summary>
	public void ShowEventInfo()
	{
		this.OnCloseClicked();

		var scene = ServiceLocator.SceneManager.getActiveScene();
		if (scene is TownScene)
		{
			var motdEvents = GameState.Player.GetActiveEvents();
			if (motdEvents.Count > 0)
			{
				ServiceLocator.Stats.Count("PopUp.MOTD." + currentMotdID + ".EventInfo");

				var eventId = motdEvents[0];

				//Lets show event info. Need to know if it's GVG or not.

				var eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId);
				if (eventTemplate.GetComponent<EventsComponent>().EventType == "guild")
				{
					GuildManagementPopup.ViewForGuildEvent(false);
				}
			}
		}
	}

	/// <summary>
	/// Deselects the previous button before storing the new one. Passing the button that is already
	/// active deselects it and then stores it again.
	/// </summary>
	public void SetActiveButton(MOTDButton button)
	{
		if (this.ActiveButton != null)
		{
			this.ActiveButton.Deselect();
		}
		this.ActiveButton = button;
		
	}

	/// <summary>
	/// After closing, the feature tab menu, if one exists, re-checks its MOTD button.
	/// </summary>
	public void OnCloseClicked()
	{
		Close();

		var scene = ServiceLocator.SceneManager.getActiveScene();

		if (ServiceLocator.FeatureTabMenuManager.FeatureTabMenu != null)
		{
			ServiceLocator.FeatureTabMenuManager.FeatureTabMenu.CheckForMOTDButton();
		}
	}

	/// <summary>
	/// Creates the popup from the resource cache, registers it with the popup manager and counts
	/// the open.
	/// </summary>
	public static MOTDPopupBehavior Open() {
        GameObject motdPopup = ServiceLocator.ResourceCache.Create("MOTDPopup");
        MOTDPopupBehavior motdScript = motdPopup.GetComponent<MOTDPopupBehavior>();
        
        ServiceLocator.Popups.OpenPopup(motdScript);
        ServiceLocator.Stats.Count("PopUp.MOTD");

        return motdScript;
    }

	// This method is overridden, because we want to block parent class from showing stuff.
	public override void Show()
	{
		
	}

	#region Core

	/// <summary>
	/// Returns true when some active entry has forceOpen set, started after lastSeenTime, and the
	/// commander meets the minimum level. While FTUE_LOADED_IN_SESSION is false and at least 2
	/// hours have passed since the last nag, lastSeenTime is reset to 0. For example, a nag at 1000
	/// s and a current time of 8200 s give 7200/3600 = 2 hours, so any forced entry counts again.
	/// </summary>
	public static bool CheckForForceOpenMOTD()
	{
		var platform = Application.platform.ToString();
		var currentMotdIds = new List<string>();
		string motdViewedString = PlayerPrefs.GetString("MOTD_SEEN_CSV", string.Empty);
		
		if (platform == RuntimePlatform.WindowsEditor.ToString() || platform == RuntimePlatform.OSXEditor.ToString())
		{
			platform = RuntimePlatform.IPhonePlayer.ToString();
		}

		if (platform == RuntimePlatform.Android.ToString() && ServiceLocator.MainGame.IsKindle)
		{
			platform = "Android";
		}

		var lastSeenTime = PlayerPrefs.GetInt("MOTD_LAST_SEEN", 0);

		if (GameConstants.FTUE_LOADED_IN_SESSION == false)
		{
			var lastMotdNagTime = GameState.Player.GetFlagValue("LAST_MOTD_NAG_TIME", 0);

			var timeNowInSeconds = ServiceLocator.time.projectedServerTimeInMilliseconds / 1000;
			var timeSinceLastNagInSeconds = timeNowInSeconds - lastMotdNagTime;
			var timeSinceLastNagInHours = timeSinceLastNagInSeconds / (60 * 60);

			if (timeSinceLastNagInHours >= 2)
			{
				lastSeenTime = 0;
			}
		}
		
		var show = false;

		if (GameState.MOTDV2Matrix != null)
		{
			var platforms = GameState.MOTDV2Matrix["Platforms"] as Dictionary<string, object>;
			var entries = new Dictionary<string, object>();

			if (platforms.ContainsKey(platform))
			{
				entries = platforms[platform] as Dictionary<string, object>;
			}

			foreach (var pair in entries)
			{
				if (pair.Value != null)
				{
					var entry = pair.Value as Dictionary<string, object>;
					entry["id"] = pair.Key;

					// The window here is checked against the current time, not a popup open time.
					if (entry.ContainsKey("endTime") && Convert.ToInt32(entry["endTime"]) >= ServiceLocator.time.projectedServerTimeInMilliseconds / 1000 &&
					    Convert.ToInt32(entry["startTime"]) <= ServiceLocator.time.projectedServerTimeInMilliseconds / 1000)
					{
						if (Convert.ToInt32(entry["startTime"]) > lastSeenTime && Convert.ToBoolean(entry["forceOpen"]) && GameState.Deck.CommanderLevel >= GameConstants.APP_REVIEW_PROMPT_MIN_LEVEL)
						{
							show = true;
						}

						// Only seen ids whose entries are still active are kept, so the saved list
						// drops expired entries.
						if (("," + motdViewedString + ",").Contains("," + pair.Key + ","))
						{
							currentMotdIds.Add(pair.Key);
						}

                    }
				}

			}

			PlayerPrefs.SetString("MOTD_SEEN_CSV", String.Join(",", currentMotdIds.ToArray()));
			PlayerPrefs.Save();

			if (show)
			{
			    // Setting this flag skips the 2-hour reset for the rest of the session. The nag
			    // time is stored in seconds for the next check.
			    GameConstants.FTUE_LOADED_IN_SESSION = true; // abusing FLAG
				GameState.Player.setFlag("LAST_MOTD_NAG_TIME", (int)(ServiceLocator.time.projectedServerTimeInMilliseconds / 1000));
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Tearing the popup down destroys its whole game object.
	/// </summary>
	public override void CleanUp()
	{
		
		UnityEngine.Object.Destroy(this.gameObject);
	}

	public override string PopupName
	{
		get
		{
			return "MOTDPopup";
		}
	}

	#endregion
}
