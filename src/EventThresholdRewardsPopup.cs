/*
 * Lists an event's currency-threshold rewards in a scrollable two-column grid. Open stores the
 * player's earned total and the event id; Start then resolves the EventsComponent, sets the title,
 * and builds one ThresholdRewardItem for each grant at each threshold of the
 * StreakRewardsComponent named by CurrencyTotalRewards. An item is marked achieved when its
 * threshold is at or below the earned total. LayoutRewards then moves the items into the scroll
 * area's content container and sets the scroll length from the number of rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventThresholdRewardsPopup : PopupBehavior 
{
	public string EventName;
	public EventsComponent ec;
	public GameObject TitleText;
    public GameObject RewardItemContainer;
	public tk2dUIScrollableArea PrizeScrollArea;
    // Filled with the rows made at run time; the prefab holds none.
    [NonSerialized] public List<GameObject> RewardItems = new List<GameObject>();
    /// <summary>
    /// Set only by Open, before Start reads it in SetupRewards.
    /// </summary>
    private double CurrentCurrencyEarned;
	
    private float REWARD_WIDTH = 370;
    private float REWARD_HEIGHT = 130;

	void Start ()
	{
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(EventName, false);
		ec = template.GetComponent<EventsComponent>();

        TitleText.GetComponent<tk2dTextMesh>().text = HB.Loc(ec.LocPrefix + "_threshold_rewards_header", "Events");
        TitleText.GetComponent<tk2dTextMesh>().Commit();
        SetupRewards();
    }

    private void SetupRewards()
    {
        string rewardId = ec.CurrencyTotalRewards;
        GameObject streakGo = ServiceLocator.EntityTemplates.getEntityTemplateByName(rewardId, false);
        StreakRewardsComponent streakComponent = streakGo.GetComponent<StreakRewardsComponent>();
        // Items follow KeyList order, and each grant in a tier becomes its own item, so a tier
        // with three grants gives three items with the same level.
        foreach (int level in streakComponent.KeyList)
        {
            List<Grant> rewards = streakComponent.GetRewardForStreak(level);

            foreach(Grant grant in rewards)
            {
                GameObject rewardItem = ServiceLocator.ResourceCache.Create("ThresholdRewardItem");
                // colorize if the level is < that the player has
                bool isAchieved = false;
                // A tier counts as reached when it is at or below the earned total, as the
                // rewards are granted, so 99.6 earned does not reach 100.
                if (level <= CurrentCurrencyEarned)
                {
                    isAchieved = true;
                }

                // MyLayer is set before Setup so that the item already has its layer when Setup
                // runs.
                rewardItem.GetComponent<ThresholdRewardItem>().MyLayer = GameConstants.DIALOG_3_LAYER;
                rewardItem.GetComponent<ThresholdRewardItem>().Setup(level, grant, EventName, isAchieved);
                RewardItems.Add(rewardItem);
            }
        }
        LayoutRewards();
    }

    public void LayoutRewards()
    {
        int column = 0;
        int row = 0;
        int rowCount = 0;

        // Items fill the left column, then the right, then move down a row. The rowCount variable
        // counts how many rows have been started.
        foreach (GameObject item in RewardItems)
        {
            item.transform.parent = this.PrizeScrollArea.contentContainer.transform;
            item.transform.localPosition = GetLayoutLocation(column, row);
            item.gameObject.SetLayerRecursively(GameConstants.DIALOG_3_LAYER);
            if (column == 0)
            {
                rowCount++;
                column++;
            }
            else
            {
                column = 0;
                row++;
            }
        }

        // Five items go to (0,0), (370,0), (0,-130), (370,-130) and (0,-260), so rowCount is 3 and
        // ContentLength is 260. With no items rowCount stays 0 and the length is -130.
        float maxScroll = ((rowCount-1) * REWARD_HEIGHT);
        PrizeScrollArea.ContentLength = maxScroll;
    }

    /// <summary>
    /// Each column is 370 units wide and each row 130 units tall, growing downward, at z -50.
    /// </summary>
    Vector3 GetLayoutLocation(int col, int row)
    {
        float yOffset = -1 * row * REWARD_HEIGHT;
        float xOffset = col * REWARD_WIDTH;
        Vector3 position = new Vector3(xOffset, yOffset, -50);
        return position;
    }



    #region Popup Opening

    /// <summary>
    /// The earned total must be given here because SetupRewards compares each threshold against it
    /// during Start.
    /// </summary>
    public static EventThresholdRewardsPopup Open(double currentTotalCurrency, string eventId)
    {
        GameObject viewObject = ServiceLocator.ResourceCache.Create("EventThresholdRewardsPopup");
        EventThresholdRewardsPopup popup = viewObject.GetComponent<EventThresholdRewardsPopup>();
        popup.CurrentCurrencyEarned = currentTotalCurrency;
		popup.EventName = eventId;
        ServiceLocator.Popups.OpenPopup(popup);
		return popup;
	}

	#endregion Popup Opening

	#region Popup Overrides

    public override void HandleEscapeIntent()
	{
		Close();
	}

	#endregion Popup Overrides

	#region Event Handling

	void OnOkayClicked()
	{
		Close();
	}

    void OnCloseClicked()
	{
		Close();
	}

	#endregion Event Handling

	#region Popup Overrides

	public override void CleanUp()
	{
		// Only the popup object is destroyed; RewardItems is not cleared.
		UnityEngine.Object.DestroyObject(gameObject);
	}

	public override string PopupName { get { return "EventThresholdRewardsPopup"; } }

    
    public override bool ShowHUD
    {
        get
        {
            return ServiceLocator.SceneManager.getActiveScene().HUDEnabled;
        }
    }
	#endregion Popup Overrides
}
