using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A squad of heroes: its slots (each hero with its place), the same heroes' cards, and the
/// formation they follow.
/// </summary>
public class Squad
{
    public List<Slot> Slots = new List<Slot>();
    public List<GameObject> Cards = new List<GameObject>();
    public SquadConfigurationComponent SquadConfiguration;

    /// <summary>
    /// The squad's commander card, or null when it has none.
    /// </summary>
    public GameObject Commander
    {
        get
        {
            foreach (Slot slot in Slots)
            {
                if (slot != null && slot.EntityInstance != null && slot.EntityInstance.isCommander())
                {
                    return slot.EntityInstance;
                }
            }
            foreach (GameObject card in Cards)
            {
                if (card != null && card.isCommander())
                {
                    return card;
                }
            }
            return null;
        }
    }
}
