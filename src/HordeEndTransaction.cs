/// <summary>
/// Ends the player's horde run on the server.
/// </summary>
public class HordeEndTransaction : BaseTransaction
{
    public HordeEndTransaction()
        : base("horde", "end")
    {
    }
}
