using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The countdowns of running events and researchers, kept on one object that lives across scenes.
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
        return timer("event:" + eventId, playerEvent.EndTime);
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
        return timer("researcher:" + researcher.ResearcherID, Convert.ToDouble(data["time_end"]));
    }

    private CountdownTimer timer(string key, double endTime)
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
        countdown.EndTime = endTime;
        return countdown;
    }
}
