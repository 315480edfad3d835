/*
 * Builds and keeps current one tab of the events popup for a PvP event. Setup runs once with the
 * event's asset bundle: it adds the key icon, background and attribute icon, writes texts looked
 * up by the event id from ParentPopup, shows win and loss counters, the currency total, the reward
 * bar and the action button, and opens the rules popup the first time. After that, Update calls
 * Sync about twice a second while the event status is not "over", refreshing the key count or key
 * timer, the button mode and the time left. The Go button's action is changed by rewriting its
 * messageName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PvPInfoTab : MonoBehaviour
{
	public EventsPopup ParentPopup;
	public GameObject PrizeContainer;
	public GameObject LeftAnnounceTextFooter;
	public GameObject TimeLeft;
	public GameObject RightAnnounceHeader;
	public GameObject RightBonusText1;
	public GameObject RightBonusText2;
	public GameObject EnlistButton;
	public GameObject EnlistButtonText;
	public GameObject InfoButton;
	public GameObject GoButton;
	public GameObject ButtonIcon;
	public GameObject ButtonText;
	public GameObject NextKeyTime;
	public GameObject NextKeyText;
	public GameObject NextKeyContainer;
	public GameObject AvailableContainer;
	public GameObject AvailableText;
	public GameObject ThresholdIcon;
	public GameObject CurrentCurrencyIcon;
	public GameObject FillBarCurrencyIcon;
	public GameObject CurrentCurrencyAmountName;
	public GameObject CurrentCurrencyAmount;
	public GameObject EventDescription;
	public GameObject NextThresholdName;
	public GameObject NextThresholdValue;
	public GameObject RewardIcon;
	public GameObject Background;
	public GameObject MainLogo;
	public GameObject SubLogo;

	public GameObject BonusIcon1;
	public GameObject BonusIcon2;

	public tk2dClippedSprite RewardBarFill;

	public GameObject WinText;
	public GameObject WinValue;

	public GameObject LoseText;
	public GameObject LoseValue;

	/// <summary>
	/// Event currency balance read in Setup and passed to the prizes popup; Sync does not refresh
	/// it, so the popup sees the value from when Setup ran.
	/// </summary>
	private double CurrentCurrencyEarned;
	/// <summary>
	/// Time.time of the last Sync; starting at 0, the first Update after half a second runs Sync.
	/// </summary>
	protected float lastUpdate = 0;

	private string EventName { get { return ParentPopup.EventEntityID; }}
	private GameObject EventObj { 
		get { 
			return ParentPopup.EventObj; 
		} 
	}
	/// <summary>
	/// True when the player's current map is the mission linked to this event, meaning a match can
	/// be resumed; in that case key displays are hidden and the button resumes instead of entering.
	/// </summary>
	private bool isInMap {
		get {
			return GameState.Player.CurrentMap != null && GameState.Player.CurrentMap.MissionName == EventObj.GetComponent<EventsComponent>().LinkedMission;
		}
	}


	/// <summary>
	/// Three cases: in the map or a non-key entry type hides all key UI and leaves the button mode
	/// unchanged; keys above zero show the count and reset the button through SetupButton; zero
	/// keys show a countdown to the next key and point the Go button at "OnNoConsumeItemClicked".
	/// </summary>
	public void Sync()
	{
		double keys = GameState.Player.GetResourceValue("e_resource_pvp1_key");
		if (isInMap || GameState.Player.PrimaryEvent.EventEntryType != "key") {
			NextKeyContainer.SetActive(false);
			AvailableContainer.SetActive(false);
			ButtonIcon.SetActive(false);
		} else if (keys > 0) {
			AvailableText.GetComponent<tk2dTextMesh>().text = keys.ToString();
			AvailableText.GetComponent<tk2dTextMesh>().Commit();
			NextKeyContainer.SetActive(false);
			AvailableContainer.SetActive(true);
			SetupButton();
		} else {
			AvailableContainer.SetActive(false);
			NextKeyContainer.SetActive(true);

			int timeremaining = GameState.Player.GetTimeUntilNextTick("e_resource_pvp1_key");
			// The tick time is divided by 1000 before formatting, so 90000 becomes 90 for
			// Util.FormatTime.
			NextKeyTime.GetComponent<tk2dTextMesh>().text = Util.FormatTime(System.Convert.ToDouble(timeremaining) / 1000, true);
			NextKeyTime.GetComponent<tk2dTextMesh>().Commit();
			GoButton.GetComponent<tk2dButton>().messageName = "OnNoConsumeItemClicked";
		}

		updateTimeLeft();
	}

	void Update()
	{
		// Refreshes at most every 0.5 s. Once the status is "over", Sync stops, so the ended
		// layout built by Setup stays in place.
		if (Time.time - lastUpdate > .5f && GameState.Player.Events[ParentPopup.EventEntityID]["status"] != "over") {
			lastUpdate = Time.time;
			Sync();
		}
	}

	/// <summary>
	/// Callback for ParentPopup.GeneralBundle.Load. It parents the attribute icon under BonusIcon2
	/// and copies that layer, so whatever camera draws BonusIcon2 also draws the icon.
	/// </summary>
	public void SetupAttrAsset(CompositeBundle bundle)
	{
		GameObject attrObj = bundle.CreateObject("events_general_attributes_icon");
		attrObj.transform.parent = BonusIcon2.transform;
		attrObj.transform.localPosition = new Vector3 (0, 0, -5);
		attrObj.layer = BonusIcon2.layer;
	}

	public void Setup(CompositeBundle EventBundle)
	{
		if (GameState.Player.PrimaryEvent.EventEntryType == "key") {
			GameObject KeyIcon = EventBundle.CreateObject("events_pvp_promo_entry_key");
			KeyIcon.transform.parent = ButtonIcon.transform;
			KeyIcon.transform.localPosition = new Vector3 (0, 0, -5);
			KeyIcon.layer = ButtonIcon.layer;
			KeyIcon.GetComponent<tk2dSprite>().scale = new Vector3 (16f, 16f, 16f);
		}

		// The attribute icon comes from the popup's general bundle, not the event bundle, so it is
		// added through the SetupAttrAsset callback.
		ParentPopup.GeneralBundle.Load(SetupAttrAsset);

		var backgroundEntityId = EventObj.GetComponent<EventsComponent>().EventBackground;
		// Only the part after the first colon of the background id names the object, so "a:bg"
		// creates "bg". An id without a colon makes index 1 throw.
		var go = EventBundle.CreateObject(backgroundEntityId.Split(':')[1]);
		Background.AddChild(go);
		go.transform.localPosition = Vector3.zero;

		// Most texts use the "Events" table key formed from the event id plus a suffix, passed
		// through ApplyMacros. The win and loss labels below skip ApplyMacros.
		LeftAnnounceTextFooter.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName + "_left_announce_footer", "Events")).ApplyMacros();
		LeftAnnounceTextFooter.GetComponent<tk2dTextMesh>().Commit();

		RightAnnounceHeader.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName+"_right_announce", "Events")).ApplyMacros();
		RightAnnounceHeader.GetComponent<tk2dTextMesh>().Commit();

		RightBonusText1.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName + "_right_bonus1", "Events")).ApplyMacros();
		RightBonusText1.GetComponent<tk2dTextMesh>().Commit();

		RightBonusText2.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName + "_right_bonus2", "Events")).ApplyMacros();
		RightBonusText2.GetComponent<tk2dTextMesh>().Commit();

		EnlistButtonText.GetComponent<tk2dTextMesh>().text = (HB.Loc("e_events_bounty1_enlist_button_text", "Events")).ApplyMacros();
		EnlistButtonText.GetComponent<tk2dTextMesh>().Commit();

		CurrentCurrencyAmountName.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName + "_currency_title_header", "Events")).ApplyMacros();
		CurrentCurrencyAmountName.GetComponent<tk2dTextMesh>().Commit();

		NextKeyText.GetComponent<tk2dTextMesh>().text = (HB.Loc("events_next_key", "Events")).ApplyMacros();
		NextKeyText.GetComponent<tk2dTextMesh>().Commit();

		EventDescription.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName + "_event_description", "Events")).ApplyMacros();
		EventDescription.GetComponent<tk2dTextMesh>().Commit();

		WinText.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_wins", "Events");
		WinText.GetComponent<tk2dTextMesh>().Commit();

		LoseText.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_losses", "Events");
		LoseText.GetComponent<tk2dTextMesh>().Commit();

		WinValue.GetComponent<tk2dTextMesh>().text = "" + GameState.Player.GetCounterValue("pvpEventTotalWins");
		WinValue.GetComponent<tk2dTextMesh>().Commit();

		LoseValue.GetComponent<tk2dTextMesh>().text = "" + GameState.Player.GetCounterValue("pvpEventTotalLoses");
		LoseValue.GetComponent<tk2dTextMesh>().Commit();

		// The logos are written only when their key exists; otherwise the prefab's own text is
		// left as it is.
		if (HB.HasKey(EventName + "_event_main_logo", "Events"))
		{
			MainLogo.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName + "_event_main_logo", "Events")).ApplyMacros();
			MainLogo.GetComponent<tk2dTextMesh>().Commit();
		}

		if (HB.HasKey(EventName + "_event_sub_logo", "Events"))
		{
			SubLogo.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventName + "_event_sub_logo", "Events")).ApplyMacros();
			SubLogo.GetComponent<tk2dTextMesh>().Commit();
		}

		updateTimeLeft();

		// Same key states as Sync. It also records the key resource on the popup as the item this
		// event requires. SetupButton is called further down for every case.
		if (GameState.Player.PrimaryEvent.EventEntryType == "key") {
			double keys = GameState.Player.GetResourceValue("e_resource_pvp1_key");
			ParentPopup.ItemRequirementEntityId = "e_resource_pvp1_key";

			if (isInMap) {
				AvailableContainer.SetActive(false);
				NextKeyContainer.SetActive(false);
				ButtonIcon.SetActive(false);
			} else if (keys > 0) {
				AvailableText.GetComponent<tk2dTextMesh>().text = keys.ToString();
				AvailableText.GetComponent<tk2dTextMesh>().Commit();
				NextKeyContainer.SetActive(false);
			} else {
				AvailableContainer.SetActive(false);
				NextKeyContainer.SetActive(true);
			}
		}

		// The balance of the event's currency resource acts as the streak value. It drives both
		// the amount shown and the reward bar.
		double CurrentStreakValue = GameState.Player.GetResourceValue(EventObj.GetComponent<EventsComponent>().EventCurrencyId);
		CurrentCurrencyEarned = CurrentStreakValue;
		CurrentCurrencyAmount.GetComponent<tk2dTextMesh>().text = CurrentStreakValue.ToString();
		CurrentCurrencyAmount.GetComponent<tk2dTextMesh>().Commit();

		SetupRightRewardBox(CurrentStreakValue);
		SetupButton();
				
		// Runs after SetupRightRewardBox and SetupButton, so the ended state hides what they
		// showed. It reuses NextKeyContainer for the ended message and moves the label to where
		// the timer was.
		if (GameState.Player.Events[ParentPopup.EventEntityID]["status"] == "over")
		{
			NextKeyContainer.SetActive(true);
			NextKeyText.GetComponent<tk2dTextMesh>().text = HB.Loc("event_ended_text", "Events");
			NextKeyText.GetComponent<tk2dTextMesh>().Commit();
			NextKeyText.transform.localPosition = new Vector3(-180.2f, 16.48f, -5);
			NextKeyTime.SetActive(false);
			NextThresholdName.SetActive(false);
			NextThresholdValue.SetActive(false);
			RewardIcon.SetActive(false);
			EnlistButton.SetActive(false);
			InfoButton.SetActive(false);
		}

		// A flag value of 0 or less means the rules popup has not been shown for this event id.
		// The flag is set before opening, so the popup opens automatically once.
		if (GameState.Player.GetFlagValue(ParentPopup.EventEntityID + "_hasAutoPopped") <= 0)
		{
			GameState.Player.setFlag(ParentPopup.EventEntityID + "_hasAutoPopped", 1);
			EventRulesPopup.Open(EventName);
		}
	}


	public void OnEnlistClicked()
	{
		ShopPopup.Open("Heroes");
	}

	public void OnInfoClicked()
	{
		EventPackInfoPopupv2.Open(EventName);
	}

	public void OnAllPrizesClicked()
	{
		EventThresholdRewardsPopup.Open(CurrentCurrencyEarned, EventName);
	}

	public void OnEventInfoClicked()
	{
		EventRulesPopup.Open(EventName);
	}


	/// <summary>
	/// Inside the linked map, the button resumes through "OnGoNowClicked", and its label moves down
	/// to y -13. Otherwise it enters through "OnEnterClicked" with the fight label.
	/// </summary>
	public void SetupButton()
	{
		if (isInMap) {
			GoButton.GetComponent<tk2dButton>().messageName = "OnGoNowClicked";
			ButtonText.transform.localPosition = new Vector3(0, -13, -5);
			ButtonText.GetComponent<tk2dTextMesh>().text = HB.Loc("arena_resume_button", "General");
			ButtonText.GetComponent<tk2dTextMesh>().Commit();
		} else {
			GoButton.GetComponent<tk2dButton>().messageName = "OnEnterClicked";
			ButtonText.GetComponent<tk2dTextMesh>().text = HB.Loc("arena_fight_button", "General");
			ButtonText.GetComponent<tk2dTextMesh>().Commit();
		}
	}

	/// <summary>
	/// Asks EventStreakBonusManager for the next reward and its threshold at the given streak. It
	/// then shows that threshold, a reward preview, and a bar filled by progress from the previous
	/// threshold to the next.
	/// </summary>
	public void SetupRightRewardBox(double StreakValue)
	{
		Grant NextReward = ServiceLocator.EventStreakBonusManager.GetNextReward(EventName, StreakValue);
		double NextThreshold = ServiceLocator.EventStreakBonusManager.GetNextThreshold(EventName, StreakValue);
		// Past the last threshold there is no next prize, and the bar shows full.
		if (NextReward == null)
		{
			NextThresholdName.SetActive(false);
			NextThresholdValue.SetActive(false);
			RewardIcon.SetActive(false);
			RewardBarFill.ClipRect = new Rect(0f, 0f, 1f, 1f);
			return;
		}

		string NextRewardEntityName = NextReward.EntityTemplateId;
		GameObject rewardTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(NextRewardEntityName);

		NextThresholdName.GetComponent<tk2dTextMesh>().text = HB.Loc("e_events_pvp1_next_threshold_title", "Events");
		NextThresholdName.GetComponent<tk2dTextMesh>().Commit();

		NextThresholdValue.GetComponent<tk2dTextMesh>().text = NextThreshold.ToString();
		NextThresholdValue.GetComponent<tk2dTextMesh>().Commit();

		string RewardIconEntityId = rewardTemplate.GetComponent<IconComponent>().Default;
		// Resource and loot table grants show the template's default icon, attached in the fetch
		// callback. Card grants build a card chiclet instead, marked as owned before when player
		// history records the card.
		if (NextReward.GrantType == "ResourceGrant" || NextReward.GrantType == "LootTableGrant")
		{
			RewardIconEntityId = rewardTemplate.GetComponent<IconComponent>().Default;
			ServiceLocator.ResourceCache.FetchIconComponentAsset(RewardIconEntityId, RewardIcon, prefab=>{
				RewardIcon.AddChild(prefab);
				prefab.gameObject.transform.localPosition = new Vector3(0f, 0f, -10f);
			});
		}
		if (NextReward.GrantType == "CardGrant")
		{
			string CardID = NextReward.EntityTemplateId;
			GameObject go = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
			go.GetComponent<CardPreviewChiclet>().ShowStats = false;
			if (GameState.Player.GetPlayerHistoryValue(CardID + "_owned") > 0)
			{
				go.GetComponent<CardPreviewChiclet>().HasOwnedBefore = true;
			}
			go.GetComponent<CardPreviewChiclet>().LoadChiclet(CardID, () => {});
			go.SetLayerRecursively(this.gameObject.layer);
			RewardIcon.AddChild(go);
			go.gameObject.transform.localPosition = new Vector3(0f, 0f, -10f);
		}

		// Example: previous threshold 10, next 30, streak 20 gives progress 10, span 20 and ratio
		// 0.5, so the clip rect shows the left half of the fill.
		double prev = ServiceLocator.EventStreakBonusManager.GetPreviousThreshold(EventName, StreakValue);
		double progress = (StreakValue - prev);
		double span = (NextThreshold - prev);
		float ratio = (float)(progress / span);
		// A streak of 0 always gives an empty bar, whatever the thresholds are.
		if (StreakValue == 0)
		{
			ratio = 0f;
		}
		RewardBarFill.ClipRect = new Rect(0f, 0f, ratio, 1f);
	}


	/// <summary>
	/// Subtracts PlayerNowTime from the event's "End" time and divides by 1000 before formatting,
	/// so a difference of 3600000 shows as 3600. An ended event shows the "motd_ended" text
	/// instead.
	/// </summary>
	private void updateTimeLeft()
	{
		Dictionary<string, long> events = ServiceLocator.EventsManager.GetCurrentEventTimes(EventName);
		long now = GameState.Player.PlayerNowTime;
		long timeDifference = (events["End"] - now) / 1000;

		if (GameState.Player.Events[EventName]["status"] == "over")
		{
			TimeLeft.gameObject.GetComponent<tk2dTextMesh>().text = HB.Loc("motd_ended");
		}
		else
		{
			TimeLeft.gameObject.GetComponent<tk2dTextMesh>().text = Util.FormatTime(System.Convert.ToDouble(timeDifference), true);
		}
		TimeLeft.gameObject.GetComponent<tk2dTextMesh>().Commit();
	}
}
