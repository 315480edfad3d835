/// <summary>
/// Settles a recorded PvP fight: the server pays a win's stakes and writes the battle into the
/// opponent's inbox.
/// </summary>
public class PvpResultTransaction : BaseTransaction
{
    public PvpResultTransaction(string battleId, bool playerWon)
        : base("pvp", "endBattle")
    {
        Args["battleId"] = battleId;
        Args["won"] = playerWon;
    }
}
