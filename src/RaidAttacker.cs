using System.Collections.Generic;

/// <summary>
/// One member's part in a guild raid: {"damage", "timeStamp" (ms of the last attack), "rank",
/// "leaderboard" ("1" when the rank comes from the raid's leaderboard)}.
/// </summary>
public class RaidAttacker
{
    public double DamageInflicted;
    public double TimeStamp;
    public int rank;
    public string leaderboard;

    public RaidAttacker(Dictionary<string, object> data)
    {
        DamageInflicted = data.SafeGetDouble("damage", 0);
        TimeStamp = data.SafeGetDouble("timeStamp", 0);
        rank = data.SafeGetInt("rank", 0);
        leaderboard = data.GetOrDefault("leaderboard") as string ?? "0";
    }
}
