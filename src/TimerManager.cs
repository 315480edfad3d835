using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The countdowns of running events and researchers, kept on one object that lives across scenes.
/// Each reads its end from the player's data, so it follows a rush or an event's new times.
/// </summary>
public class TimerManager
{
    private GameObject m_Root;
    private Dictionary<string, CountdownTimer> m_Timers = new Dictionary<string, CountdownTimer>();

    /// <summary>
    /// The countdown to the event's end, or null for an event the player does not have.
    /// </summary>
    public CountdownTimer TimerForEvent(string eventId)
    {
        PlayerEvent playerEvent = GameState.Player != null && eventId != null ? GameState.Player.CurrentEvents.GetOrDefault(eventId) : null;
        if (playerEvent == null)
        {
            return null;
        }
        return timer("event:" + eventId, delegate()
        {
            PlayerEvent current = GameState.Player != null ? GameState.Player.CurrentEvents.GetOrDefault(eventId) : null;
            return current != null ? current.EndTime : 0;
        });
    }

    /// <summary>
    /// The countdown of the researcher's running research, or null when it runs none.
    /// </summary>
    public CountdownTimer TimerForResearcher(Researcher researcher)
    {
        Dictionary<string, object> data = researcher != null && GameState.Player != null ? GameState.Player.Researchers.GetOrDefault(researcher.ResearcherID) : null;
        if (data == null || !data.ContainsKey("time_end") || data.GetOrDefault("status") as string != "active")
        {
            return null;
        }
        int researcherId = researcher.ResearcherID;
        return timer("researcher:" + researcherId, delegate()
        {
            Dictionary<string, object> current = GameState.Player != null ? GameState.Player.Researchers.GetOrDefault(researcherId) : null;
            return current != null ? current.SafeGetDouble("time_end", 0) : 0;
        });
    }

    private CountdownTimer timer(string key, Func<double> endTime)
    {
        if (m_Root == null)
        {
            m_Root = new GameObject("Timers");
            UnityEngine.Object.DontDestroyOnLoad(m_Root);
            m_Timers.Clear();
        }
        CountdownTimer countdown = m_Timers.GetOrDefault(key);
        if (countdown == null)
        {
            countdown = m_Root.AddComponent<CountdownTimer>();
            m_Timers[key] = countdown;
        }
        countdown.EndTimeSource = endTime;
        countdown.EndTime = endTime();
        return countdown;
    }
}
