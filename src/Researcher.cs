using System;
using System.Collections.Generic;

/// <summary>
/// One of the player's researchers, read from the player's research data: {"status": "idle" or
/// "active", "research_name", "time_start", "time_end" (server ms)}. A research stays "active"
/// after its end until it is collected.
/// </summary>
public class Researcher
{
    public int ResearcherID;

    public Researcher(int researcherId)
    {
        ResearcherID = researcherId;
    }

    private Dictionary<string, object> Data
    {
        get { return GameState.Player.Researchers.GetOrDefault(ResearcherID) ?? new Dictionary<string, object>(); }
    }

    public string Status
    {
        get { return Data.GetOrDefault("status") as string ?? "idle"; }
    }

    /// <summary>
    /// The research running or waiting to be collected; empty when idle.
    /// </summary>
    public string ResearchName
    {
        get { return Status == "active" ? Data.GetOrDefault("research_name") as string ?? string.Empty : string.Empty; }
    }

    public double TimeEnd
    {
        get { return Data.SafeGetDouble("time_end", 0); }
    }

    /// <summary>
    /// Seconds the running research takes in all.
    /// </summary>
    public double ResearchTime
    {
        get { return (TimeEnd - Data.SafeGetDouble("time_start", 0)) / 1000; }
    }

    public double SecondsLeft
    {
        get { return Math.Max(0, (TimeEnd - ServiceLocator.time.projectedServerTimeInMilliseconds) / 1000); }
    }

    /// <summary>
    /// True while a research is still running (not yet at its end).
    /// </summary>
    public bool hasActiveResearch()
    {
        return Status == "active" && SecondsLeft > 0;
    }

    /// <summary>
    /// True once the research has reached its end and waits to be collected.
    /// </summary>
    public bool HasCompletedResearch()
    {
        return ResearchName != string.Empty && SecondsLeft <= 0;
    }
}
