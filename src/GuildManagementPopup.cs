/*
 * A Unity popup that shows one guild: its name, level, description, member count, banner, relics
 * and aether totals, a sorted member roster and, for the player's own guild, pending join requests
 * and extra tabs. Static Open methods create the popup and set GuildToShow, GuildId or
 * GuildNameToLoad. Start then either renders GuildToShow directly or queues a load or search
 * transaction, and that transaction's callback calls RenderGuildDetails. RenderGuildDetails lays
 * out the roster and invites and applies any TabToOpen. Member and invite actions open a waiting
 * screen, call the Guild object, and rebuild the affected list after the screen closes. Closing
 * goes through OnCloseClicked or PostJoinClose, and CleanUp sends the optional exit message and
 * refreshes the town banner before destroying the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuildManagementPopup : PopupBehavior
{
	/// <summary>
	/// Name of the shown view. It should hold one of the view constants below or RAIDS, since
	/// SwitchView toggles containers only for the three literal case labels.
	/// </summary>
	public string CurrentView = VIEW_DETAILS;

	public GameObject GuildDetailsContainerGO;

	public GameObject GuildDetailsButton;

	public GameObject PendingInvitesContainerGO;

	public GameObject PendingInvitesButton;

	public GameObject PendingInvitesTextGO;

	public GameObject PendingInviteTitleTextGO;

	public GameObject PendingInviteEmptyTextGO;

	public GameObject EventsContainerGO;

	public GameObject EditButtonGO;

	public GameObject EventsButton;

	public GameObject TabContainerGO;

	public GameObject TitleTextGO;

	public GameObject GuildDetailsPresentGO;

	public GameObject GuildDetailsLoadingGO;

	public GameObject GuildNameTextGO;

	public GameObject GuildLevelTextGO;

	public GameObject MemberCountTextGO;

	public GameObject MemberCountText2GO;

	public GameObject GuildDescriptionGO;

	public GameObject YourRoleTextGO;

	public GameObject JoinButtonLabelGO;

	public GameObject QuitGuildGO;

	public GameObject ScrollPanelGO;

	public tk2dUIScrollableArea ScrollPanel;

	public GameObject PendingInviteScrollPanelGO;

	public tk2dUIScrollableArea PendingInviteScrollPanel;

	/// <summary>
	/// The guild being displayed. When it is set before Start, it is rendered at once and no load
	/// happens. RenderGuildDetails also assigns it, and every member and invite action works on it.
	/// </summary>
	public Guild GuildToShow;

	/// <summary>
	/// Together with AssignGuildOnLoaded, makes RenderGuildDetails show the guild-created alert; on
	/// its own it has no effect.
	/// </summary>
	public bool Created;

	/// <summary>
	/// When true, RenderGuildDetails makes the rendered guild the player's guild and joins its
	/// real-time chat channel.
	/// </summary>
	public bool AssignGuildOnLoaded;

	/// <summary>
	/// Guild to load by ID in Start when GuildToShow is null. RefreshGuild also uses it, and so
	/// does OnCloseClicked's check while no guild is loaded.
	/// </summary>
	public string GuildId;

	public GameObject JoinButtonGO;

	/// <summary>
	/// Number of roster rows last laid out; recalcScrollArea turns it into the scroll content
	/// length.
	/// </summary>
	public int entryCount;

	/// <summary>
	/// Number of invite rows last laid out; recalcPendingInviteScrollArea turns it into the invite
	/// scroll length.
	/// </summary>
	public int pendingInviteEntryCount;

	/// <summary>
	/// Guild name to search for in Start, used only when both GuildToShow and GuildId are null.
	/// </summary>
	public string GuildNameToLoad;

	/// <summary>
	/// Invite rows currently built; LayoutPendingInvites destroys these before building new ones.
	/// </summary>
	public List<PendingInviteEntry> RenderedInvites;

	/// <summary>
	/// Set at the start of RenderGuildDetails. DisplayBannerFromBundle reads its Herald, and
	/// OpenToGuildTab treats a non-null value as the guild already being shown.
	/// </summary>
	public Guild LinkedGuild;

	/// <summary>
	/// Method name sent to ExitTarget from CleanUp; nothing is sent unless both ExitMessage and
	/// ExitTarget are set.
	/// </summary>
	public string ExitMessage;

	public GameObject ExitTarget;

	public tk2dTextMesh LoadingText;

	public tk2dTextMesh DetailsEditText;

	public tk2dTextMesh DetailsGuildDescriptionText;

	public tk2dTextMesh DetailsLeaveText;

	public tk2dTextMesh DetailsYourRoleText;

	public tk2dTextMesh PendingInvitesText;

	public tk2dTextMesh PendingInvitesEmptyDescriptionText;

	public tk2dTextMesh EventsText;

	public tk2dTextMesh OverviewText;

	public tk2dTextMesh PendingText;

	/// <summary>
	/// Both row heights are 75 units and are used for row spacing and scroll length alike.
	/// </summary>
	private const float PENDING_INVITE_MEMBER_HEIGHT = 75f;

	private const float MEMBER_ENTRY_HEIGHT = 75f;

	/// <summary>
	/// Bundle holding the GuildBanner_ prefabs that DisplayBannerFromBundle creates.
	/// </summary>
	private string BANNER_BUNDLE = "Guilds-Banners";

	/// <summary>
	/// SwitchView's switch compares literal strings, so these three values must stay equal to its
	/// case labels.
	/// </summary>
	private const string VIEW_DETAILS = "Details";

	private const string VIEW_PENDING = "Pending";

	private const string VIEW_EVENTS = "Events";

	/// <summary>
	/// Roster rows currently built. MemberFlipped and FlipAllCards walk this list, and
	/// LayoutMembers replaces it.
	/// </summary>
	public List<GuildMemberEntry> RosterMembers = new List<GuildMemberEntry>();

	/// <summary>
	/// Public, unlike the other view names; ShowTab builds RaidTab the first time this view is
	/// asked for.
	/// </summary>
	public const string RAIDS = "Raids";

	private const string VIEW_RELICS = "Relics";

	/// <summary>
	/// NonSerialized keeps Unity from storing these tabs with the popup, so each new popup starts
	/// without them and ShowTab builds them on demand.
	/// </summary>
	[NonSerialized]
	public GuildRaidInterior RaidTab;

	[NonSerialized]
	public GuildRelicsInterior RelicsTab;

	/// <summary>
	/// Loaded once, before the first raid tab is built, and then kept for the popup's life.
	/// </summary>
	public CompositeBundle EventGeneralBundle;

	/// <summary>
	/// When true, the next switch to the relics view destroys and rebuilds RelicsTab; ShowTab
	/// clears the flag.
	/// </summary>
	public bool forceRefresh;

	/// <summary>
	/// View to switch to once the guild is rendered. RenderGuildDetails switches to it and then
	/// clears it, so it applies only once.
	/// </summary>
	public string TabToOpen;

	public tk2dTextMesh RelicsOverviewText;

	public tk2dTextMesh AetherOverviewText;

	/// <summary>
	/// Sets the fixed labels, shows the popup and fires the Guild scene-open trigger actions. It
	/// then picks a data source in priority order: GuildToShow renders at once; otherwise GuildId
	/// queues a GuildLoadTransaction; otherwise GuildNameToLoad queues a GuildSearchTransaction.
	/// With none of them, the popup logs a warning and closes. The two queued paths show the
	/// loading container and a generic title until their callback renders the guild.
	/// </summary>
	public void Start()
	{
		LoadingText.text = HB.Loc("guildpopup_management_loading");
		LoadingText.Commit();
		DetailsEditText.text = HB.Loc("guildpopup_management_detailsedit");
		DetailsEditText.Commit();
		DetailsGuildDescriptionText.text = HB.Loc("guildpopup_management_detailsguilddescription");
		DetailsGuildDescriptionText.Commit();
		DetailsLeaveText.text = HB.Loc("guildpopup_management_detailsasktoleave");
		DetailsLeaveText.Commit();
		PendingInvitesText.text = HB.Loc("guildpopup_management_pendinginvites");
		PendingInvitesText.Commit();
		PendingInvitesEmptyDescriptionText.text = HB.Loc("guildpopup_management_pendinginvitesemptydescription");
		PendingInvitesEmptyDescriptionText.Commit();
		EventsText.text = HB.Loc("guildpopup_management_eventstext");
		EventsText.Commit();
		OverviewText.text = HB.Loc("guildpopup_management_overviewtext");
		OverviewText.Commit();
		PendingText.text = HB.Loc("guildpopup_management_pendinglabel");
		PendingText.Commit();
		// The scroll panels must be fetched before any layout, since LayoutMembers and
		// LayoutPendingInvites parent rows under their content containers.
		ScrollPanel = ScrollPanelGO.GetComponent<tk2dUIScrollableArea>();
		PendingInviteScrollPanel = PendingInviteScrollPanelGO.GetComponent<tk2dUIScrollableArea>();
		ServiceLocator.Stats.Count("Guild.Manage.Open");
		Show();
		gameObject.SetActive(value: true);
		Dictionary<string, object> sceneOpenArgs = new Dictionary<string, object>();
		sceneOpenArgs.Add("scene_id", "Guild");
		GameObject sceneOpenTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_triggerevents_scene_open");
		TriggerEventsComponent sceneOpenTriggers = sceneOpenTemplate.GetComponent<TriggerEventsComponent>();
		sceneOpenTriggers.ProcessActions(sceneOpenArgs);
		// The details view is chosen before any guild data exists; a requested TabToOpen is
		// applied later by RenderGuildDetails.
		SwitchView(VIEW_DETAILS);
		if (GuildToShow != null)
		{
			RenderGuildDetails(GuildToShow);
			return;
		}
		// Open sets both GuildToShow and GuildId when no reload is needed, so the GuildToShow
		// check above has to come first.
		if (GuildId != null)
		{
			GuildDetailsLoadingGO.SetActive(value: true);
			GuildDetailsPresentGO.SetActive(value: false);
			GuildNameTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_title");
			GuildNameTextGO.GetComponent<tk2dTextMesh>().Commit();
			new GuildLoadTransaction(GuildId)
			{
				SuccessCallback = OnGuildLoadReturned
			}.queue();
			return;
		}
		if (GuildNameToLoad != null)
		{
			GuildDetailsLoadingGO.SetActive(value: true);
			GuildDetailsPresentGO.SetActive(value: false);
			GuildNameTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_title");
			GuildNameTextGO.GetComponent<tk2dTextMesh>().Commit();
			new GuildSearchTransaction(GuildNameToLoad)
			{
				SuccessCallback = OnGuildSearchReturned
			}.queue();
		}
		else
		{
			GameLog.warn("Couldn't figure out how to load the guild you wanted");
			Close();
		}
	}

	/// <summary>
	/// ShowTab runs first so raid and relic tabs get built or hidden. The switch then activates one
	/// of the three built-in containers and marks its tab sprite selected. For RAIDS or Relics no
	/// case matches: the tab sprites keep their previous state, and ShowTab alone has hidden the
	/// three containers.
	/// </summary>
	public void SwitchView(string viewToShow)
	{
		CurrentView = viewToShow;
		ShowTab(viewToShow);
		switch (CurrentView)
		{
		case "Details":
			GuildDetailsContainerGO.SetActive(value: true);
			GuildDetailsButton.GetComponent<tk2dSprite>().SetSprite("tab_selected");
			PendingInvitesContainerGO.SetActive(value: false);
			PendingInvitesButton.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
			EventsContainerGO.SetActive(value: false);
			EventsButton.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
			break;
		case "Pending":
			GuildDetailsContainerGO.SetActive(value: false);
			GuildDetailsButton.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
			PendingInvitesContainerGO.SetActive(value: true);
			PendingInvitesButton.GetComponent<tk2dSprite>().SetSprite("tab_selected");
			EventsContainerGO.SetActive(value: false);
			EventsButton.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
			break;
		case "Events":
			GuildDetailsContainerGO.SetActive(value: false);
			GuildDetailsButton.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
			PendingInvitesContainerGO.SetActive(value: false);
			PendingInvitesButton.GetComponent<tk2dSprite>().SetSprite("tab_deselected");
			EventsContainerGO.SetActive(value: true);
			EventsButton.GetComponent<tk2dSprite>().SetSprite("tab_selected");
			break;
		}
	}

	/// <summary>
	/// Content length is the row total plus 2 percent. For example, 10 rows give 10 × 75 = 750, so
	/// ContentLength becomes 765.
	/// </summary>
	private void recalcScrollArea()
	{
		float contentLength = entryCount * MEMBER_ENTRY_HEIGHT;
		ScrollPanel.ContentLength = contentLength * 1.02f;
	}

	/// <summary>
	/// Same rule for invite rows: 4 invites give 300 × 1.02 = 306.
	/// </summary>
	private void recalcPendingInviteScrollArea()
	{
		float contentLength = pendingInviteEntryCount * PENDING_INVITE_MEMBER_HEIGHT;
		PendingInviteScrollPanel.ContentLength = contentLength * 1.02f;
	}

	/// <summary>
	/// Callback of the load queued by Start or RefreshGuild. If the guild is not found, the popup
	/// closes instead of staying on the loading view.
	/// </summary>
	public void OnGuildLoadReturned(BaseTransaction transaction)
	{
		GameLog.warn("Guild load transaction returned");
		GuildLoadTransaction guildLoadTransaction = transaction as GuildLoadTransaction;
		if (guildLoadTransaction.GuildFound)
		{
			GameLog.warn("Guild loaded " + guildLoadTransaction.GuildLoaded.GuildName);
			RenderGuildDetails(guildLoadTransaction.GuildLoaded);
		}
		else
		{
			GameLog.warn("Failed to find a guild by ID " + GuildId);
			Close();
		}
	}

	/// <summary>
	/// Callback of the name search from Start, with the same close-on-failure rule.
	/// </summary>
	public void OnGuildSearchReturned(BaseTransaction transaction)
	{
		GuildSearchTransaction guildSearchTransaction = transaction as GuildSearchTransaction;
		if (guildSearchTransaction.GuildFound)
		{
			RenderGuildDetails(guildSearchTransaction.GuildLoaded);
		}
		else
		{
			GameLog.warn("Failed to find a guild by name " + GuildNameToLoad);
			Close();
		}
	}

	/// <summary>
	/// The role is read from the player's own guild, not from GuildToShow. A MASTER with other
	/// members only gets an alert. A MASTER alone is asked to abolish the guild, with 10f passed to
	/// DelayedConfirm, and anyone else is asked to leave with 5f. Both confirmations end in
	/// OnLeaveConfirmed.
	/// </summary>
	public void OnLeaveButtonClicked()
	{
		if (GameState.Player.Guild.getMemberRole(GameState.Authentication.PlatformUserId) == "MASTER" && GameState.Player.Guild.Roster.Count > 1)
		{
			MainGame.Alert(HB.Loc("guildpopup_management_cantabandonguildtitle"), HB.Loc("guildpopup_management_cantabandonguildbody"));
		}
		else if (GameState.Player.Guild.getMemberRole(GameState.Authentication.PlatformUserId) == "MASTER")
		{
			MainGame.DelayedConfirm(HB.Loc("guildpopup_management_abolishguildtitle"), HB.Loc("guildpopup_management_abolishguildbody"), 10f, OnLeaveConfirmed);
		}
		else
		{
			MainGame.DelayedConfirm(HB.Loc("guildpopup_management_leaveguildtitle"), HB.Loc("guildpopup_management_leaveguildbody"), 5f, OnLeaveConfirmed);
		}
	}

	/// <summary>
	/// The system message is sent before GameState.Player.Guild is cleared, because it goes through
	/// that same reference. After that, the leave transaction is queued, guild chat is left and the
	/// popup closes.
	/// </summary>
	public void OnLeaveConfirmed()
	{
		ServiceLocator.Stats.Count("Guild.Quit");
		GameState.Player.Guild.SendSystemMessage(GameState.Authentication.ScreenName + " left our Guild");
		GameState.Player.Guild = null;
		LeaveGuildTransaction leaveGuildTransaction = new LeaveGuildTransaction();
		leaveGuildTransaction.queue();
		ServiceLocator.Chat.LeaveGuildChat();
		OnCloseClicked();
	}

	/// <summary>
	/// Shows a waiting screen and asks to join GuildToShow; the result arrives in
	/// OnGuildJoinReturned.
	/// </summary>
	public void OnJoinClicked()
	{
		WaitingScreen.OpenScreen("Loading...");
		new JoinGuildTransaction(GuildToShow.GuildId)
		{
			SuccessCallback = OnGuildJoinReturned
		}.queue();
	}

	/// <summary>
	/// The result is handled only after the waiting screen has closed. On success this popup closes
	/// through PostJoinClose, which skips reopening GuildEditPopup. A new popup is then opened by
	/// guild ID with AssignGuildOnLoaded, so its render makes the joined guild the player's guild.
	/// </summary>
	public void OnGuildJoinReturned(BaseTransaction transaction)
	{
		WaitingScreen.CloseScreen(delegate
		{
			JoinGuildTransaction joinGuildTransaction = transaction as JoinGuildTransaction;
			if (joinGuildTransaction.JoinSuccess)
			{
				ServiceLocator.Stats.Count("Guild.Join");
				PostJoinClose();
				OpenGuildAfterNewlyJoined(joinGuildTransaction.GuildId);
			}
			else
			{
				HandleJoinError(joinGuildTransaction.ErrorMessage);
			}
		});
	}

	/// <summary>
	/// PendingApproval closes the popup after the alert; Closed and any other message leave it
	/// open.
	/// </summary>
	public void HandleJoinError(string errorMessage)
	{
		switch (errorMessage)
		{
		case "PendingApproval":
			MainGame.Alert(HB.Loc("guildpopup_management_requestsenttitle"), HB.Loc("guildpopup_management_requestsentbody"));
			OnCloseClicked();
			break;
		case "Closed":
			MainGame.Alert(HB.Loc("guildpopup_management_guildclosedtitle"), HB.Loc("guildpopup_management_guildclosedbody"));
			break;
		default:
			MainGame.Alert(HB.Loc("guildpopup_management_guildjoinerrortitle"), HB.Loc("guildpopup_management_guildjoinerrorbody"));
			break;
		}
	}

	/// <summary>
	/// Fills the details view and is the point where a loaded guild becomes visible; a null guild
	/// returns early and leaves the loading view as it was. After the text fields, it sets up the
	/// tab bar and starts the asynchronous banner load. It then rebuilds the roster, builds pending
	/// invites only for the player's own guild, and finally applies TabToOpen.
	/// </summary>
	public void RenderGuildDetails(Guild guild)
	{
		if (guild == null)
		{
			return;
		}
		// LinkedGuild is set first because the banner callback reads it after the bundle has
		// loaded.
		LinkedGuild = guild;
		if (AssignGuildOnLoaded)
		{
			GameState.Player.Guild = guild;
			ServiceLocator.Chat.JoinGuildChat(guild.RealTimeChannel);
			// The alert reads the guild name from GameState.Player.Guild, which was just set to
			// this guild.
			if (Created)
			{
				MainGame.Alert(HB.Loc("guildpopup_management_guildcreatedtitle"), HB.LocWithParams("guildpopup_management_guildcreatedbody", Hash.Create("guildName", GameState.Player.Guild.GuildName)));
			}
			ServiceLocator.SoundManager.PlayClip("title_up_stinger");
		}
		bool isMyGuild = false;
		// Matching by GuildId replaces the player's stored guild with the freshly loaded instance.
		// isMyGuild then turns on the tab bar and the pending request list.
		if (GameState.Player.Guild != null && guild.GuildId == GameState.Player.Guild.GuildId)
		{
			GameState.Player.Guild = guild;
			isMyGuild = true;
		}
		GuildDetailsLoadingGO.SetActive(value: false);
		GuildDetailsPresentGO.SetActive(value: true);
		GuildToShow = guild;
		// Members get the leave button, plus the edit button as MASTER, OFFICER or SECRETMASTER;
		// non-members get the join button instead.
		if (guild.IsPlayerGuild)
		{
			QuitGuildGO.SetActive(value: true);
			JoinButtonGO.SetActive(value: false);
			string memberRole = guild.getMemberRole(GameState.Authentication.PlatformUserId);
			if (memberRole == "MASTER" || memberRole == "OFFICER" || memberRole == "SECRETMASTER")
			{
				EditButtonGO.SetActive(value: true);
			}
			else
			{
				EditButtonGO.SetActive(value: false);
			}
		}
		else
		{
			QuitGuildGO.SetActive(value: false);
			// The join button shows only when the player has no guild at all.
			JoinButtonGO.SetActive(GameState.Player.Guild == null);
			JoinButtonLabelGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_joinlabel");
			// For Approval guilds, the label shows whether this player already has a join request
			// pending; a pending request also disables and grays the button.
			if (guild.Policy == "Approval")
			{
				if (guild.hasRequestedJoin(GameState.Authentication.PlatformUserId))
				{
					JoinButtonLabelGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_detailsaskjoinpending");
					JoinButtonGO.GetComponent<tk2dButton>().enabled = false;
					JoinButtonGO.GetComponent<tk2dSprite>().LightGrayOut();
				}
				else
				{
					JoinButtonLabelGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_detailsasktojoin");
					JoinButtonGO.GetComponent<tk2dButton>().enabled = true;
					JoinButtonGO.GetComponent<tk2dSprite>().ResetGray();
				}
			}
			JoinButtonLabelGO.GetComponent<tk2dTextMesh>().Commit();
			EditButtonGO.SetActive(value: false);
		}
		TitleTextGO.GetComponent<tk2dTextMesh>().text = guild.GuildName;
		TitleTextGO.GetComponent<tk2dTextMesh>().Commit();
		GuildNameTextGO.GetComponent<tk2dTextMesh>().text = guild.GuildName;
		GuildNameTextGO.GetComponent<tk2dTextMesh>().Commit();
		GuildLevelTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_detailsleveltext") + " " + guild.Level;
		GuildLevelTextGO.GetComponent<tk2dTextMesh>().Commit();
		GuildDescriptionGO.GetComponent<tk2dTextMesh>().text = guild.Description;
		GuildDescriptionGO.GetComponent<tk2dTextMesh>().Commit();
		// Both member-count texts get the same string, e.g. "<label> 12/30" for 12 members and a
		// capacity of 30.
		MemberCountTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_detailsmemberslabel") + " " + guild.Roster.Count + "/" + guild.GetCapacity();
		MemberCountTextGO.GetComponent<tk2dTextMesh>().Commit();
		MemberCountText2GO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_detailsmemberslabel") + " " + guild.Roster.Count + "/" + guild.GetCapacity();
		MemberCountText2GO.GetComponent<tk2dTextMesh>().Commit();
		setupTabBar(isMyGuild);
		// The banner loads asynchronously; DisplayBannerFromBundle places it when the bundle is
		// ready, possibly after the rest of the view has been drawn.
		new CompositeBundle
		{
			bundleName = BANNER_BUNDLE
		}.Load(DisplayBannerFromBundle);
		LayoutMembers();
		recalcScrollArea();
		if (isMyGuild)
		{
			LayoutPendingInvites();
		}
		ShowRelics();
		DisplayAetherValues();
		// TabToOpen is cleared after use, so a later render, such as one after RefreshGuild, stays
		// on the current view.
		if (!string.IsNullOrEmpty(TabToOpen))
		{
			SwitchView(TabToOpen);
			TabToOpen = null;
		}
	}

	/// <summary>
	/// The raid and relic tabs of the player's guild are built the first time they are shown (the
	/// relic tab again after a failed purchase asked for a refresh) and hidden while another view
	/// shows; either of them hides the three other views.
	/// </summary>
	private void ShowTab(string viewToShow)
	{
		if (viewToShow == RAIDS && RaidTab == null)
		{
			// The Events-General bundle is loaded with no callback before the raid tab is created,
			// and only if this popup has not loaded it already.
			if (EventGeneralBundle == null)
			{
				EventGeneralBundle = new CompositeBundle("Events-General");
				EventGeneralBundle.Load(null);
			}
			RaidTab = GuildRaidInterior.Create(this);
			RaidTab.transform.parent = transform;
		}
		if (viewToShow == VIEW_RELICS && (RelicsTab == null || forceRefresh))
		{
			// The old relic tab is destroyed before a new one is made, so only one stays parented
			// under the popup.
			if (RelicsTab != null)
			{
				UnityEngine.Object.Destroy(RelicsTab.gameObject);
			}
			forceRefresh = false;
			RelicsTab = GuildRelicsInterior.Create(this);
			RelicsTab.transform.parent = transform;
		}
		// Existing tabs are shown only for their own view, so switching to any other view hides
		// them.
		if (RaidTab != null)
		{
			RaidTab.gameObject.SetActive(viewToShow == RAIDS);
		}
		if (RelicsTab != null)
		{
			RelicsTab.gameObject.SetActive(viewToShow == VIEW_RELICS);
		}
		if (viewToShow == VIEW_EVENTS)
		{
			EventsContainerGO.GetComponent<GuildEventsInterior>();
		}
		if (viewToShow == RAIDS || viewToShow == VIEW_RELICS)
		{
			GuildDetailsContainerGO.SetActive(value: false);
			PendingInvitesContainerGO.SetActive(value: false);
			EventsContainerGO.SetActive(value: false);
		}
	}

	/// <summary>
	/// Returns the popup itself; the overview is not a separate component.
	/// </summary>
	public GuildManagementPopup OverviewTab
	{
		get
		{
			return this;
		}
	}

	/// <summary>
	/// The overview's line of equipped relics, with the slots the guild's level gives.
	/// </summary>
	public void ShowRelics()
	{
		// Builds e.g. "<label> 2/3 A, B" for two equipped relics with display names A and B and a
		// capacity of 3. With none equipped, the list part is empty.
		List<string> names = new List<string>();
		foreach (GearComponent relic in GuildToShow.ActiveRelics)
		{
			names.Add(HB.Loc(relic.GetEntityTemplateId(), "Gear"));
		}
		RelicsOverviewText.text = HB.Loc("guildpopup_management_relics") + " " + GuildToShow.ActiveRelics.Count + "/" + GuildToShow.GetRelicCapacity() + " " + string.Join(", ", names.ToArray());
		RelicsOverviewText.Commit();
	}

	public void DisplayAetherValues()
	{
		List<string> amounts = new List<string>();
		// Values follow AetherManager.aetherOrder and are formatted with N0, whole numbers with
		// the current culture's group separators: 1500 and 20 become "1,500 / 20" under an English
		// culture.
		foreach (string aetherId in AetherManager.aetherOrder)
		{
			amounts.Add(GuildToShow.GetResourceValue(aetherId).ToString("N0"));
		}
		AetherOverviewText.text = string.Join(" / ", amounts.ToArray());
		AetherOverviewText.Commit();
	}

	public void OnRaidsClicked()
	{
		SwitchView(RAIDS);
	}

	public void OnRelicsClicked()
	{
		SwitchView(VIEW_RELICS);
	}

	/// <summary>
	/// Destroys every previous row, then builds one row per sorted roster member under the scroll
	/// content. Each row gets parentPopup set before Setup, and finally entryCount and the scroll
	/// length are updated. Every roster change in this popup ends by calling this.
	/// </summary>
	public void LayoutMembers()
	{
		if (RosterMembers != null)
		{
			foreach (GuildMemberEntry rosterMember in RosterMembers)
			{
				UnityEngine.Object.Destroy(rosterMember.gameObject);
			}
		}
		RosterMembers = new List<GuildMemberEntry>();
		int count = 0;
		// SortGuildMembers reorders GuildToShow.Roster itself, so the roster list stays in display
		// order afterwards.
		List<GuildMember> sortedMembers = SortGuildMembers(GuildToShow.Roster);
		foreach (GuildMember member in sortedMembers)
		{
			GameObject entryObject = ServiceLocator.ResourceCache.Create("GuildMemberEntry");
			entryObject.transform.parent = ScrollPanel.contentContainer.transform;
			// Rows stack downward at 75 units each: row 0 at y 0, row 3 at y -225. This step must
			// match the MEMBER_ENTRY_HEIGHT used in recalcScrollArea.
			entryObject.transform.localPosition = new Vector3(0f, -1 * count * MEMBER_ENTRY_HEIGHT, 0f);
			GuildMemberEntry entry = entryObject.GetComponent<GuildMemberEntry>();
			entry.parentPopup = this;
			RosterMembers.Add(entry);
			entry.Setup(member);
			count++;
		}
		entryCount = count;
		recalcScrollArea();
	}

	private List<GuildMember> SortGuildMembers(List<GuildMember> Members)
	{
		// Members are ordered MASTER first, then OFFICER, then every other role; within one role,
		// and among the other roles, higher ChampionLevel comes first.
		Members.Sort(delegate(GuildMember A, GuildMember B)
		{
			// For a MASTER at level 10, an OFFICER at 50 and two members at 80 and 30, the order
			// is MASTER, OFFICER, 80, 30. Same-role pairs return B minus A, so the higher level
			// sorts first.
			if (A.Role == B.Role)
			{
				return B.UserData.ChampionLevel - A.UserData.ChampionLevel;
			}
			if (A.Role == "MASTER")
			{
				return -1;
			}
			return (B.Role == "MASTER") ? 1 : ((A.Role == "OFFICER") ? (-1) : ((B.Role == "OFFICER") ? 1 : (B.UserData.ChampionLevel - A.UserData.ChampionLevel)));
		});
		return Members;
	}

	public void DisplayBannerFromBundle(CompositeBundle bundle)
	{
		// Unity's overloaded equality makes a destroyed popup compare equal to null, so a bundle
		// that finishes loading after the popup is gone is ejected instead of placing a banner.
		if (this != null)
		{
			// The prefab name is GuildBanner_ followed by the guild's Herald value. The banner
			// takes the details container's layer so it draws along with it.
			string bannerName = "GuildBanner_" + LinkedGuild.Herald;
			GameObject banner = bundle.CreateObject(bannerName);
			banner.transform.parent = GuildDetailsPresentGO.transform;
			banner.transform.localPosition = new Vector3(-23f, -2f, -1f);
			banner.layer = GuildDetailsPresentGO.layer;
		}
		else
		{
			bundle.Eject();
		}
	}

	/// <summary>
	/// Same rebuild pattern as LayoutMembers, over GuildToShow.ReceivedGuildRequests, without
	/// sorting. Zero invites hide the title and show the empty text. The pending tab label gets a
	/// count only when there is at least one invite: 3 invites give "&lt;label&gt; (3)".
	/// </summary>
	public void LayoutPendingInvites()
	{
		if (RenderedInvites != null)
		{
			foreach (PendingInviteEntry renderedInvite in RenderedInvites)
			{
				UnityEngine.Object.Destroy(renderedInvite.gameObject);
			}
		}
		RenderedInvites = new List<PendingInviteEntry>();
		int count = 0;
		foreach (GuildInvite receivedGuildRequest in GuildToShow.ReceivedGuildRequests)
		{
			GameObject entryObject = ServiceLocator.ResourceCache.Create("PendingInviteEntry");
			entryObject.transform.parent = PendingInviteScrollPanel.contentContainer.transform;
			entryObject.transform.localPosition = new Vector3(0f, -1 * count * PENDING_INVITE_MEMBER_HEIGHT, 0f);
			PendingInviteEntry entry = entryObject.GetComponent<PendingInviteEntry>();
			entry.Setup(receivedGuildRequest);
			entry.parentPopup = this;
			RenderedInvites.Add(entry);
			count++;
		}
		pendingInviteEntryCount = count;
		if (count <= 0)
		{
			PendingInviteTitleTextGO.SetActive(value: false);
			PendingInviteEmptyTextGO.SetActive(value: true);
		}
		else
		{
			PendingInviteTitleTextGO.SetActive(value: true);
			PendingInviteEmptyTextGO.SetActive(value: false);
		}
		if (count > 0)
		{
			PendingInvitesTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_pendinglabel") + " (" + count + ")";
			PendingInvitesTextGO.GetComponent<tk2dTextMesh>().Commit();
		}
		else
		{
			PendingInvitesTextGO.GetComponent<tk2dTextMesh>().text = HB.Loc("guildpopup_management_pendinglabel");
			PendingInvitesTextGO.GetComponent<tk2dTextMesh>().Commit();
		}
		recalcPendingInviteScrollArea();
	}

	/// <summary>
	/// Accepts through GuildToShow; the response string comes back in OnInvitationResponseReceived.
	/// </summary>
	public void TryAcceptInvite(PendingInviteEntry entry)
	{
		WaitingScreen.OpenScreen("Loading...");
		GuildToShow.acceptInvite(entry.Member, OnInvitationResponseReceived);
	}

	/// <summary>
	/// Runs after the waiting screen closes. OK rebuilds both the roster and the invite list.
	/// AlreadyAccepted, AlreadyAcceptedNotOurGuild, NotFound and unknown responses drop the invite
	/// and rebuild only the invite list. Full leaves the invite in place.
	/// </summary>
	public void OnInvitationResponseReceived(GuildInvite invite, string response)
	{
		WaitingScreen.CloseScreen(delegate
		{
			if (response == "OK")
			{
				ServiceLocator.Stats.Count("Guild.Invite.Approved");
				GuildToShow.removeInvite(invite);
				LayoutMembers();
				LayoutPendingInvites();
				MainGame.Alert(HB.Loc("guildpopup_management_newmembertitle"), HB.LocWithParams("guildpopup_management_newmemberbody", Hash.Create("screenName", invite.SocialData.ScreenName)));
			}
			else if (response == "AlreadyAccepted")
			{
				GuildToShow.removeInvite(invite);
				LayoutPendingInvites();
				MainGame.Alert(HB.Loc("guildpopup_management_newmembertitle"), HB.LocWithParams("guildpopup_management_newmemberbody", Hash.Create("screenName", invite.SocialData.ScreenName)));
			}
			else if (response == "AlreadyAcceptedNotOurGuild")
			{
				ServiceLocator.Stats.Count("Guild.Invite.JoinedOther");
				GuildToShow.removeInvite(invite);
				LayoutPendingInvites();
				MainGame.Alert(HB.Loc("guildpopup_management_invitealreadyguildedtitle"), HB.Loc("guildpopup_management_invitealreadyguildedbody"));
			}
			else if (response == "NotFound")
			{
				GuildToShow.removeInvite(invite);
				LayoutPendingInvites();
				MainGame.Alert(HB.Loc("guildpopup_management_invitenotfoundtitle"), HB.Loc("guildpopup_management_invitenotfoundbody"));
			}
			else if (response == "Full")
			{
				ServiceLocator.Stats.Count("Guild.Invite.Full");
				MainGame.Alert(HB.Loc("guildpopup_management_inviteguildfulltitle"), HB.Loc("guildpopup_management_inviteguildfullbody"));
			}
			else
			{
				MainGame.Alert(HB.Loc("guildpopup_management_inviteunknownerrortitle"), HB.Loc("guildpopup_management_inviteunknownerrorbody"));
				GuildToShow.removeInvite(invite);
				LayoutPendingInvites();
			}
		});
	}

	/// <summary>
	/// Promotion, demotion and kicking share one pattern: a waiting screen, a call on GuildToShow
	/// with a callback, and a roster rebuild inside the CloseScreen callback.
	/// </summary>
	public void PromoteMember(GuildMember member)
	{
		WaitingScreen.OpenScreen("Loading...");
		GuildToShow.promoteMember(member, OnPromoteResultReceived);
	}

	/// <summary>
	/// The stat is counted and the roster rebuilt for every result. Only OK and ABDICATED show an
	/// alert; any other result is silent.
	/// </summary>
	public void OnPromoteResultReceived(GuildMember member, string result)
	{
		WaitingScreen.CloseScreen(delegate
		{
			ServiceLocator.Stats.Count("Guild.Manage.Promote");
			if (result == "OK")
			{
				MainGame.Alert(HB.Loc("guildpopup_management_promotionsuccesstitle"), HB.LocWithParams("guildpopup_management_promotionsuccessbody", Hash.Create("screenName", member.UserData.ScreenName, "roleFriendlyName", member.RoleFriendlyName)));
			}
			else if (result == "ABDICATED")
			{
				MainGame.Alert(HB.Loc("guildpopup_management_abdicationsuccesstitle"), HB.LocWithParams("guildpopup_management_abdicationsuccessbody", Hash.Create("guildName", GuildToShow.GuildName, "screenName", member.UserData.ScreenName)));
			}
			LayoutMembers();
		});
	}

	public void DemoteMember(GuildMember member)
	{
		WaitingScreen.OpenScreen("Loading...");
		GuildToShow.demoteMember(member, OnDemoteResultReceived);
	}

	/// <summary>
	/// Only OK shows an alert; the stat is counted and the roster rebuilt in every case.
	/// </summary>
	public void OnDemoteResultReceived(GuildMember member, string result)
	{
		WaitingScreen.CloseScreen(delegate
		{
			ServiceLocator.Stats.Count("Guild.Manage.Demote");
			if (result == "OK")
			{
				MainGame.Alert(HB.Loc("guildpopup_management_demotesuccesstitle"), HB.LocWithParams("guildpopup_management_demotesuccessbody", Hash.Create("screenName", member.UserData.ScreenName, "roleFriendlyName", member.RoleFriendlyName)));
			}
			LayoutMembers();
		});
	}

	public void KickMember(GuildMember member)
	{
		WaitingScreen.OpenScreen("Loading...");
		GuildToShow.kickMember(member, OnKickResultsReceived);
	}

	/// <summary>
	/// Same as demotion: the stat counts attempts, not successes, and the roster is rebuilt
	/// regardless of the result.
	/// </summary>
	public void OnKickResultsReceived(GuildMember member, string result)
	{
		WaitingScreen.CloseScreen(delegate
		{
			ServiceLocator.Stats.Count("Guild.Manage.Kick");
			if (result == "OK")
			{
				MainGame.Alert(HB.Loc("guildpopup_management_kicksuccesstitle"), HB.LocWithParams("guildpopup_management_kicksuccessbody", Hash.Create("screenName", member.UserData.ScreenName, "guildName", GuildToShow.GuildName)));
			}
			LayoutMembers();
		});
	}

	/// <summary>
	/// Unlike accepting, declining waits for no response: the invite is removed locally and the
	/// list is rebuilt at once.
	/// </summary>
	public void TryDeclineInvite(PendingInviteEntry entry)
	{
		ServiceLocator.Stats.Count("Guild.Invite.Decline");
		GuildToShow.declineInvite(entry.Member);
		GuildToShow.removeInvite(entry.Member);
		LayoutPendingInvites();
	}

	public void OnPendingClicked()
	{
		SwitchView(VIEW_PENDING);
	}

	public void OnEventsClicked()
	{
		SwitchView(VIEW_EVENTS);
	}

	public void OnOverviewClicked()
	{
		SwitchView(VIEW_DETAILS);
	}

	/// <summary>
	/// Tabs appear only for the player's own guild, and then they replace the title text. In
	/// Approval guilds, MASTER, OFFICER and SECRETMASTER get three buttons at x -218, 0 and 218,
	/// with the pending tab in the middle. Everyone else gets two buttons at -110 and 110, without
	/// the pending tab. In both layouts the events button follows
	/// GameConstants.ENABLE_GUILD_EVENT_COMING_SOON.
	/// </summary>
	public void setupTabBar(bool isMyGuild)
	{
		if (isMyGuild)
		{
			TabContainerGO.SetActive(value: true);
			string memberRole = GuildToShow.getMemberRole(GameState.Authentication.PlatformUserId);
			if (GuildToShow.Policy == "Approval" && (memberRole == "MASTER" || memberRole == "OFFICER" || memberRole == "SECRETMASTER"))
			{
				GuildDetailsButton.transform.setLocalX(-218f);
				PendingInvitesButton.transform.setLocalX(0f);
				EventsButton.transform.setLocalX(218f);
				GuildDetailsButton.SetActive(value: true);
				EventsButton.SetActive(GameConstants.ENABLE_GUILD_EVENT_COMING_SOON);
				PendingInvitesButton.SetActive(value: true);
			}
			else
			{
				GuildDetailsButton.transform.setLocalX(-110f);
				EventsButton.transform.setLocalX(110f);
				GuildDetailsButton.SetActive(value: true);
				EventsButton.SetActive(GameConstants.ENABLE_GUILD_EVENT_COMING_SOON);
				PendingInvitesButton.SetActive(value: false);
			}
			TitleTextGO.SetActive(value: false);
		}
		else
		{
			TabContainerGO.SetActive(value: false);
			TitleTextGO.SetActive(value: true);
		}
	}

	/// <summary>
	/// Turns every other roster row back to its front, leaving only the flipped row as it is.
	/// </summary>
	public void MemberFlipped(GuildMemberEntry flipped)
	{
		foreach (GuildMemberEntry rosterMember in RosterMembers)
		{
			if (rosterMember != flipped)
			{
				rosterMember.ShowFront();
			}
		}
	}

	/// <summary>
	/// Escape behaves like the close button, including the reopen check in OnCloseClicked.
	/// </summary>
	public override void HandleEscapeIntent()
	{
		OnCloseClicked();
	}

	/// <summary>
	/// Closes without OnCloseClicked's GuildEditPopup reopen; the join path uses it before opening
	/// the joined guild.
	/// </summary>
	public void PostJoinClose()
	{
		ServiceLocator.Chat.ShowView();
		StatsLogCancel();
		Close();
	}

	private void OnCloseClicked()
	{
		ServiceLocator.Chat.ShowView();
		StatsLogCancel();
		Close();
		// Closing a guild the player is not in (still loading: by its GuildId) reopens
		// GuildEditPopup with false. Leaving after a join goes through PostJoinClose instead, which
		// skips this.
		if (GuildToShow != null ? !GuildToShow.IsPlayerGuild : (GameState.Player.Guild == null || GameState.Player.Guild.GuildId != GuildId))
		{
			GuildEditPopup.Open(false);
		}
	}

	/// <summary>
	/// A default tap turns every roster row back to its front.
	/// </summary>
	public void OnDefaultTapped()
	{
		FlipAllCards();
	}

	public void FlipAllCards()
	{
		foreach (GuildMemberEntry rosterMember in RosterMembers)
		{
			rosterMember.ShowFront();
		}
	}

	/// <summary>
	/// Reloads only when the passed guild is the player's own guild object and may be stale. That
	/// means either a guild update was recorded after this copy was loaded, or gameTime has moved
	/// more than 60000 past the last recorded update. For example, with LastGuildUpdatedTime 0 and
	/// gameTime 70000, the first test fails because the time is not above 0, but the second gives
	/// 70000 &gt; 60000, so the guild reloads. Any other guild is shown as passed.
	/// </summary>
	public static GuildManagementPopup Open(Guild guild)
	{
		bool reload = false;
		if (GameState.Player.Guild == guild)
		{
			if (GameState.CrossSceneState.LastGuildUpdatedTime > 0.0 && guild.LoadedOnDate < GameState.CrossSceneState.LastGuildUpdatedTime)
			{
				reload = true;
			}
			if (!reload)
			{
				double sinceUpdate = ServiceLocator.time.gameTime - GameState.CrossSceneState.LastGuildUpdatedTime;
				if (sinceUpdate > 60000.0)
				{
					reload = true;
				}
			}
		}
		GameObject popupObject = ServiceLocator.ResourceCache.Create("GuildManagementPopup");
		GuildManagementPopup popup = popupObject.GetComponent<GuildManagementPopup>();
		// A reload leaves GuildToShow null, so Start takes the GuildLoadTransaction path by
		// GuildId.
		if (reload)
		{
			popup.GuildToShow = null;
			popup.GuildId = guild.GuildId;
		}
		else
		{
			popup.GuildToShow = guild;
			popup.GuildId = guild.GuildId;
		}
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	/// <summary>
	/// As Open, with an exit hook and the flags of a newly created or joined guild.
	/// </summary>
	public static GuildManagementPopup Open(Guild guild, GameObject exitTarget, string exitMessage, bool created, bool assignGuildOnLoaded)
	{
		// RenderGuildDetails reads Created and AssignGuildOnLoaded when the guild is rendered, and
		// CleanUp reads the exit fields.
		GuildManagementPopup popup = Open(guild);
		popup.ExitTarget = exitTarget;
		popup.ExitMessage = exitMessage;
		popup.Created = created;
		popup.AssignGuildOnLoaded = assignGuildOnLoaded;
		return popup;
	}

	/// <summary>
	/// Opens the player's guild on the given view (e.g. RAIDS) once the guild is shown.
	/// </summary>
	public static GuildManagementPopup OpenToGuildTab(Guild guild, string tab)
	{
		if (guild == null)
		{
			return null;
		}
		GuildManagementPopup popup = Open(guild);
		popup.TabToOpen = tab;
		// If the guild was already rendered during Open, the view is switched here; otherwise
		// RenderGuildDetails applies TabToOpen once the guild arrives.
		if (popup.LinkedGuild != null)
		{
			popup.SwitchView(tab);
			popup.TabToOpen = null;
		}
		return popup;
	}

	/// <summary>
	/// Leads to a guild event: the player's guild on its events view, or without a guild the
	/// guild search to find one. closeOpenPopups first closes what is open.
	/// </summary>
	public static void ViewForGuildEvent(bool closeOpenPopups)
	{
		if (closeOpenPopups)
		{
			ServiceLocator.Popups.CloseAllPopups();
		}
		if (GameState.Player.Guild == null)
		{
			GuildEditPopup.Open(false);
			return;
		}
		OpenToGuildTab(GameState.Player.Guild, VIEW_EVENTS);
	}

	/// <summary>
	/// Reloads by GuildId through the same callback as Start, so a failed reload closes the popup
	/// and a successful one re-renders everything.
	/// </summary>
	public void RefreshGuild()
	{
		new GuildLoadTransaction(GuildId)
		{
			SuccessCallback = OnGuildLoadReturned
		}.queue();
	}

	/// <summary>
	/// Loads by ID without Open's staleness check; GuildToShow is cleared so Start uses GuildId.
	/// </summary>
	public static GuildManagementPopup OpenWithGuildID(string guildId)
	{
		GameObject popupObject = ServiceLocator.ResourceCache.Create("GuildManagementPopup");
		GuildManagementPopup popup = popupObject.GetComponent<GuildManagementPopup>();
		popup.GuildId = guildId;
		popup.GuildToShow = null;
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	/// <summary>
	/// Start searches by this name because GuildToShow and GuildId stay unset.
	/// </summary>
	public static GuildManagementPopup OpenWithGuildName(string guildName)
	{
		GameObject popupObject = ServiceLocator.ResourceCache.Create("GuildManagementPopup");
		GuildManagementPopup popup = popupObject.GetComponent<GuildManagementPopup>();
		popup.GuildNameToLoad = guildName;
		popup.GuildToShow = null;
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	/// <summary>
	/// GuildToShow is given, so Start renders at once. Created and AssignGuildOnLoaded make that
	/// render adopt the guild, join its chat and show the created alert.
	/// </summary>
	public static GuildManagementPopup OpenGuildAfterNewlyCreated(Guild guild)
	{
		GameObject popupObject = ServiceLocator.ResourceCache.Create("GuildManagementPopup");
		GuildManagementPopup popup = popupObject.GetComponent<GuildManagementPopup>();
		popup.GuildToShow = guild;
		popup.Created = true;
		popup.AssignGuildOnLoaded = true;
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	/// <summary>
	/// Loads by ID and adopts the result as the player's guild, without the created alert.
	/// </summary>
	public static GuildManagementPopup OpenGuildAfterNewlyJoined(string guildId)
	{
		GameObject popupObject = ServiceLocator.ResourceCache.Create("GuildManagementPopup");
		GuildManagementPopup popup = popupObject.GetComponent<GuildManagementPopup>();
		popup.GuildId = guildId;
		popup.GuildToShow = null;
		popup.AssignGuildOnLoaded = true;
		ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	public override string PopupName
	{
		get
		{
			return "GuildManagementPopup";
		}
	}

	/// <summary>
	/// The this == null guard covers a popup already destroyed in Unity. The exit message goes to
	/// ExitTarget through Unity's SendMessage only when both parts are set. After that, the town
	/// banner is refreshed and the popup's GameObject is destroyed.
	/// </summary>
	public override void CleanUp()
	{
		if (this == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(ExitMessage) && ExitTarget != null)
		{
			ExitTarget.SendMessage(ExitMessage);
		}
		RefreshTownBannerUI();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Opens GuildEditPopup with true, then closes this popup directly, without the extra steps of
	/// OnCloseClicked.
	/// </summary>
	public void OnEditClicked()
	{
		GuildEditPopup.Open(true);
		Close();
	}

	/// <summary>
	/// Only a TownScene has a banner icon to update; other scenes are left alone.
	/// </summary>
	protected void RefreshTownBannerUI()
	{
		BaseScene activeScene = ServiceLocator.SceneManager.getActiveScene();
		if (activeScene is TownScene)
		{
			(activeScene as TownScene).TownElements.GetComponent<TownElementsBehavior>().SetupGuildBannerIcon();
		}
	}
}
