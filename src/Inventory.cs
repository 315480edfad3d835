using System;
using System.Collections.Generic;

/// <summary>
/// Items held by quantity (gear, relics, consumables), keyed by their template id.
/// </summary>
public class Inventory
{
    public Dictionary<string, InventoryItem> Values = new Dictionary<string, InventoryItem>();

    /// <summary>
    /// Reads {itemId: quantity}.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data)
    {
        Values.Clear();
        foreach (KeyValuePair<string, object> pair in data)
        {
            Values[pair.Key] = new InventoryItem(pair.Key, Convert.ToDouble(pair.Value));
        }
    }

    public void Add(string itemId, double quantity)
    {
        if (!Values.ContainsKey(itemId))
        {
            Values[itemId] = new InventoryItem(itemId, 0);
        }
        Values[itemId].Quantity += quantity;
    }
}
