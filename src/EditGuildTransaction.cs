/// <summary>
/// Saves the player's guild's message of the day, banner, description and join policy. Only a
/// master or officer may ("NotAllowed" otherwise).
/// </summary>
public class EditGuildTransaction : BaseTransaction
{
    public EditGuildTransaction(string motd, string herald, string description, string policy)
        : base("guild", "edit")
    {
        Args["motd"] = motd;
        Args["herald"] = herald;
        Args["description"] = description;
        Args["policy"] = policy;
    }
}
