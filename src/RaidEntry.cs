using System.Collections.Generic;

/// <summary>
/// A guild's run of a raid: {"startTime", "victoryTime" (ms; before the start while not won),
/// "attackers": {userId: attacker}}.
/// </summary>
public class RaidEntry
{
    public string RaidId;
    public double RaidStartTime;
    public double RaidVictoryTime;
    public double RaidDuration;
    public Dictionary<string, RaidAttacker> Attackers = new Dictionary<string, RaidAttacker>();

    public RaidEntry(string raidId, Dictionary<string, object> data)
    {
        RaidId = raidId;
        RaidStartTime = data.SafeGetDouble("startTime", 0);
        RaidVictoryTime = data.SafeGetDouble("victoryTime", 0);
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("attackers") ?? new Dictionary<string, object>())
        {
            Attackers[pair.Key] = new RaidAttacker((Dictionary<string, object>)pair.Value);
        }
    }

    /// <summary>
    /// Attacker ids, most damage first.
    /// </summary>
    public List<string> getSortedAttackers()
    {
        List<string> ids = new List<string>(Attackers.Keys);
        ids.Sort(delegate(string a, string b)
        {
            return Attackers[b].DamageInflicted.CompareTo(Attackers[a].DamageInflicted);
        });
        return ids;
    }
}
