/*
 * Requests one guild by id and, when the reply carries a "guild" subtree, builds a Guild from it.
 */
using System.Collections.Generic;

/// <summary>
/// Loads a guild by its id.
/// </summary>
public class GuildLoadTransaction : BaseTransaction
{
    public bool GuildFound;
    public Guild GuildLoaded;

    public GuildLoadTransaction(string guildId)
        : base("guild", "load")
    {
        Args["guildId"] = guildId;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        // Without that subtree GuildFound is false and GuildLoaded stays null.
        GuildFound = data.GetSubtree("guild") != null;
        if (GuildFound)
        {
            GuildLoaded = new Guild(data.GetSubtree("guild"));
        }
    }
}
