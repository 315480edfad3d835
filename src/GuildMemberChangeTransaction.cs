using System;
using System.Collections.Generic;

/// <summary>
/// Promotes, demotes or kicks a member of the player's guild ("promote", "demote", "kick"). Result
/// is "OK", "ABDICATED" (a master promoted an officer to master) or the refusal; Roles holds the
/// roles that changed.
/// </summary>
public class GuildMemberChangeTransaction : BaseTransaction
{
    public string Result;
    public Dictionary<string, string> Roles = new Dictionary<string, string>();

    public GuildMemberChangeTransaction(string change, string userId)
        : base("guild", change)
    {
        Args["userId"] = userId;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Result = Successful ? data.GetOrDefault("result") as string : ErrorMessage;
        foreach (KeyValuePair<string, object> pair in data.GetSubtree("roles") ?? new Dictionary<string, object>())
        {
            Roles[pair.Key] = Convert.ToString(pair.Value);
        }
    }
}
