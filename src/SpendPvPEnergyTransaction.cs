/// <summary>
/// Spends one PvP energy on the server, as the client already did with ExpendRegenResource.
/// </summary>
public class SpendPvPEnergyTransaction : BaseTransaction
{
    public SpendPvPEnergyTransaction()
        : base("pvp", "spendEnergy")
    {
        Args["amount"] = 1;
    }
}
