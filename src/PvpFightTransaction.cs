/// <summary>
/// Records the start of a PvP fight ("map", "event" or "arena") against a player; the reply
/// holds the fight's "battleId".
/// </summary>
public class PvpFightTransaction : BaseTransaction
{
    public PvpFightTransaction(string opponentUserId, string fightType)
        : base("pvp", "startBattle")
    {
        Args["opponentUserId"] = opponentUserId;
        Args["fightType"] = fightType;
    }
}
