/// <summary>
/// Claims a card pack's collection reward: once every card of the pack's collection has been
/// owned, the server grants one free roll of the pack.
/// </summary>
public class ClaimCardCollectionTransaction : OpenCardPackTransaction
{
    public ClaimCardCollectionTransaction(string cardPackId)
        : base("claimCollection", cardPackId)
    {
    }
}
