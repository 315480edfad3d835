using System.Collections.Generic;

/// <summary>
/// A reward table by threshold, read from {"threshold": [grant, ...]} (a single grant may stand
/// for its list). StreakRewards holds one entry per grant, ascending by threshold; KeyList the
/// thresholds.
/// </summary>
public class StreakRewardsComponent : BaseComponent
{
    public List<int> KeyList = new List<int>();
    public List<StreakReward> StreakRewards = new List<StreakReward>();

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        KeyList = new List<int>();
        StreakRewards = new List<StreakReward>();
        if (componentData == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> pair in componentData)
        {
            int threshold;
            if (!int.TryParse(pair.Key, out threshold))
            {
                continue;
            }
            List<object> grants = pair.Value as List<object> ?? new List<object> { pair.Value };
            foreach (object grant in grants)
            {
                StreakRewards.Add(new StreakReward(threshold, Grant.CreateFromData(grant as Dictionary<string, object>)));
            }
            if (!KeyList.Contains(threshold))
            {
                KeyList.Add(threshold);
            }
        }
        KeyList.Sort();
        // A stable sort keeps the data's order of the grants within one threshold.
        List<StreakReward> sorted = new List<StreakReward>();
        foreach (int threshold in KeyList)
        {
            sorted.AddRange(StreakRewards.FindAll(delegate(StreakReward r) { return r.StreakNumber == threshold; }));
        }
        StreakRewards = sorted;
    }

    /// <summary>
    /// The grants of exactly this threshold.
    /// </summary>
    public List<Grant> GetRewardForStreak(int streakNumber)
    {
        List<Grant> grants = new List<Grant>();
        foreach (StreakReward reward in StreakRewards)
        {
            if (reward.StreakNumber == streakNumber)
            {
                grants.Add(reward.StreakGrant);
            }
        }
        return grants;
    }

    /// <summary>
    /// The grants of every threshold crossed going from streakBefore to streakAfter: those in
    /// (streakBefore, streakAfter].
    /// </summary>
    public List<Grant> GetRewardForStreak(double streakBefore, double streakAfter)
    {
        List<Grant> grants = new List<Grant>();
        foreach (StreakReward reward in StreakRewards)
        {
            if (streakBefore < reward.StreakNumber && reward.StreakNumber <= streakAfter)
            {
                grants.Add(reward.StreakGrant);
            }
        }
        return grants;
    }
}
