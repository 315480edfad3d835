using System;

/// <summary>
/// Number and time formatting for the UI.
/// </summary>
public static class Util
{
    public const int MILLISECONDS_PER_SECOND = 1000;
    public const int SECONDS_PER_MINUTE = 60;

    public static string FormatTime(double seconds)
    {
        return FormatTime(seconds, false, true);
    }

    public static string FormatTime(double seconds, bool showSeconds)
    {
        return FormatTime(seconds, showSeconds, true);
    }

    /// <summary>
    /// A duration in seconds: "2d 04h" when it holds whole days (and showDays), else "1:05:09" /
    /// "5:09" with showSeconds, or "1h 05m" / "5m" without.
    /// </summary>
    public static string FormatTime(double seconds, bool showSeconds, bool showDays)
    {
        long total = (long)Math.Max(0, Math.Floor(seconds));
        long days = total / 86400;
        long hours = total / 3600;
        long minutes = (total / 60) % 60;
        long secs = total % 60;
        if (showDays && days > 0)
        {
            return days + "d " + (hours % 24).ToString("00") + "h";
        }
        if (showSeconds)
        {
            if (hours > 0)
            {
                return hours + ":" + minutes.ToString("00") + ":" + secs.ToString("00");
            }
            return minutes + ":" + secs.ToString("00");
        }
        if (hours > 0)
        {
            return hours + "h " + minutes.ToString("00") + "m";
        }
        return Math.Max(minutes, total > 0 ? 1 : 0) + "m";
    }

    /// <summary>
    /// A count with group separators, shortened past a hundred thousand: "12,345", "250K", "1.5M".
    /// </summary>
    public static string FormatLargeNumber(double value)
    {
        if (Math.Abs(value) >= 1000000)
        {
            return (value / 1000000d).ToString("0.#") + "M";
        }
        if (Math.Abs(value) >= 100000)
        {
            return (value / 1000d).ToString("0") + "K";
        }
        return value.ToString("N0");
    }
}
