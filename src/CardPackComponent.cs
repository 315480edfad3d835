using System.Collections.Generic;

/// <summary>
/// A hero card pack: how many cards it holds, the loot table they are rolled from (by the
/// server), the heroes of its collection, its featured hero, and the packs whose stock changes
/// when it is bought (LinkedDropTables).
/// </summary>
public class CardPackComponent : BaseComponent
{
    public int Quantity = 1;
    public string LootTable;
    public List<string> Collection;
    public List<string> LinkedDropTables;
    public string FlagshipCard1;
    public bool IsGeneric;
    public bool IsBundleStyle;

    /// <summary>
    /// The featured hero, or the first hero of the collection when none is named.
    /// </summary>
    public string GetFlagshipCard1()
    {
        if (!string.IsNullOrEmpty(FlagshipCard1))
        {
            return FlagshipCard1;
        }
        return Collection != null && Collection.Count > 0 ? Collection[0] : null;
    }
}
