/*
 * Fills in one guild member's card in a guild management popup: name, honor or event score,
 * lifetime aether donations, last active time, level, rank icon, portrait, and the action buttons
 * the viewing player may use. Setup binds a GuildMember and draws the card, then calls
 * RenderButtons, which decides which buttons show and hands them to LayoutButtons to place. The
 * card has a front and a back container that ShowFront and ShowBack swap, and a set of iTween flip
 * animations chain their two halves through named callbacks. Button handlers open confirmation
 * popups whose callbacks route promote, demote and kick back to parentPopup for the bound Member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuildMemberEntry : MonoBehaviour {
	public GuildManagementPopup parentPopup = null;
	public GuildMember Member = null;
	
	protected string templateId;
	protected int championLevel;
	
	protected GameObject Icon;
	protected GameObject Chiclet;
	
	public GameObject ChicletBackground;
	public GameObject TitleTextObject;
	public GameObject SenderSPObject;
	public GameObject HonorContainer = null;
	public GameObject SenderHonorObject;
	public GameObject SenderLevelObject;
	public GameObject HonorIconObject = null;
	public GameObject AetherContainer = null;
	public List<tk2dTextMesh> AetherAmounts = null;
	public GameObject ViewSquadButtonGO = null;
	public GameObject PromoteButtonGO = null;
	public GameObject DemoteButtonGO = null;
	public GameObject KickButtonGO = null;
	public GameObject LastActiveGO = null;
	public GameObject LastActiveValueGO = null;
	public GameObject RankIconGO = null;
	public GameObject RoleTextGO = null;

	public GameObject ChicletObject = null;
	public GameObject FrontContainerGO = null;
	public GameObject BackContainerGO = null;
	public bool IsFrontShown = true;
	
	public bool activeEvent = false;
	public string eventCurrencyId;
	
	public tk2dTextMesh DemoteLabelText;
	public tk2dTextMesh KickLabelText;
	public tk2dTextMesh ViewSquadLabelText;
	public tk2dTextMesh PromoteLabelText;

	public tk2dTextMesh LevelLabelText;
	
	public void Start () {
		// Points the UI item's messages at this object, so its click messages reach the handlers
		// on this component.
		gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;

		DemoteLabelText.text = HB.Loc("guildmemberentry_demotelabel");
		DemoteLabelText.Commit();
		KickLabelText.text = HB.Loc("guildmemberentry_kicklabel");
		KickLabelText.Commit();
		ViewSquadLabelText.text = HB.Loc("guildmemberentry_viewsquadlabel");
		ViewSquadLabelText.Commit();
		PromoteLabelText.text = HB.Loc("guildmemberentry_promotelabel");
		PromoteLabelText.Commit();
		
		// This label goes through the Loc extension on the GameObject rather than setting text and
		// committing as the lines above do.
		LastActiveGO.Loc("guildmemberentry_lastactivelabel");
	}
	
	/// <summary>
	/// Returns false and leaves the card untouched when the member or its UserData is null.
	/// parentPopup must be set before calling, because the rank lookup goes through it.
	/// </summary>
	public virtual bool Setup(GuildMember member) {
		if(member == null || member.UserData == null) {
			return false;
		}
		this.Member = member;
		TitleTextObject.GetComponent<tk2dTextMesh>().text = member.UserData.ScreenName;
		TitleTextObject.GetComponent<tk2dTextMesh>().Commit();
		
		// With no active event the honor field shows the raw HonorScore; during an event it shows
		// the member's performance for eventCurrencyId, formatted with thousands separators.
		if(SenderHonorObject != null) {
			if(activeEvent) {
				SenderHonorObject.GetComponent<tk2dTextMesh>().text = member.UserData.GetEventPeformance(eventCurrencyId).ToString("N0");
				SenderHonorObject.GetComponent<tk2dTextMesh>().Commit();
			}
			else {
				SenderHonorObject.GetComponent<tk2dTextMesh>().text = member.UserData.HonorScore.ToString();
				SenderHonorObject.GetComponent<tk2dTextMesh>().Commit();
			}
		}
		
		if (activeEvent) {
			HonorIconObject.SetActive(false);
			// The icon template comes from the player's primary event currency, not from the
			// eventCurrencyId field used for the score text above.
			GameObject EventCurrencyTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.PrimaryEvent.EventCurrencyId);
			// HonorContainer is captured and checked when the fetch completes, so an icon that
			// arrives after the container is unset or destroyed is not attached.
			GameObject iconParent = HonorContainer;
			ServiceLocator.ResourceCache.FetchIconComponentAsset(EventCurrencyTemplate.GetComponent<IconComponent>().Default, gameObject, delegate(GameObject icon) {
				if (iconParent != null) {
					iconParent.AddChild(icon);
					icon.SetActive (true);
					icon.transform.localPosition = new Vector3 (120f, -2f, -2f);
				}
			});
		}
		else {			
			HonorIconObject.SetActive(true);
		}

		// AetherAmounts is indexed in step with AetherManager.aetherOrder, so it needs at least as
		// many text meshes as there are aether types.
		for(int i = 0; i < AetherManager.aetherOrder.Length; i++) {
			AetherAmounts[i].text = member.GetLifetimeAetherDonation(AetherManager.aetherOrder[i]).ToString("N0");
			AetherAmounts[i].Commit();
		}
		if(RoleTextGO != null) {
			RoleTextGO.GetComponent<tk2dTextMesh>().text = member.RoleFriendlyName;
			RoleTextGO.GetComponent<tk2dTextMesh>().Commit();
		}
		LastActiveValueGO.GetComponent<tk2dTextMesh>().text = member.lastActive;
		LastActiveValueGO.GetComponent<tk2dTextMesh>().Commit();
		
		templateId = member.UserData.CommanderEntityId;
		// The portrait loads asynchronously through OnChicletLoaded, while the background sprite
		// is set at once from the template's Affinity statistic; with no commander id or no
		// template both stay as they were.
		if(!string.IsNullOrEmpty(templateId)) {
			GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(templateId);
			if(template != null) {
				template.GetAnimation().createChiclet(OnChicletLoaded);
				this.ChicletBackground.GetComponent<tk2dSprite>().SetSprite(template.GetComponent<StatisticsComponent>().Affinity);
			}
		}
		
		championLevel = member.UserData.ChampionLevel;
		if(SenderLevelObject != null) {
			SenderLevelObject.GetComponent<tk2dTextMesh>().text = HB.Loc("guildmemberentry_levellabel") + " " + championLevel.ToString();
			SenderLevelObject.GetComponent<tk2dTextMesh>().Commit();
		}

		// This is the lookup that needs parentPopup. Any rank other than MASTER or OFFICER falls
		// back to the normal icon.
		string rank = parentPopup.GuildToShow.GetRankForPlayer(member.UserId);
		if(rank == "MASTER") {
			RankIconGO.GetComponent<tk2dSprite>().SetSprite("icon_guild_position_leader");
		}
		else if(rank == "OFFICER") {
			RankIconGO.GetComponent<tk2dSprite>().SetSprite("icon_guild_position_officer");
		}
		else {
			RankIconGO.GetComponent<tk2dSprite>().SetSprite("icon_guild_position_normal");
		}
		// Puts the rank icon just past the printed name, 30 units to the left of its end: a title
		// at x 0 with a printed width of 200 puts the icon at x 170.
		RankIconGO.transform.setLocalX(this.TitleTextObject.transform.localPosition.x + this.TitleTextObject.GetComponent<tk2dTextMesh>().printedSize.x - 30);

		RenderButtons();

		return true;
	}
	
	/// <summary>
	/// Rebuilds the button row from scratch, so calling it again after a role change hides buttons
	/// that no longer apply.
	/// </summary>
	public void RenderButtons() {
		List<GameObject> buttons = new List<GameObject>();
		
		ViewSquadButtonGO.SetActive(false);
		PromoteButtonGO.SetActive(false);
		KickButtonGO.SetActive(false);
		DemoteButtonGO.SetActive(false);
		
		// View Squad is always offered. The other three are added together, so this method hands
		// LayoutButtons either one button or four.
		buttons.Add(ViewSquadButtonGO);

		string myRole = parentPopup.GuildToShow.getMemberRole(GameState.Authentication.PlatformUserId);
		// Only a viewer whose role is MASTER, OFFICER or SECRETMASTER can get the management
		// buttons. Even then they appear only for a MEMBER target, or for an OFFICER target when
		// the viewer is MASTER.
		if(myRole == "MASTER" || myRole == "OFFICER"
		   || myRole == "SECRETMASTER"){
			string theirRole = parentPopup.GuildToShow.getMemberRole(Member.UserId);
			if(theirRole == "MEMBER"
			   || (theirRole == "OFFICER" && myRole == "MASTER")) {
				buttons.Add(this.PromoteButtonGO);
				buttons.Add(this.KickButtonGO);
				buttons.Add(this.DemoteButtonGO);
			}
		}
		
		LayoutButtons(buttons);
		
	}
	
	/// <summary>
	/// Turns on every button passed in, then sets x positions by count. With four, x is -260, -100,
	/// 60 and 200 in list order; with one, the single button sits at -30. Counts outside one to
	/// four are activated but not moved.
	/// </summary>
	public void LayoutButtons(List<GameObject> buttons) {
		foreach(GameObject button in buttons) {
			button.SetActive(true);
		}
		if(buttons.Count == 4) {
			buttons[0].transform.setLocalX(-260);
			buttons[1].transform.setLocalX(-100);
			buttons[2].transform.setLocalX(60);
			buttons[3].transform.setLocalX(200);

		}
		if(buttons.Count == 3) {
			buttons[0].transform.setLocalX(-200);
			buttons[1].transform.setLocalX(-30);
			buttons[2].transform.setLocalX(140);
		}
		if(buttons.Count == 2) {
			buttons[0].transform.setLocalX(-120);
			buttons[1].transform.setLocalX(60);
		}
		if(buttons.Count == 1) {
			buttons[0].transform.setLocalX(-30);
		}
	}

	/// <summary>
	/// ShowFront and ShowBack only swap which container is active. They do nothing if that side is
	/// already shown, and they play no animation.
	/// </summary>
	public void ShowFront() {
		if(!IsFrontShown) {
			IsFrontShown = true;
			BackContainerGO.SetActive(false);
			FrontContainerGO.SetActive(true);
		}
	}
	
	/// <summary>
	/// First half of the front-to-back flip: the front tilts from 0 to 90 degrees on x over 0.2
	/// seconds, then AnimateFlipFrontToBackPart2 runs when iTween finishes.
	/// </summary>
	protected void AnimateFlipFrontToBack() {
		ServiceLocator.SoundManager.PlayClip("UI_card_swap_01");
		UpdateFrontRotation(0);
		UpdateBackRotation(90);
		
		Hashtable animParams = new Hashtable();
		animParams.Add("from", 0f);
		animParams.Add("to", 90f);
		animParams.Add("time", 0.2f);
		animParams.Add("delay", 0f);
		animParams.Add("onupdatetarget", gameObject);
		animParams.Add("onupdate", "UpdateFrontRotation");
		animParams.Add("oncompletetarget", gameObject);
		animParams.Add("oncomplete", "AnimateFlipFrontToBackPart2");
		
		iTween.ValueTo(gameObject, animParams);
	}
	
	/// <summary>
	/// Second half: the back starts edge-on at 90 degrees and turns to 0 over 0.2 seconds.
	/// </summary>
	protected void AnimateFlipFrontToBackPart2() {
		UpdateBackRotation(90);
		
		Hashtable animParams = new Hashtable();
		animParams.Add("from", 90f);
		animParams.Add("to", 0f);
		animParams.Add("time", 0.2f);
		animParams.Add("delay", 0f);
		animParams.Add("onupdatetarget", gameObject);
		animParams.Add("onupdate", "UpdateBackRotation");
		animParams.Add("oncompletetarget", gameObject);
		
		iTween.ValueTo(gameObject, animParams);
	}
	
	/// <summary>
	/// iTween calls these by name on each update with the current tween value, so they must stay
	/// public and keep these names.
	/// </summary>
	public void UpdateFrontRotation(float newValue) {
		FrontContainerGO.transform.eulerAngles = new Vector3(newValue, 0, 0);
	}
	
	public void UpdateBackRotation(float newValue) {
		BackContainerGO.transform.eulerAngles = new Vector3(newValue, 0, 0);
	}
	
	/// <summary>
	/// Back-to-front flip: the back tilts from 0 to 90 degrees, then AnimateFlipBackToFrontPart2
	/// turns the front from 90 to 0.
	/// </summary>
	protected void AnimateFlipBackToFront() {
		ServiceLocator.SoundManager.PlayClip("UI_card_swap_01");

		UpdateFrontRotation(90);
		UpdateBackRotation(0);
		
		Hashtable animParams = new Hashtable();
		animParams.Add("from", 0f);
		animParams.Add("to", 90f);
		animParams.Add("time", 0.2f);
		animParams.Add("delay", 0f);
		animParams.Add("onupdatetarget", gameObject);
		animParams.Add("onupdate", "UpdateBackRotation");
		animParams.Add("oncompletetarget", gameObject);
		animParams.Add("oncomplete", "AnimateFlipBackToFrontPart2");
		
		iTween.ValueTo(gameObject, animParams);
	}
	
	protected void AnimateFlipBackToFrontPart2() {
		UpdateBackRotation(90);
		
		Hashtable animParams = new Hashtable();
		animParams.Add("from", 90f);
		animParams.Add("to", 0f);
		animParams.Add("time", 0.2f);
		animParams.Add("delay", 0f);
		animParams.Add("onupdatetarget", gameObject);
		animParams.Add("onupdate", "UpdateFrontRotation");
		animParams.Add("oncompletetarget", gameObject);
		
		iTween.ValueTo(gameObject, animParams);
	}
	
	/// <summary>
	/// The popup is told before this card shows its back, so the popup can react to the flip first.
	/// </summary>
	public void OnFlipClicked() {
		if(parentPopup != null) {
			parentPopup.MemberFlipped(this);
		}
		ShowBack();
	}
	
	public void ShowBack() {
		if(IsFrontShown) {
			IsFrontShown = false;
			BackContainerGO.SetActive(true);
			FrontContainerGO.SetActive(false);
		}
	}
	
	/// <summary>
	/// When the target is already an OFFICER, the confirmation uses the abdicate leadership text
	/// and passes 10 instead of 3 as the popup's delay argument. Both paths end in ExecutePromote.
	/// </summary>
	public void OnPromoteClicked() {
		string rank = parentPopup.GuildToShow.GetRankForPlayer(Member.UserId);
		if(rank == "OFFICER") {
			DelayedConfirmPopup.Open(HB.Loc("guildmemberentry_abdicateleadershiptitle"), HB.LocWithParams("guildmemberentry_abdicateleadershipbody", Hash.Create("screenName", Member.UserData.ScreenName)), 10f, new Callback(ExecutePromote));
		}
		else {
			DelayedConfirmPopup.Open(HB.LocWithParams("guildmemberentry_promotemembertitle", Hash.Create("screenName", Member.UserData.ScreenName)), HB.LocWithParams("guildmemberentry_promotememberbody", Hash.Create("screenName", Member.UserData.ScreenName)), 3f, new Callback(ExecutePromote));
		}
	}
	
	/// <summary>
	/// These three Execute methods act on the Member bound by the last Setup and leave the
	/// server-side work to parentPopup.
	/// </summary>
	public void ExecutePromote() {
		parentPopup.PromoteMember(Member);
	}
	
	public void OnDemoteClicked() {
		DelayedConfirmPopup.Open(HB.LocWithParams("guildmemberentry_demotetitle", Hash.Create("screenName", Member.UserData.ScreenName)), HB.LocWithParams("guildmemberentry_demotebody", Hash.Create("screenName", Member.UserData.ScreenName)), 3f, new Callback(ExecuteDemote));
	}
	
	public void ExecuteDemote() {
		parentPopup.DemoteMember(Member);
	}
	
	public void OnKickClicked() {
		// While GUILD_MEMBERSHIP_SUSPENDED is set, kicking is blocked only for guilds above level
		// 10. A level 11 guild gets the alert, and a level 10 guild still gets the kick
		// confirmation.
		if(GameConstants.GUILD_MEMBERSHIP_SUSPENDED && parentPopup.GuildToShow.Level > 10) {
			MainGame.Alert(HB.Loc("guild_membership_suspended_title"), HB.Loc("guild_membership_suspended_body"));
		}
		else {
			DelayedConfirmPopup.Open(HB.LocWithParams("guildmemberentry_kicktitle", Hash.Create("screenName", Member.UserData.ScreenName)), HB.LocWithParams("guildmemberentry_kickbody", Hash.Create("screenName", Member.UserData.ScreenName)), 3f, new Callback(ExecuteKick));
		}
	}
	
	public void ExecuteKick() {
		parentPopup.KickMember(Member);
	}
	
	/// <summary>
	/// Opens a waiting screen and queues a transaction for the member's PvP data by screen name,
	/// with Viewing set. OnViewSquad runs the same request.
	/// </summary>
	public void OnProfileClicked() {
		WaitingScreen.OpenScreen(HB.Loc("guildmemberentry_loading"));
		new GetPvpOpponentsDataTransaction(Member.UserData.ScreenName, false) {
			Viewing = true
		}.queue();
	}
	
	/// <summary>
	/// If ChicletObject is unset, the loaded portrait is not parented and not stored, so CleanUp
	/// will not destroy it.
	/// </summary>
	protected void OnChicletLoaded(GameObject chiclet, AnimationComponent animationComponent) {
		if(ChicletObject == null)
			return;
		Chiclet = chiclet;
		Chiclet.layer = gameObject.layer;
		Chiclet.transform.parent = ChicletObject.transform;
		
		// Scales the sprite to 0.45 on both axes before MakePixelPerfect, then pushes it 0.5 along
		// local z relative to ChicletObject.
		Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleY = Chiclet.GetComponent<tk2dSprite>().pixelPerfectScaleX = 0.45f;
		Chiclet.GetComponent<tk2dSprite>().MakePixelPerfect();
		
		Chiclet.transform.localPosition = new Vector3(0,0,.5f);
		
	}
	
	public void OnViewSquad() {
		WaitingScreen.OpenScreen(HB.Loc("guildmemberentry_loading"));
		new GetPvpOpponentsDataTransaction(Member.UserData.ScreenName, false) {
			Viewing = true
		}.queue();
	}
	
	/// <summary>
	/// Destroys only the portrait created for this card. The card's own GameObject is left for the
	/// caller.
	/// </summary>
	public void CleanUp() {
		if(this.Chiclet != null) {
			UnityEngine.Object.Destroy(Chiclet);
		}
	}
}
