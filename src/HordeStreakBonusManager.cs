/*
 * Pays out milestone rewards for several progress counters, reading the thresholds from named
 * entity templates. Each StreakRewardsComponent holds a list of StreakReward entries that pair a
 * threshold number with a Grant. init loads the fixed horde, bounty and PvP tables and, when the
 * player has a current event, that event's table. The grant methods pay every threshold crossed
 * between two values, and the lookup methods find the first threshold above or the last one at or
 * below a value.
 */
using System.Collections.Generic;

public class HordeStreakBonusManager
{
    /// <summary>
    /// Thresholds for the wisp streak, used by GetRewardForStreak, GetAllStreakKeys and the
    /// "streak" type.
    /// </summary>
    public StreakRewardsComponent HordeStreakRewards;
    /// <summary>
    /// Thresholds for the horde total, used by GetRewardForTotal, GetAllTotalKeys and the "total"
    /// type.
    /// </summary>
    public StreakRewardsComponent HordeStreakTotal;
    public StreakRewardsComponent BountyTotalrewards;
    public StreakRewardsComponent PvPTotalRewards;
    /// <summary>
    /// Table named by the current event's CurrencyTotalRewards field; the event methods load it on
    /// first use if init left it empty.
    /// </summary>
    public StreakRewardsComponent CurrentTotalRewards;
    /// <summary>
    /// Does no work, so every table field stays null until init runs; call init before any lookup.
    /// </summary>
    public HordeStreakBonusManager()
    {

    }
    /// <summary>
    /// Loads the four fixed tables by template name, and then the event table only when both the
    /// player and its current event exist.
    /// </summary>
    public void init()
    {
        var wispTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_horde1_wisp_streak_threshold_rewards");
        HordeStreakRewards = wispTemplate.GetComponent<StreakRewardsComponent>();
        var totalTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_horde2_total_threshold_rewards");
        HordeStreakTotal = totalTemplate.GetComponent<StreakRewardsComponent>();
        var bountyTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_bounty1_total_threshold_rewards");
        BountyTotalrewards = bountyTemplate.GetComponent<StreakRewardsComponent>();

        var pvpTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName("e_pvp1_total_threshold_rewards");
        PvPTotalRewards = pvpTemplate.GetComponent<StreakRewardsComponent>();

        if (GameState.Player != null && GameState.Player.CurrentEventObj != null)
        {
            var currentTemplateForEvent = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.CurrentEventObj.GetComponent<EventsComponent>().CurrencyTotalRewards);
            CurrentTotalRewards = currentTemplateForEvent.GetComponent<StreakRewardsComponent>();
        }
    }

    /// <summary>
    /// Collects a grant for every threshold that lies above streakBefore and at or below
    /// streakAfter. Example: from 4 to 6, thresholds 4, 5 and 6 give the grants for 5 and 6.
    /// Threshold 4 is skipped because 4 &lt; 4 fails. Equal before and after values give an empty
    /// list.
    /// </summary>
    public List<Grant> GetRewardForStreak(double streakBefore, double streakAfter)
    {
        var grants = new List<Grant>();
        foreach (var streakReward in HordeStreakRewards.StreakRewards)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakBefore < streakNumber && streakAfter >= streakNumber)
            {
                grants.Add(streakReward.StreakGrant);
            }
        }
        return grants;
    }

    /// <summary>
    /// Turns each key of the streak table into text with double.ToString, so the format follows the
    /// current culture.
    /// </summary>
    public List<string> GetAllStreakKeys()
    {
        var keys = new List<string>();
        foreach (double key in HordeStreakRewards.KeyList)
        {
            keys.Add(key.ToString());
        }
        return keys;
    }

    /// <summary>
    /// Same crossing rule as GetRewardForStreak, applied to the horde total table.
    /// </summary>
    public List<Grant> GetRewardForTotal(double streakBefore, double streakAfter)
    {
        var grants = new List<Grant>();
        foreach (var streakReward in HordeStreakTotal.StreakRewards)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakBefore < streakNumber && streakAfter >= streakNumber)
            {
                grants.Add(streakReward.StreakGrant);
            }
        }
        return grants;
    }

    /// <summary>
    /// Same crossing rule, applied to the bounty total table.
    /// </summary>
    public List<Grant> GetRewardForBountyTotal(double streakBefore, double streakAfter)
    {
        var grants = new List<Grant>();
        foreach (var streakReward in BountyTotalrewards.StreakRewards)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakBefore < streakNumber && streakAfter >= streakNumber)
            {
                grants.Add(streakReward.StreakGrant);
            }
        }
        return grants;
    }

    public List<string> GetAllTotalKeys()
    {
        var keys = new List<string>();
        foreach (double key in HordeStreakTotal.KeyList)
        {
            keys.Add(key.ToString());
        }
        return keys;
    }

    /// <summary>
    /// Picks a table by type. Any other type leaves the list empty, so the method returns null.
    /// </summary>
    public Grant GetNextReward(string type, double currentStreak)
    {
        List<StreakReward> currentRewardList = new List<StreakReward>();
        if (type == "total")
        {
            currentRewardList = HordeStreakTotal.StreakRewards;
        }
        else if (type == "streak")
        {
            currentRewardList = HordeStreakRewards.StreakRewards;
        }
        else if (type == "bounty")
        {
            currentRewardList = BountyTotalrewards.StreakRewards;
        }
        else if (type == "pvp")
        {
            currentRewardList = PvPTotalRewards.StreakRewards;
        }

        // Returns the grant of the first entry, in list order, whose number is above
        // currentStreak. With 10, 25, 50 and a value of 25, it returns the grant for 50. If no
        // entry is above the value, it returns null.
        foreach (var streakReward in currentRewardList)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakNumber > currentStreak)
            {
                return streakReward.StreakGrant;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the same table choice and search as GetNextReward but returns the threshold number. It
    /// returns 0.0 for an unknown type or when no entry is above the value.
    /// </summary>
    public double GetNextThreshold(string type, double currentStreak)
    {
        List<StreakReward> currentRewardList = new List<StreakReward>();
        if (type == "total")
        {
            currentRewardList = HordeStreakTotal.StreakRewards;
        }
        else if (type == "streak")
        {
            currentRewardList = HordeStreakRewards.StreakRewards;
        }
        else if (type == "bounty")
        {
            currentRewardList = BountyTotalrewards.StreakRewards;
        }
        else if (type == "pvp")
        {
            currentRewardList = PvPTotalRewards.StreakRewards;
        }

        foreach (var streakReward in currentRewardList)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakNumber > currentStreak)
            {
                return streakNumber;
            }
        }
        return 0.0;
    }

    /// <summary>
    /// Loads the event table lazily, only when the field is still null and a current event exists;
    /// otherwise the stored table is used.
    /// </summary>
    public double GetPreviousThreshold(string type, double currentStreak)
    {
        if (GameState.Player != null && GameState.Player.CurrentEventObj != null && CurrentTotalRewards == null)
        {
            var currentTemplateForEvent = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.CurrentEventObj.GetComponent<EventsComponent>().CurrencyTotalRewards);
            CurrentTotalRewards = currentTemplateForEvent.GetComponent<StreakRewardsComponent>();
        }
        List<StreakReward> currentRewardList = CurrentTotalRewards.StreakRewards;

        // Tracks the last number at or below currentStreak, starting from 0.0. With 10, 25, 50: a
        // value of 30 returns 25, a value of 5 returns 0.0, and a value of 60 returns 50.
        double lastThreshold = 0.0;
        foreach (var streakReward in currentRewardList)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakNumber > currentStreak)
            {
                return lastThreshold;
            }
            lastThreshold = streakNumber;
        }
        return lastThreshold;
    }

    /// <summary>
    /// Returns the grant of the first entry in the event table above currentStreak, or null if
    /// there is none.
    /// </summary>
    public Grant GetNextRewardForCurrentEvent(double currentStreak)
    {
        if (GameState.Player != null && GameState.Player.CurrentEventObj != null && CurrentTotalRewards == null)
        {
            var currentTemplateForEvent = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.CurrentEventObj.GetComponent<EventsComponent>().CurrencyTotalRewards);
            CurrentTotalRewards = currentTemplateForEvent.GetComponent<StreakRewardsComponent>();
        }
        List<StreakReward> currentRewardList = CurrentTotalRewards.StreakRewards;
        foreach (var streakReward in currentRewardList)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakNumber > currentStreak)
            {
                return streakReward.StreakGrant;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first threshold in the event table above currentStreak, or 0.0 if there is none.
    /// </summary>
    public double GetNextThresholdForCurrentEvent(double currentStreak)
    {
        if (GameState.Player != null && GameState.Player.CurrentEventObj != null && CurrentTotalRewards == null)
        {
            var currentTemplateForEvent = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.CurrentEventObj.GetComponent<EventsComponent>().CurrencyTotalRewards);
            CurrentTotalRewards = currentTemplateForEvent.GetComponent<StreakRewardsComponent>();
            
        }
        List<StreakReward> currentRewardList = CurrentTotalRewards.StreakRewards;
        foreach (var streakReward in currentRewardList)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakNumber > currentStreak)
            {
                return streakNumber;
            }
        }
        return 0.0;
    }
    /// <summary>
    /// Returns the last threshold in the event table at or below currentStreak, with 0.0 when the
    /// first entry is already above it.
    /// </summary>
    public double GetPreviousThresholdForCurrentEvent(double currentStreak)
    {
        if (GameState.Player != null && GameState.Player.CurrentEventObj != null && CurrentTotalRewards == null)
        {
            var currentTemplateForEvent = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.CurrentEventObj.GetComponent<EventsComponent>().CurrencyTotalRewards);
            CurrentTotalRewards = currentTemplateForEvent.GetComponent<StreakRewardsComponent>();
            
        }
        List<StreakReward> currentRewardList = CurrentTotalRewards.StreakRewards;
        double lastThreshold = 0.0;
        foreach (var streakReward in currentRewardList)
        {
            double streakNumber = streakReward.StreakNumber;
            if (streakNumber > currentStreak)
            {
                return lastThreshold;
            }
            lastThreshold = streakNumber;
        }
        return lastThreshold;
    }
}
