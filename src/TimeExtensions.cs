using System;

/// <summary>
/// Durations as the player reads them.
/// </summary>
public static class TimeExtensions
{
    /// <summary>
    /// A number of seconds, formatted as Util.FormatTime does.
    /// </summary>
    public static string FormatTime(this double seconds)
    {
        return Util.FormatTime(seconds);
    }

    /// <summary>
    /// How long ago, in its largest unit: "3d", "5h", "12m", "40s".
    /// </summary>
    public static string ToHumanTime(this TimeSpan span)
    {
        if (span.TotalDays >= 1)
        {
            return (int)span.TotalDays + "d";
        }
        if (span.TotalHours >= 1)
        {
            return (int)span.TotalHours + "h";
        }
        if (span.TotalMinutes >= 1)
        {
            return (int)span.TotalMinutes + "m";
        }
        return Math.Max(0, (int)span.TotalSeconds) + "s";
    }
}
