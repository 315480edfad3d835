using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The client's clocks. Client time runs with the engine's clock from the moment the game
/// started; server time is the last time a batch reported, projected forward by client time.
/// </summary>
public class GameTime
{
    private double m_StartEpochMs;
    private double m_ServerAbsoluteTime;
    private double m_ClientTimeAtServerUpdate;

    public GameTime()
    {
        m_StartEpochMs = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds - Time.realtimeSinceStartup * 1000d;
        m_ServerAbsoluteTime = clientAbsoluteTimeInMilliseconds;
        m_ClientTimeAtServerUpdate = m_ServerAbsoluteTime;
    }

    public double clientAbsoluteTimeInMilliseconds
    {
        get { return m_StartEpochMs + Time.realtimeSinceStartup * 1000d; }
    }

    public double serverAbsoluteTimeInMilliseconds
    {
        get { return m_ServerAbsoluteTime; }
        set { m_ServerAbsoluteTime = value; }
    }

    public double projectedServerTimeInMilliseconds
    {
        get { return m_ServerAbsoluteTime + (clientAbsoluteTimeInMilliseconds - m_ClientTimeAtServerUpdate); }
    }

    public double gameTime
    {
        get { return projectedServerTimeInMilliseconds; }
    }

    /// <summary>
    /// Anchors the projected server clock at the server time just received.
    /// </summary>
    public void updateTimers()
    {
        m_ClientTimeAtServerUpdate = clientAbsoluteTimeInMilliseconds;
    }

    public static double DateTimeToUnixTimestamp(DateTime dateTime)
    {
        return (dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    public static DateTime DateStringToDateTime(string date)
    {
        return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }
}
