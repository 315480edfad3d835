using System;
using System.Collections.Generic;

/// <summary>
/// The player's part in one event: its live times and status, and the data the event keeps for
/// the player (streak level, best run, current mission...).
/// </summary>
public class PlayerEvent
{
    public string EventId;
    public string Status;
    public long StartTime;
    public long EndTime;
    public Dictionary<string, object> ExtraData = new Dictionary<string, object>();

    public PlayerEvent(string eventId, Dictionary<string, object> data)
    {
        EventId = eventId;
        Status = data.GetOrDefault("status") as string ?? "active";
        StartTime = (long)data.SafeGetDouble("start", 0);
        EndTime = (long)data.SafeGetDouble("end", 0);
        Dictionary<string, object> extra = data.GetSubtree("extraData");
        if (extra != null)
        {
            foreach (KeyValuePair<string, object> pair in extra)
            {
                // Whole numbers are kept as int, as the callers unbox them.
                bool whole = (pair.Value is double || pair.Value is long) && Convert.ToDouble(pair.Value) == Math.Floor(Convert.ToDouble(pair.Value)) && Math.Abs(Convert.ToDouble(pair.Value)) < int.MaxValue;
                ExtraData[pair.Key] = whole ? (object)Convert.ToInt32(pair.Value) : pair.Value;
            }
        }
    }
}
