/*
 * Asks the server for joinable guilds and turns each entry of the reply's "guilds" list into a
 * GuildDigest in Guilds.
 */
using System.Collections.Generic;

/// <summary>
/// Asks for guilds the player could join.
/// </summary>
public class GuildRecommendationsTransaction : BaseTransaction
{
    public List<GuildDigest> Guilds = new List<GuildDigest>();

    public GuildRecommendationsTransaction()
        : base("guild", "recommendations")
    {
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        // A missing list leaves Guilds empty; every element must be a dictionary, or the cast
        // throws.
        List<object> guilds = data.GetOrDefault("guilds") as List<object> ?? new List<object>();
        foreach (object guild in guilds)
        {
            Guilds.Add(new GuildDigest((Dictionary<string, object>)guild));
        }
    }
}
