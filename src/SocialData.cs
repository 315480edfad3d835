/*
 * Copies one player record from a server dictionary into fields. A missing champion level gives 1,
 * a missing honor score gives 0, and each guild event entry is converted to a double.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The public face of another player, as the server sends it: {"userId", "screenName",
/// "championLevel", "commanderEntityId", "honorScore", "guildEventPerformance": {currency id:
/// amount}}.
/// </summary>
public class SocialData
{
    public string UserId;
    public string ScreenName;
    public int ChampionLevel;
    public string CommanderEntityId;
    public int HonorScore;
    public Dictionary<string, double> GuildEventPerformance = new Dictionary<string, double>();

    public SocialData(Dictionary<string, object> data)
    {
        // The ids are read with as, so a missing or non-string value gives null.
        UserId = data.GetOrDefault("userId") as string;
        ScreenName = data.GetOrDefault("screenName") as string;
        ChampionLevel = data.SafeGetInt("championLevel", 1);
        CommanderEntityId = data.GetOrDefault("commanderEntityId") as string;
        HonorScore = data.SafeGetInt("honorScore", 0);
        // When guildEventPerformance is missing, the table stays empty.
        Dictionary<string, object> performance = data.GetSubtree("guildEventPerformance");
        if (performance != null)
        {
            foreach (KeyValuePair<string, object> pair in performance)
            {
                GuildEventPerformance[pair.Key] = Convert.ToDouble(pair.Value);
            }
        }
    }

    public double GetEventPeformance(string eventCurrencyId)
    {
        return GuildEventPerformance.GetOrDefault(eventCurrencyId);
    }
}
