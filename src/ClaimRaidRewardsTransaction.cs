using System.Collections.Generic;

/// <summary>
/// Claims the player's rewards of a finished guild raid. The reply's "reward" becomes the guild's
/// RaidRewards entry for the raid, and its grants are given to the player.
/// </summary>
public class ClaimRaidRewardsTransaction : BaseTransaction
{
    public string RaidId;
    public RaidRewardEntry Reward;

    public ClaimRaidRewardsTransaction(string raidId)
        : base("guild", "claimRaidRewards")
    {
        RaidId = raidId;
        Args["raidId"] = raidId;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        if (data.GetSubtree("reward") == null)
        {
            return;
        }
        Reward = new RaidRewardEntry(data.GetSubtree("reward"));
        if (GameState.Player.Guild != null)
        {
            GameState.Player.Guild.RaidRewards[RaidId] = Reward;
        }
        if (data.SafeGetBool("granted", false))
        {
            foreach (Grant grant in Reward.RewardGrants)
            {
                grant.DoGrant("GuildRaid");
            }
        }
    }
}
