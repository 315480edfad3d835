/// <summary>
/// Spends the mega-battle tokens of an event PvP boost on the server (refused without enough).
/// </summary>
public class PvPEventBoostTransaction : BaseTransaction
{
    public PvPEventBoostTransaction()
        : base("pvp", "eventBoost")
    {
    }
}
