/*
 * Caches, per event id, the StreakRewardsComponent of the template named by the event's
 * CurrencyTotalRewards. It answers threshold questions against that component: which grants a
 * change in streak crosses, and which thresholds lie around a given streak. Every getter calls
 * initEventStreak first, so the cache fills lazily; init warms it for all active events.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventStreakBonusManager
{
    public Dictionary<string, StreakRewardsComponent> CurrentTotalRewards = new Dictionary<string, StreakRewardsComponent>();

    public EventStreakBonusManager()
    {
    }

    public void init()
    {
        if (GameState.Player == null)
        {
            return;
        }

        List<string> active = GameState.Player.GetActiveEvents();
        foreach (string eventId in active)
        {
            this.initEventStreak(eventId);

        }
    }

    /// <summary>
    /// Caches once per event id. Events without CurrencyTotalRewards get no entry, and the getters
    /// below index the cache directly, so they need an event that has one.
    /// </summary>
    public void initEventStreak(string eventId)
    {
        if (!CurrentTotalRewards.ContainsKey(eventId))
        {
            GameObject eventTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId);
            EventsComponent ec = eventTemplate.GetComponent<EventsComponent>();
            // An event without a currency-total table (e.g. a guild assault) has no thresholds.
            if (string.IsNullOrEmpty(ec.CurrencyTotalRewards))
            {
                return;
            }
            GameObject streakTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(ec.CurrencyTotalRewards);
            CurrentTotalRewards[eventId] = streakTemplate.GetComponent<StreakRewardsComponent>();
        }
    }

    /// <summary>
    /// Collects grants whose StreakNumber lies in (streakBefore, streakAfter]. With thresholds 10,
    /// 20 and 30, going from 15 to 30 yields the grants for 20 and 30; a streak that stays the same
    /// or drops yields none.
    /// </summary>
    public List<Grant> GetStreakRewards(string eventId, double streakBefore, double streakAfter)
    {
        this.initEventStreak(eventId);

        List<Grant> rewardGrants = new List<Grant>();
        foreach (StreakReward sr in CurrentTotalRewards[eventId].StreakRewards)
        {
            var streakNum = sr.StreakNumber;
            if ((streakBefore < streakNum) && (streakAfter >= streakNum))
                rewardGrants.Add(sr.StreakGrant);
        }
        return rewardGrants;
    }

    public List<string> GetAllStreakKeys(string eventId)
    {
        this.initEventStreak(eventId);
        List<string> result = new List<string>();

        foreach (int k in CurrentTotalRewards[eventId].KeyList)
        {
            result.Add(k.ToString());
        }

        return result;
    }

    /// <summary>
    /// Returns the first grant in list order whose threshold is above currentStreak, which is the
    /// next one when StreakRewards is ascending; returns null past the last.
    /// </summary>
    public Grant GetNextReward(string eventId, double currentStreak)
    {
        this.initEventStreak(eventId);
        foreach (var streakReward in CurrentTotalRewards[eventId].StreakRewards)
        {
            var streakNum = streakReward.StreakNumber;
            if (streakNum > currentStreak )
                return streakReward.StreakGrant;
        }
        return null; 
    }

    /// <summary>
    /// Same scan as GetNextReward, but returns the threshold itself, or 0 when none is above.
    /// </summary>
    public double GetNextThreshold(string eventId, double currentStreak)
    {
        this.initEventStreak(eventId);
        foreach (var streakReward in CurrentTotalRewards[eventId].StreakRewards)
        {
            var streakNum = streakReward.StreakNumber;
            if (streakNum > currentStreak)
                return streakNum;
        }
        return 0;
    }

    /// <summary>
    /// Returns the last threshold reached before the first one above currentStreak. With 10, 20 and
    /// 30, a streak of 25 gives 20, 20 gives 20, 5 gives 0 and 40 gives 30.
    /// </summary>
    public double GetPreviousThreshold(string eventId, double currentStreak)
    {
        this.initEventStreak(eventId);
        var threshold = 0.0;
        foreach (var streakReward in CurrentTotalRewards[eventId].StreakRewards)
        {
            var streakNum = streakReward.StreakNumber;
            if (streakNum > currentStreak)
                return threshold;
            threshold = streakNum;
        }
        return threshold;
    }
}
