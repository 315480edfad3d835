using System;
using System.Collections.Generic;

/// <summary>
/// A running clock of the player's: for a regenerating resource, Start is the server time (ms)
/// its last point was counted; for a map, the time its run started. A paused ticker stands still.
/// </summary>
public class Ticker
{
    public double Start;
    public bool Paused;
    public double PausedAt;

    public Ticker(Dictionary<string, object> data)
    {
        if (data != null)
        {
            Start = data.SafeGetDouble("start", 0);
            Paused = data.SafeGetBool("paused", false);
            PausedAt = data.SafeGetDouble("pausedAt", 0);
        }
    }

    /// <summary>
    /// The ticker's own time: the given time, or the moment it was paused.
    /// </summary>
    public double Now(double now)
    {
        return Paused ? PausedAt : now;
    }

    public void Pause(double now)
    {
        Paused = true;
        PausedAt = now;
    }

    public void Unpause(double now)
    {
        Start += Math.Max(0, now - PausedAt);
        Paused = false;
    }
}
