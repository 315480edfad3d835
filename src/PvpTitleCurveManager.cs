using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The arena (honor) titles' rewards, by title level: a resource and its amount, read from the
/// StreakRewards entity "e_pvp_title_rewards" (threshold = title level).
/// </summary>
public class PvpTitleCurveManager
{
    public const string TITLE_REWARDS_ENTITY = "e_pvp_title_rewards";

    private Dictionary<int, KeyValuePair<string, int>> m_TitleRewards;

    public Dictionary<int, KeyValuePair<string, int>> TitleRewards
    {
        get
        {
            if (m_TitleRewards == null)
            {
                m_TitleRewards = new Dictionary<int, KeyValuePair<string, int>>();
                GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(TITLE_REWARDS_ENTITY, true);
                StreakRewardsComponent rewards = template != null ? template.GetComponent<StreakRewardsComponent>() : null;
                if (rewards != null)
                {
                    foreach (StreakReward reward in rewards.StreakRewards)
                    {
                        m_TitleRewards[reward.StreakNumber] = new KeyValuePair<string, int>(reward.StreakGrant.EntityTemplateId, (int)reward.StreakGrant.Quantity);
                    }
                }
            }
            return m_TitleRewards;
        }
    }
}
