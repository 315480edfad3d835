/*
 * Shows a prompt asking the player to review the app and passes the answer to callbacks the caller
 * supplies. Open builds the popup from the resource cache, fills its five text meshes with
 * localized strings chosen by the incentive flag, commits them, stores both callbacks and hands
 * the popup to the popup service. Each button handler runs the matching callback, counts a stat
 * where it does so, and closes the popup.
 */
using System;
using UnityEngine;

public class RateAppPopup : PopupBehavior
{
    private System.Action m_reviewConfirmedCallback;
    private System.Action m_reviewCancelledCallback;
    public tk2dTextMesh DoReviewText;
    public tk2dTextMesh CancelReviewText;
    public tk2dTextMesh HeaderText;
    public tk2dTextMesh BodyText;
    public tk2dTextMesh TitleText;

    public Transform IncentiveAnchor;

    public static RateAppPopup Open(System.Action reviewConfirmedCallback, System.Action reviewCancelledCallback)
    {
        // Standard popup code
        RateAppPopup popup = ServiceLocator.ResourceCache.Create("RateAppPopup").GetComponent<RateAppPopup>();
        // The incentive flag picks the string keys and whether IncentiveAnchor is shown.
        // OnLetsGoButtonClicked reads the flag again to decide whether to queue a reward.
        if(GameConstants.RATE_APP_INCENTIVE_ENABLED)
        {
            popup.BodyText.text = Language.Get("app_review_incentivized_prequal_body", "General");
            popup.TitleText.text = Language.Get("app_review_incentivized_prequal_title", "General");  
            popup.HeaderText.text = Language.Get("app_review_incentivized_prequal_header", "General");   
            popup.DoReviewText.text = Language.Get("app_review_incentivized_yes_option", "General");
            popup.CancelReviewText.text = Language.Get("app_review_incentivized_no_option", "General");
            popup.IncentiveAnchor.gameObject.SetActive(true);
        }
        else
        {
            popup.BodyText.text = Language.Get("app_review_prequal_body", "General");
            popup.TitleText.text = Language.Get("app_review_prequal_title", "General");
            popup.HeaderText.text = Language.Get("app_review_prequal_header", "General");
            // In this branch the button labels come from HB.Loc rather than Language.Get.
            popup.DoReviewText.text = HB.Loc("app_review_yes_option", "General");
            popup.CancelReviewText.text = HB.Loc("app_review_no_option", "General");
            popup.IncentiveAnchor.gameObject.SetActive(false);
        }

        // Each mesh is committed once, after all five strings are assigned.
        popup.BodyText.Commit(false);
        popup.TitleText.Commit(false);
        popup.HeaderText.Commit(false);
        popup.DoReviewText.Commit(false);
        popup.CancelReviewText.Commit(false);
        // Either callback may be null; every handler checks before calling it.
        popup.m_reviewConfirmedCallback = reviewConfirmedCallback;
        popup.m_reviewCancelledCallback = reviewCancelledCallback;

        ServiceLocator.Popups.OpenPopup(popup);

        return popup;
    }

    public void OnLetsGoButtonClicked()
    {
        // With no confirm callback, the reward transaction and the stat are skipped too, but the
        // popup still closes.
        if(m_reviewConfirmedCallback != null)
        {
            // The reward is queued before the caller's callback runs.
            if(GameConstants.RATE_APP_INCENTIVE_ENABLED)
            {
                RateAppRewardTransaction transaction = new RateAppRewardTransaction();
                transaction.queue();
            }
            ServiceLocator.Stats.Count("PopUp.Rate.Rate");
            m_reviewConfirmedCallback();
        }
        this.Close();
    }

    public void OnNotNowButtonClicked()
    {
        if(m_reviewCancelledCallback != null)
        {
            m_reviewCancelledCallback();
        }
        // Unlike the close button, Not Now also counts a stat; both run the cancel callback.
        ServiceLocator.Stats.Count("PopUp.Rate.NotNow");
        this.Close();
    }

    public void OnCloseButtonClicked()
    {
        if(m_reviewCancelledCallback != null)
        {
            m_reviewCancelledCallback();
        }
        this.Close();
    }

    // Use this for initialization
    void Start ()
    {
    }
	
    // Update is called once per frame
    void Update ()
    {
        
    }

    public override void Show()
    {
        
    }

    /// <summary>
    /// Tear-down destroys the popup's GameObject, and each Open creates a fresh instance from the
    /// resource cache.
    /// </summary>
    public override void CleanUp()
    {
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Same string as the resource name passed to Create in Open.
    /// </summary>
    public override string PopupName { get { return "RateAppPopup"; } }
}
