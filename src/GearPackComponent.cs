using System.Collections.Generic;

/// <summary>
/// A pack of gear an event offers: the gear it holds and the piece it is shown with.
/// </summary>
public class GearPackComponent : BaseComponent
{
    public string FlagshipGear;
    public List<string> Collection;

    /// <summary>
    /// The gear the pack is shown with: FlagshipGear, else the first of its collection.
    /// </summary>
    public string GetFlagshipGear()
    {
        if (!string.IsNullOrEmpty(FlagshipGear))
        {
            return FlagshipGear;
        }
        return Collection != null && Collection.Count > 0 ? Collection[0] : null;
    }
}
