/*
 * Lazily created singleton popup listing a guild leaderboard reward: one tier row per member
 * reward stacked down from the content anchor, plus the first guild reward in a fixed entry. Show
 * activates the popup and registers it with the popup service before validating, so a null or
 * non-guild reward closes it straight away. The header text depends on whether the player's
 * primary event is a resource hunt. CleanUp clears the static instance and destroys the object, so
 * the next Instance access creates a fresh one.
 */
using System;
using UnityEngine;

public class GuildLeaderboardRewardPopup : PopupBehavior
{
    private static GuildLeaderboardRewardPopup m_Instance;

    //OBJECTS

    public LeaderboardReward reward;

    //ELEMENTS

    public GameObject TitleTextGO;
    public GameObject HeaderTextGO;
    public GameObject IndividualPrizesTextGO;

    public GameObject GuildRewardEntryGO;

    public GameObject ContentAnchorGO;

    public EventsComponent EventObj;


    //INTERNAL VARS

    private float PackageTierStartX = 487;
    private float PackageTierStartY = -140;
    private float PackageTierSpacing = -120;

    public static GuildLeaderboardRewardPopup Instance
    {
        get
        {
            if (m_Instance == null)
            {
                // Created inactive; Show activates it.
                GameObject instanceObject = ServiceLocator.ResourceCache.Create("GuildLeaderboardRewardPopup");
                instanceObject.SetActive(false);
                m_Instance = instanceObject.GetComponent<GuildLeaderboardRewardPopup>();
            }

            return m_Instance;
        }
    }

    public override void HandleEscapeIntent()
    {
        OnCloseClicked();
    }

    public override String PopupName
    {
        get { return "GuildLeaderboardRewardPopup"; }
    }

    //---INIT

    public void Show(LeaderboardReward reward)
    {
        gameObject.SetActive(true);
        ServiceLocator.Popups.OpenPopup(this);
        this.reward = reward;

        if(reward == null) //reward shouldnt be null unless there was a mistake in accessing it
        {
            Close();
            return;
        }

        if(reward.RewardType != "guild") //just in case there is invalid data given from above
        {
            Close();
            return;
        }

        if (this.reward.MemberRewards != null)
        {
            SetupMemberRewards();
        }

        SetupGuildRewards();

        TitleTextGO.Loc("guild_event_package_info_title", "General");

        EventObj = GameState.Player.PrimaryEvent;
        // Resource hunts use a header key built from the event's entity template ID plus
        // "_package_info_header".
        var isResourceHunt = (EventObj.EventSubType != null && EventObj.EventSubType == "resource-hunt");
        if(isResourceHunt)
        {
            HeaderTextGO.Loc(EventObj.gameObject.GetEntityTemplateId() + "_package_info_header", "General");
        }
        else
        {
            HeaderTextGO.Loc("guild_event_package_info_header", "General");
        }

        IndividualPrizesTextGO.Loc("guild_event_package_individual_prizes", "General");
    }

    public void SetupMemberRewards()
    {
        for (int i = 0; i < reward.MemberRewards.Count; i++)
        {
            GameObject guildLeaderboardPackageTierGO = ServiceLocator.ResourceCache.Create("GuildLeaderboardPackageTier");

            guildLeaderboardPackageTierGO.transform.parent = ContentAnchorGO.transform;

            // e.g. i = 0 gives y = -140 and i = 2 gives -140 + 2 × -120 = -380; x stays 0.
            var yOffset = PackageTierStartY + (PackageTierSpacing * i);
            guildLeaderboardPackageTierGO.transform.localPosition = new Vector3(0, yOffset, -1);

            // SETUP
            guildLeaderboardPackageTierGO.GetComponent<GuildLeaderboardPrizeEntry>().Setup(reward.MemberRewards[i]);
        }
    }

    public void SetupGuildRewards()
    {
        // Only the first entry of GuildRewards is shown.
        GuildRewardEntryGO.GetComponent<GuildLeaderboardPrizeEntry>().Setup(reward.GuildRewards[0]);
    }

    //---

    public void OnCloseClicked()
    {
        Close();
    }

    public override void CleanUp()
    {
        m_Instance = null;

        // Unity's overloaded null check skips the destroy when the object is already gone.
        if (this != null && gameObject != null)
            DestroyObject(gameObject);
    }
}
