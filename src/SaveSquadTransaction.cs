using System.Collections.Generic;

/// <summary>
/// Saves the squad's formation and the slot index of each placed card.
/// </summary>
public class SaveSquadTransaction : BaseTransaction
{
    public SaveSquadTransaction(string configurationId, Dictionary<string, int> entityIdToSlotIndexMapping)
        : base("deck", "saveSquad")
    {
        Dictionary<string, object> slots = new Dictionary<string, object>();
        foreach (KeyValuePair<string, int> pair in entityIdToSlotIndexMapping)
        {
            slots[pair.Key] = pair.Value;
        }
        Args["configuration"] = configurationId;
        Args["slots"] = slots;
    }
}
