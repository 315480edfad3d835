/*
 * Parses each key of the component data as a placement rank and builds that rank's reward, keeping
 * KeyList and Rewards as parallel lists in the data's enumeration order.
 */
using System.Collections.Generic;

[System.Serializable]
public class LeaderboardRewardsComponent : BaseComponent
{
    public List<int> KeyList;
    public List<LeaderboardReward> Rewards; // A list of rewards per placement rank.

    public LeaderboardRewardsComponent()
    {
    }
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        if (componentData == null)
        {
            GameLog.fatal("WTF " + entityName);
        }
        Rewards = new List<LeaderboardReward>();
        KeyList = new List<int>();

        foreach (var val in componentData)
        {
            int placement = System.Convert.ToInt32(val.Key);
            KeyList.Add(placement);

            // Kick off the loading of each reward info
            var rewardData = val.Value as Dictionary<string, object>;
            LeaderboardReward newReward = new LeaderboardReward();

            newReward.loadFromData(rewardData, System.Convert.ToDouble(placement), "personal");
            
            Rewards.Add(newReward);
        }
    }
}
