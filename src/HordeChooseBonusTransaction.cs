/// <summary>
/// Adds a bonus offered in the rest area to the horde run: the first of a rest area is free,
/// each further one costs its price in gems.
/// </summary>
public class HordeChooseBonusTransaction : BaseTransaction
{
    public HordeChooseBonusTransaction(string bonusId)
        : base("horde", "chooseBonus")
    {
        Args["bonusId"] = bonusId;
    }
}
