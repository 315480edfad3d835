/*
 * Sends the name as the search's only argument; handleResults then sets GuildFound and GuildLoaded
 * from the reply's guild subtree.
 */
using System.Collections.Generic;

/// <summary>
/// Finds a guild by its exact name (case aside).
/// </summary>
public class GuildSearchTransaction : BaseTransaction
{
    public bool GuildFound;
    public Guild GuildLoaded;

    public GuildSearchTransaction(string guildName)
        : base("guild", "search")
    {
        Args["name"] = guildName;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        // Without a guild subtree, GuildLoaded is left untouched.
        GuildFound = data.GetSubtree("guild") != null;
        if (GuildFound)
        {
            GuildLoaded = new Guild(data.GetSubtree("guild"));
        }
    }
}
