/// <summary>
/// Starts a horde run of the given event; the reply holds the run ("horde") and the player's
/// changed resources ("resources").
/// </summary>
public class HordeStartTransaction : BaseTransaction
{
    public HordeStartTransaction(string eventId)
        : base("horde", "start")
    {
        Args["eventId"] = eventId;
    }
}
