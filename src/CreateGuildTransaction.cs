using System.Collections.Generic;

/// <summary>
/// Creates a guild led by the player, paid in coins. The reply holds the new guild.
/// </summary>
public class CreateGuildTransaction : BaseTransaction
{
    public Guild NewGuild;

    public CreateGuildTransaction(string name, string herald, string description, string policy)
        : base("guild", "create")
    {
        Args["name"] = name;
        Args["herald"] = herald;
        Args["description"] = description;
        Args["policy"] = policy;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        if (data.GetSubtree("guild") != null)
        {
            NewGuild = new Guild(data.GetSubtree("guild"));
        }
    }
}
