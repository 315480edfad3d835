/*
 * Fills one tab of an EventsPopup for a horde event. It shows localized announcement and bonus
 * text, event art from the event's CompositeBundle, and the player's entry-key count or a
 * countdown to the next key. It also shows the time left in the event and progress toward the next
 * streak reward. Event identity is read on each access through ParentPopup (EventEntityID,
 * EventObj) and the EventsComponent's EntryKey. Setup builds the tab once from the bundle; Update
 * then calls Sync every half second to refresh the key display, the Go button's message and the
 * time left. Click handlers only open other popups.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HordeInfoTab : MonoBehaviour
{
    public EventsPopup ParentPopup;

    public GameObject PrizeContainer;

    public GameObject LeftAnnounceText;

    public GameObject RightAnnounceHeader;

    public GameObject RightBonusText1;
    public GameObject RightBonusText2;

    public GameObject EventDescription;
    public GameObject TimeLeft;    

    public GameObject GoButton;
    public GameObject ButtonIcon;
    public GameObject BonusIcon2;
    public GameObject ButtonText;

    public GameObject NextKeyTime;
    public GameObject NextKeyText;
    public GameObject NextKeyContainer;

    public GameObject AvailableContainer;
    public GameObject AvailableText;

    public GameObject EnlistButton;
    public GameObject EnlistButtonText;

       
    public GameObject RightRewardHeaderIcon;
    public GameObject RightRewardHeaderTitle;
    public GameObject RightRewardHeaderValue;

    public GameObject RightRewardObjectiveText;
    public GameObject RightRewardText;
    public GameObject RightRewardIcon;

    public tk2dClippedSprite RewardBarFill;

    public GameObject Background;

    public GameObject MainLogo;
    public GameObject SubLogo;

    protected float lastUpdate = 0f;

    /// <summary>
    /// Read live from ParentPopup, so it follows whichever event the popup currently holds.
    /// </summary>
    private string EventName
    {
        get
        {
            return ParentPopup.EventEntityID;
        }
    }

    private GameObject EventObj
    {
        get
        {
            return ParentPopup.EventObj;
        }
    }

    /// <summary>
    /// Resource id whose player value is the key count shown as available; ParentPopup also gets it
    /// as the item requirement.
    /// </summary>
    private string EntryKey
    {
        get
        {
            return EventObj.GetComponent<EventsComponent>().EntryKey;
        }
    }

    /// <summary>
    /// With a key count above zero, shows the count and restores the Go button through SetupButton.
    /// With no keys and the event not over, shows the time until the next key tick and points the
    /// Go button at OnNoConsumeItemClicked. With no keys and the event over, both containers keep
    /// their current state. The time left refreshes in every case.
    /// </summary>
    public void Sync()
    {
        double count = GameState.Player.GetResourceValue(EntryKey);
    
        if (count > 0)
        {
            this.AvailableText.GetComponent<tk2dTextMesh>().text = count.ToString();
            this.AvailableText.GetComponent<tk2dTextMesh>().Commit();
            this.NextKeyContainer.SetActive(false);
            this.AvailableContainer.SetActive(true);
            SetupButton();
        }
        else if(GameState.Player.Events[ParentPopup.EventEntityID]["status"] != "over")
        {
            this.AvailableContainer.SetActive(false);
            this.NextKeyContainer.SetActive(true);
            
            int timeMs = GameState.Player.GetTimeUntilNextTick(EntryKey);
            // GetTimeUntilNextTick returns milliseconds here; 90500 becomes 90.5 before
            // formatting.
            this.NextKeyTime.GetComponent<tk2dTextMesh>().text = Util.FormatTime(Convert.ToDouble(timeMs)/1000);
            this.NextKeyTime.GetComponent<tk2dTextMesh>().Commit();
            this.GoButton.GetComponent<tk2dButton>().messageName = "OnNoConsumeItemClicked";            
        }            
        
        updateTimeLeft();
    }

    void Update()
    {
        if (Time.time - lastUpdate > 0.5)
        {
            lastUpdate = Time.time;
            Sync();
        }
    }

    /// <summary>
    /// EventBundle supplies the prize frame, the key icon, the background and any same-bundle
    /// reward icon. The attribute icon comes separately from ParentPopup.GeneralBundle through the
    /// SetupAttrAsset callback.
    /// </summary>
    public void Setup(CompositeBundle EventBundle)
    {                   
        // goto prize icon
        GameObject PrizeRefObject = EventBundle.CreateObject("events_horde_prize_frame", false);
        PrizeRefObject.transform.parent = this.PrizeContainer.transform;
        PrizeRefObject.transform.localPosition = new Vector3(0, 0, -1f);
        PrizeRefObject.layer = this.PrizeContainer.layer;
        // The prize frame is parented and positioned but left inactive.
        PrizeRefObject.SetActive(false);
                                                 
        ParentPopup.GeneralBundle.Load(this.SetupAttrAsset);                

        // goto prize button icon
        GameObject GoToPrizeButtonIcon = EventBundle.CreateObject("icon_horde_key", false);
        GoToPrizeButtonIcon.transform.parent = this.ButtonIcon.transform;
        GoToPrizeButtonIcon.transform.localPosition = new Vector3(0, 0, -5f);
        GoToPrizeButtonIcon.layer = this.ButtonIcon.layer;

        // Enlist Buy Screen Button text
        this.EnlistButtonText.GetComponent<tk2dTextMesh>().text = HB.Loc("e_events_bounty1_enlist_button_text", "Events").ApplyMacros();
        this.EnlistButtonText.GetComponent<tk2dTextMesh>().Commit();

        // announce text - right
        this.RightAnnounceHeader.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_right_announce", "Events").ApplyMacros();
        this.RightAnnounceHeader.GetComponent<tk2dTextMesh>().Commit();

        // bonus text 1 - right
        this.RightBonusText1.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_right_bonus1", "Events").ApplyMacros();
        this.RightBonusText1.GetComponent<tk2dTextMesh>().Commit();
        // bonus text 2 - right        
        this.RightBonusText2.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_right_bonus2", "Events").ApplyMacros();
        this.RightBonusText2.GetComponent<tk2dTextMesh>().Commit();

        this.EventDescription.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_event_description", "Events").ApplyMacros();
        this.EventDescription.GetComponent<tk2dTextMesh>().Commit();

        string backgroundAssetName = EventObj.GetComponent<EventsComponent>().EventBackground;
        // Only the second ':'-separated segment of EventBackground is used as the object name, so
        // a value without a colon throws IndexOutOfRangeException.
        GameObject EventSpecificBackground = EventBundle.CreateObject(backgroundAssetName.Split(':')[1], false);
        this.Background.AddChild(EventSpecificBackground);
        EventSpecificBackground.transform.localPosition = Vector3.zero;

        this.LeftAnnounceText.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_left_announce", "Events").ApplyMacros();
        this.LeftAnnounceText.GetComponent<tk2dTextMesh>().Commit();

        this.NextKeyText.GetComponent<tk2dTextMesh>().text = HB.Loc("events_next_key", "Events").ApplyMacros();
        this.NextKeyText.GetComponent<tk2dTextMesh>().Commit();

        // Logo text is replaced only when the localization key exists; otherwise the existing text
        // stays.
        if (HB.HasKey(EventName + "_event_main_logo", "Events"))
        {
            MainLogo.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_event_main_logo", "Events").ApplyMacros();
            MainLogo.GetComponent<tk2dTextMesh>().Commit();
        }

        if (HB.HasKey(EventName + "_event_sub_logo", "Events"))
        {
            SubLogo.GetComponent<tk2dTextMesh>().text = HB.Loc(EventName + "_event_sub_logo", "Events").ApplyMacros();
            SubLogo.GetComponent<tk2dTextMesh>().Commit();
        }

        updateTimeLeft();

        double count = GameState.Player.GetResourceValue(EntryKey);
        // This tells the parent popup that entry requires the event's keys.
        this.ParentPopup.ItemRequirementEntityId = EntryKey;
        //goto prize button text
        if (count > 0)
        {
            // Unlike Sync, this branch does not activate AvailableContainer; it stays as it was
            // until the first Sync.
            this.AvailableText.GetComponent<tk2dTextMesh>().text = count.ToString();
            this.AvailableText.GetComponent<tk2dTextMesh>().Commit();
            this.NextKeyContainer.SetActive(false);
        }
        else
        {
            this.AvailableContainer.SetActive(false);
            this.NextKeyContainer.SetActive(true);
        }

        // Both ExtraData entries are created with 0 when missing, so later reads find them.
        // totalCurrencyEarned is the streak value that drives the reward header and the reward
        // box.
        double bestrun = 0;
        if (GameState.Player.CurrentEvents[EventName].ExtraData.ContainsKey("bestCurrencyRun"))
        {
            bestrun = Convert.ToDouble(GameState.Player.CurrentEvents[EventName].ExtraData["bestCurrencyRun"]);
        }
        else
        {
            GameState.Player.CurrentEvents[EventName].ExtraData.Add("bestCurrencyRun", 0);
            bestrun = 0;
        }

        double streak = 0;
        if (GameState.Player.CurrentEvents[EventName].ExtraData.ContainsKey("totalCurrencyEarned"))
        {
            streak = Convert.ToDouble(GameState.Player.CurrentEvents[EventName].ExtraData["totalCurrencyEarned"]);
        }
        else
        {
            GameState.Player.CurrentEvents[EventName].ExtraData.Add("totalCurrencyEarned", 0);
            streak = 0;
            
        }
        RightRewardHeaderValue.GetComponent<tk2dTextMesh>().text = streak.ToString();
        RightRewardHeaderValue.GetComponent<tk2dTextMesh>().Commit();
        SetupRightRewardBox(EventBundle, streak);
        SetupButton();

        // Runs after the reward box and the button setup, so an ended event hides the countdown,
        // the next-reward details and the enlist button regardless of what those steps showed.
        if (GameState.Player.Events[ParentPopup.EventEntityID]["status"] == "over")
        {
            this.NextKeyContainer.SetActive(false);
            this.NextKeyTime.SetActive(false);
            this.RightRewardObjectiveText.SetActive(false);
            this.RightRewardText.SetActive(false);
            this.RightRewardIcon.SetActive(false);
            this.EnlistButton.SetActive(false);
        }
    }

    /// <summary>
    /// On the world map, the Go button sends OnEnterClicked and its label becomes the fight text.
    /// Elsewhere it sends OnGoNowClicked and the label is left unchanged.
    /// </summary>
    public void SetupButton()
    {
        if (ParentPopup.OnWorldMap)
        {
            GoButton.GetComponent<tk2dButton>().messageName = "OnEnterClicked";
            ButtonText.GetComponent<tk2dTextMesh>().text = HB.Loc("arena_fight_button", "General");
            ButtonText.GetComponent<tk2dTextMesh>().Commit();
        }
        else
            GoButton.GetComponent<tk2dButton>().messageName = "OnGoNowClicked";
    }

    /// <summary>
    /// Callback for GeneralBundle.Load in Setup; places the attribute icon under BonusIcon2, on
    /// that object's layer.
    /// </summary>
    public void SetupAttrAsset(CompositeBundle bundle)
    {
        GameObject attrIconInstance = bundle.CreateObject("events_general_attributes_icon", false);
        attrIconInstance.transform.parent = BonusIcon2.transform;
        attrIconInstance.transform.localPosition = new Vector3(0, 0, -5f);
        attrIconInstance.layer = BonusIcon2.layer;
    }

    /// <summary>
    /// Asks EventStreakBonusManager for the next reward and threshold above StreakValue. It shows
    /// the threshold number and the reward's icon, then clips the bar to the progress between the
    /// previous and next thresholds.
    /// </summary>
    public void SetupRightRewardBox(CompositeBundle eventBundle, double StreakValue)
    {   
        // next attainable reward
        Grant nextReward = ServiceLocator.EventStreakBonusManager.GetNextReward(EventName, StreakValue);

        // next threshold
        double nextThreshold = ServiceLocator.EventStreakBonusManager.GetNextThreshold(EventName, StreakValue);
        // Past the last threshold there is no next prize, and the bar shows full.
        if (nextReward == null)
        {
            RightRewardText.SetActive(false);
            RightRewardObjectiveText.SetActive(false);
            RightRewardIcon.SetActive(false);
            RewardBarFill.ClipRect = new Rect(0, 0, 1, 1);
            return;
        }

        string rewardName = nextReward.EntityTemplateId;

        // rewardEnt is dereferenced below for its IconComponent before the grant type is checked,
        // so every reward, card grants included, needs this template.
        GameObject rewardEnt = ServiceLocator.EntityTemplates.getEntityTemplateByName(rewardName, false);
        string nextThresholdString = HB.Loc("e_events_pvp1_next_threshold_title", "Events");      

        RightRewardText.GetComponent<tk2dTextMesh>().text = nextThresholdString;
        RightRewardText.GetComponent<tk2dTextMesh>().Commit();

        // update objective text - number        
        RightRewardObjectiveText.GetComponent<tk2dTextMesh>().text = nextThreshold.ToString();
        RightRewardObjectiveText.GetComponent<tk2dTextMesh>().Commit();

        string reward_icon = rewardEnt.GetComponent<IconComponent>().Default;

        // next reward is a resource
        if (nextReward.GrantType == "ResourceGrant" || nextReward.GrantType == "LootTableGrant")
        {
            reward_icon = rewardEnt.GetComponent<IconComponent>().Default;

            // An icon id with a colon is built from eventBundle only when its first segment equals
            // the event's BundleName; a colon id from any other bundle shows no icon. An id
            // without a colon is fetched through ResourceCache and attached in its callback.
            if (reward_icon.Contains(":"))
            {
                string[] icon_parts = reward_icon.Split(':');

                // the event asset we need is the same type of event asset we loaded. It should be safe to loaded from the CompositeBundle reference we are given
                if (icon_parts[0] == EventObj.GetComponent<EventsComponent>().BundleName)
                {
                    GameObject rewardObj = eventBundle.CreateObject(icon_parts[1], false);
                    this.RightRewardIcon.AddChild(rewardObj);
                    rewardObj.transform.localPosition = new Vector3(0, 0, -10f);
                }
            }
            else
            {
                ServiceLocator.ResourceCache.FetchIconComponentAsset(reward_icon, this.RightRewardIcon,
                    delegate(GameObject prefab)
                    {
                        this.RightRewardIcon.AddChild(prefab);
                        prefab.gameObject.transform.localPosition = new Vector3(0, 0, -10f);
                    });
            } 
        }

        // Card rewards show a preview chiclet with stats hidden, marked as owned when player
        // history records the card, and moved to this tab's layer. Grant types other than these
        // three show no icon.
        if (nextReward.GrantType == "CardGrant")
        {
            bool showCardStats = false;
            string cardTemplateId = nextReward.EntityTemplateId;

            GameObject chiclet = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
            chiclet.GetComponent<CardPreviewChiclet>().ShowStats = showCardStats;
            if (GameState.Player.GetPlayerHistoryValue(cardTemplateId + "_owned") > 0)
                chiclet.GetComponent<CardPreviewChiclet>().HasOwnedBefore = true;

            chiclet.GetComponent<CardPreviewChiclet>().LoadChiclet(cardTemplateId, delegate() { });
            chiclet.SetLayerRecursively(this.gameObject.layer);

            RightRewardIcon.AddChild(chiclet);

            chiclet.gameObject.transform.localPosition = new Vector3(0, 0, -10f);
           
        }

        // Fill is progress across the current threshold band: previous 100, next 250 and streak
        // 175 give 75 / 150 = 0.5. A zero streak is forced to an empty bar.
        double previous = ServiceLocator.EventStreakBonusManager.GetPreviousThreshold(EventName, StreakValue);
        double progress = StreakValue - previous;
        double range = nextThreshold - previous;
        float fill = (float)(progress / range);
        if (StreakValue == 0)
        {
            fill = 0.0f;
        }
        RewardBarFill.ClipRect = new Rect(0, 0, fill, 1);
    }


    // Handlers

    public void OnEventInfoClicked()
    {
        EventRulesPopup.Open(this.EventName);
    }

    public void OnEnlistClicked()
    {
        ShopPopup.Open("Heroes");
    }

    public void OnInfoClicked()
    {
        EventPackInfoPopupv2.Open(EventName);
    }

    /// <summary>
    /// Reads the streak without creating the ExtraData entry, and passes 0 when it is missing.
    /// </summary>
    public void OnAllPrizesClicked()
    {
        double streak = 0;
        if (GameState.Player.CurrentEvents[EventName].ExtraData.ContainsKey("totalCurrencyEarned"))
        {
            streak = Convert.ToDouble(GameState.Player.CurrentEvents[EventName].ExtraData["totalCurrencyEarned"]);
        }
        EventThresholdRewardsPopup.Open(streak, EventName);
    }

    /// <summary>
    /// The gap between End and PlayerNowTime is integer-divided by 1000 before formatting, so
    /// 125999 shows as 125. An event whose status is over shows the localized motd_ended text
    /// instead.
    /// </summary>
    private void updateTimeLeft()
    {
        Dictionary<string, long> eventTimes = ServiceLocator.EventsManager.GetCurrentEventTimes(this.EventName);
        long now = GameState.Player.PlayerNowTime;

        long duration = (eventTimes["End"] - now) / 1000;
        if (GameState.Player.Events[this.EventName]["status"] == "over")
        {
            TimeLeft.gameObject.GetComponent<tk2dTextMesh>().text = HB.Loc("motd_ended");                
        }
        else
        {
            TimeLeft.gameObject.GetComponent<tk2dTextMesh>().text = Util.FormatTime(Convert.ToDouble(duration));                
        }
                    
        TimeLeft.gameObject.GetComponent<tk2dTextMesh>().Commit();
    }
}
