/*
 * Shows the result of a finished guild raid: the boss name and art, a scrollable attacker
 * leaderboard and the player's rewards. Open creates the prefab, sets RaidID, runs Setup and shows
 * the popup; Setup reads the guild's raid and reward records for that id, so RaidID must be set
 * first. Setup also builds the rows, starts loading the boss bundle, and then either queues a
 * reward claim or fills rewards from stored grants or the player's reward log. The boss art and
 * the claimed rewards arrive later through OnRaidBossLoaded and onClaimRewards. OnCloseClicked
 * refreshes the raids tab if it is shown, then ejects the bundle and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaidCompletePopup : PopupBehavior
{
    private const float ACTIVE_RAID_HEIGHT = 80.0f;
    public GameObject TitleTextGO;
    public CompositeBundle RaidBossBundle;
    public GameObject IconAnchor;
    public List<GameObject> RewardIcons;
    public List<tk2dTextMesh> RewardQuantities;
    public GameObject NoRewardLabel;

    public string RaidID;
    public tk2dTextMesh RaidBossName;

    public tk2dUIScrollableArea RaidPartyPanel;

    protected RaidRewardEntry RaidReward;

    public static RaidCompletePopup Open(string raidId)
    {
        GameObject popup_go = ServiceLocator.ResourceCache.Create("RaidCompletePopup");
        RaidCompletePopup popup = popup_go.GetComponent<RaidCompletePopup>();
        popup.RaidID = raidId;
        popup.Setup();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void Setup()
    {
        Guild guild = GameState.Player.Guild;
        RaidEntry raid = guild.Raids[RaidID];

        GameObject raid_go = ServiceLocator.EntityTemplates.getEntityTemplateByName(RaidID);
        RaidComponent raidComponent = raid_go.GetComponent<RaidComponent>();

        RaidBossName.text = HB.LocWithParams("guildraid_bossDefeated", "General", Hash.Create("raidBoss", HB.Loc(raidComponent.RaidBossId, "Cards")));
        RaidBossName.Commit();

        RaidReward = GameState.Player.Guild.RaidRewards[RaidID];

        RaidAttacker playerData = DictionaryExtensions.GetOrDefault<string, RaidAttacker>(RaidReward.Attackers, GameState.Authentication.PlatformUserId);
        // Only the player's own row, with its stored rank, is shown when the player's attacker
        // record has a positive timestamp, leaderboard "1", and a timestamp earlier than the raid
        // start.
        bool ownRowOnly = playerData != null && playerData.TimeStamp > 0 && playerData.leaderboard == "1" && playerData.TimeStamp < raid.RaidStartTime;
        if (ownRowOnly)
        {
            // display raid leaderboard
            GuildMember member = GameState.Player.Guild.MemberById[GameState.Authentication.PlatformUserId];
            SocialData socialData = member.UserData;
            GameObject entryGO = ServiceLocator.ResourceCache.Create("EventsLeaderboardEntry");
            entryGO.GetComponent<tk2dUIItem>().ManuallySetParent(RaidPartyPanel.GetComponent<tk2dUIItem>());
            entryGO.GetComponent<BoxCollider>().size = new Vector3(620, ACTIVE_RAID_HEIGHT, 0);
            entryGO.GetComponent<BoxCollider>().center = Vector3.zero;
            EventsLeaderboardEntry entry = entryGO.GetComponent<EventsLeaderboardEntry>();
            entry.Setup(socialData.ScreenName, playerData.rank, playerData.DamageInflicted, socialData, null, "raid");

            entryGO.transform.parent = RaidPartyPanel.contentContainer.transform;
            entryGO.transform.localPosition = new Vector3(0, 0, -1);
        }
        else
        {
            // Ranks follow the sorted list position, while row positions count only shown members.
            // Example: if the second attacker has left the guild, the third attacker shows rank 3
            // in the second row, at y = -80.
            List<string> attackerIds = raid.getSortedAttackers();
            int i = 0;
            for(int j = 0; j < attackerIds.Count; j++)
            {
                string attackerId = attackerIds[j];
                GuildMember member = DictionaryExtensions.GetOrDefault<string, GuildMember>(GameState.Player.Guild.MemberById, attackerId);
                if (member == null)
                {
                    continue;
                }
                SocialData socialData = member.UserData;
                GameObject entryGO = ServiceLocator.ResourceCache.Create("EventsLeaderboardEntry");
                entryGO.GetComponent<tk2dUIItem>().ManuallySetParent(RaidPartyPanel.GetComponent<tk2dUIItem>());
                // scale the colliders to fit this
                entryGO.GetComponent<BoxCollider>().size = new Vector3(620, ACTIVE_RAID_HEIGHT, 0);
                entryGO.GetComponent<BoxCollider>().center = Vector3.zero;
                EventsLeaderboardEntry entry = entryGO.GetComponent<EventsLeaderboardEntry>();

                entry.Setup(socialData.ScreenName, j + 1, raid.Attackers[attackerId].DamageInflicted, socialData, null, "raid");

                entryGO.transform.parent = RaidPartyPanel.contentContainer.transform;
                entryGO.transform.localPosition = new Vector3(0, -1 * (i++) * ACTIVE_RAID_HEIGHT, -1);
            }

            // Length counts every attacker, including skipped ones, plus 5%; for example, 4
            // attackers give 336.
            RaidPartyPanel.ContentLength = attackerIds.Count * ACTIVE_RAID_HEIGHT * 1.05f;
        }

        RaidBossBundle = new CompositeBundle();
        RaidBossBundle.bundleName = "Guilds-Raids";
        RaidBossBundle.Load(new BundleLoaded(this.OnRaidBossLoaded));

        var loggedRewards = GameState.Player.RaidRewardLog.GetOrDefault(RaidID, new List<Grant>());
        // A claim is queued when the stored reward predates this raid's start, or when the player
        // has an attacker timestamp; the rewards are then filled in by onClaimRewards.
        if (RaidReward.RaidRewardTime < raid.RaidStartTime || (playerData != null && playerData.TimeStamp > 0))
        {
            ClaimRaidRewardsTransaction trans = new ClaimRaidRewardsTransaction(RaidID);
            trans.SuccessCallback = new TransactionSuccessHandler(this.onClaimRewards);
            trans.queue();
        }
        else if(RaidReward.RewardGrants != null && RaidReward.RewardGrants.Count > 0)
        {
            // Shown rewards are capped by the number of icon slots.
            int rewardsCount = Math.Min(RewardIcons.Count, RaidReward.RewardGrants.Count);
            for (int i = 0; i < rewardsCount; i++)
            {
                setupReward(RaidReward.RewardGrants[i], i);
            }
        }
        else if(loggedRewards.Count > 0)
        {
            int rewardsCount = Math.Min(RewardIcons.Count, loggedRewards.Count);
            for(int i = 0; i < rewardsCount; i++)
            {
                setupReward(loggedRewards[i], i);
            }
        }
        else
        {
            NoRewardLabel.SetActive(true);
        }
    }

    public void OnRaidBossLoaded(CompositeBundle cb)
    {
        if (this.gameObject != null)
        {
            GameObject raid_go = ServiceLocator.EntityTemplates.getEntityTemplateByName(RaidID);
            RaidComponent raidComponent = raid_go.GetComponent<RaidComponent>();

            GameObject raidBoss_go = ServiceLocator.EntityTemplates.getEntityTemplateByName(raidComponent.RaidBossId);
            StatisticsComponent stats = raidBoss_go.GetComponent<StatisticsComponent>();

            // The boss art is chosen from the bundle by the boss's affinity and shown at half
            // scale under IconAnchor.
            GameObject raidBoss = cb.CreateObject(stats.Affinity, false);
            raidBoss.GetComponent<tk2dSprite>().scale = 0.5f * Vector3.one;
            raidBoss.transform.parent = IconAnchor.transform;
            raidBoss.transform.localPosition = Vector3.zero;
            raidBoss.layer = gameObject.layer;
        }
    }

    public void onClaimRewards(BaseTransaction txn)
    {
        ClaimRaidRewardsTransaction trans = (ClaimRaidRewardsTransaction)txn;
        // Re-reads the guild's reward record for this raid, which now holds the claimed grants.
        RaidReward = GameState.Player.Guild.RaidRewards[RaidID];
        int rewardsCount = Math.Min(RewardIcons.Count, RaidReward.RewardGrants.Count);
        NoRewardLabel.SetActive(rewardsCount == 0);

        for (int i = 0; i < rewardsCount; i++)
        {
            setupReward(RaidReward.RewardGrants[i], i);
        }
    }

    public void setupReward(Grant grant, int i)
    {
        GameObject reward_go = ServiceLocator.EntityTemplates.getEntityTemplateByName(grant.EntityTemplateId);
        string iconName = reward_go.GetComponent<IconComponent>().Default;

        RewardIcons[i].SetActive(true);
        // A count is shown only above one, for example "x3".
        RewardQuantities[i].text = grant.Quantity > 1 ? "x" + grant.Quantity : string.Empty;
        RewardQuantities[i].Commit();
        ServiceLocator.ResourceCache.FetchIconComponentAsset(iconName, RewardIcons[i], new AssetReady((GameObject icon) =>
        {
            RewardIcons[i].AddChild(icon);
            icon.transform.localPosition = new Vector3(0, 0, -1);
            // Icons whose name contains "gear" are scaled to 0.5, and all others to 0.8.
            float scale = iconName.Contains("gear") ? 0.5f : 0.8f;
            icon.transform.localScale = new Vector3(scale, scale, 1);
        }));
    }

    public void OnCloseClicked()
    {
        GuildManagementPopup popup = ServiceLocator.Popups.GetShownPopup<GuildManagementPopup>() as GuildManagementPopup;
        if (popup != null)
        {
            // update the raids list
            popup.RaidTab.updateAllRaids();
        }

        // The bundle loaded in Setup is released before the popup closes.
        RaidBossBundle.Eject();
        Close();
    }

    public override string PopupName
    {
        get{ return "RaidCompletePopup"; }
    }
}
