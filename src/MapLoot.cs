using System.Collections.Generic;

/// <summary>
/// The loot a map node drops: its grants, read from the node's "loot" list.
/// </summary>
public class MapLoot
{
    public List<Grant> Grants = new List<Grant>();

    public void loadFromServerObject(List<object> loot)
    {
        Grants.Clear();
        if (loot == null)
        {
            return;
        }
        foreach (object grant in loot)
        {
            Grants.Add(Grant.CreateFromData(grant as Dictionary<string, object>));
        }
    }
}
