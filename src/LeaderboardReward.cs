using System.Collections.Generic;

/// <summary>
/// The prize of one leaderboard placement: {"RewardType" (defaults to the loader's type),
/// "RewardString1" (label key), "Grants": [grant], and for a "guild" prize "MemberRewards": [tier]
/// (what each member gets, by tier) and "GuildRewards": [prize] (what the guild gets)}.
/// </summary>
public class LeaderboardReward
{
    public double Placement;
    public string RewardType;
    public string RewardString1;
    public List<Grant> RewardGrants = new List<Grant>();
    public List<LeaderboardReward> MemberRewards;
    public List<LeaderboardReward> GuildRewards;

    public void loadFromData(Dictionary<string, object> data, double placement, string type)
    {
        Placement = placement;
        RewardType = data.GetOrDefault("RewardType") as string ?? type;
        RewardString1 = data.GetOrDefault("RewardString1") as string;
        List<object> grants = data.GetOrDefault("Grants") as List<object> ?? new List<object>();
        foreach (object grant in grants)
        {
            RewardGrants.Add(Grant.CreateFromData((Dictionary<string, object>)grant));
        }
        MemberRewards = LoadList(data.GetOrDefault("MemberRewards") as List<object>, placement, "member");
        GuildRewards = LoadList(data.GetOrDefault("GuildRewards") as List<object>, placement, "guild");
    }

    private static List<LeaderboardReward> LoadList(List<object> list, double placement, string type)
    {
        if (list == null)
        {
            return null;
        }
        List<LeaderboardReward> rewards = new List<LeaderboardReward>();
        foreach (object item in list)
        {
            LeaderboardReward reward = new LeaderboardReward();
            reward.loadFromData((Dictionary<string, object>)item, placement, type);
            rewards.Add(reward);
        }
        return rewards;
    }
}
