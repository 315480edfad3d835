using System.Collections.Generic;

/// <summary>
/// The player's rewards of a guild raid: {"rewardTime" (ms of the last claim), "attackers":
/// {userId: attacker}, "grants": [grant]}.
/// </summary>
public class RaidRewardEntry
{
    public double RaidRewardTime;
    public Dictionary<string, RaidAttacker> Attackers = new Dictionary<string, RaidAttacker>();
    public List<Grant> RewardGrants = new List<Grant>();

    public RaidRewardEntry()
    {
    }

    public RaidRewardEntry(Dictionary<string, object> data)
    {
        RaidRewardTime = data.SafeGetDouble("rewardTime", 0);
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("attackers") ?? new Dictionary<string, object>())
        {
            Attackers[pair.Key] = new RaidAttacker((Dictionary<string, object>)pair.Value);
        }
        List<object> grants = data.GetOrDefault("grants") as List<object> ?? new List<object>();
        foreach (object grant in grants)
        {
            RewardGrants.Add(Grant.CreateFromData((Dictionary<string, object>)grant));
        }
    }
}
