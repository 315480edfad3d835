/// <summary>
/// Tells the server an encounter's fight begins; its reply lets the battle start.
/// </summary>
public class BeginEncounterTransaction : BaseTransaction
{
    public BeginEncounterTransaction(string encounterId)
        : base("battle", "beginEncounter")
    {
        Args["encounterId"] = encounterId;
    }
}
