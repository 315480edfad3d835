/*
 * Popup that rebuilds one row per entry of the player's inventory every time it opens. Rows are
 * sorted by item id and stacked downward. Each InventoryItemBehavior gets a link back to the
 * popup, is filled from its item, and is enabled or disabled by the quantity held.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's inventory: one row per item held, with its name and quantity; the use button of an
/// item the player has none of is dimmed.
/// </summary>
public class InventoryPopupBehavior : PopupBehavior
{
    public const float ROW_HEIGHT = 90f;

    public GameObject RowsRoot;
    public tk2dButton CloseButton;

    public static InventoryPopupBehavior Open()
    {
        GameObject go = ServiceLocator.ResourceCache.Create("InventoryPopup");
        InventoryPopupBehavior popup = go.GetComponent<InventoryPopupBehavior>();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        // Clearing first keeps a reopened popup from stacking duplicate rows.
        RowsRoot.DestroyAllChildren();
        List<string> itemIds = new List<string>(GameState.Player.Inventory.Values.Keys);
        // An ordinal sort keeps the order fixed regardless of culture and dictionary order.
        itemIds.Sort(string.CompareOrdinal);
        for (int i = 0; i < itemIds.Count; i++)
        {
            InventoryItem item = GameState.Player.Inventory.Values[itemIds[i]];
            GameObject row = ServiceLocator.ResourceCache.Create("InventoryItem");
            row.name = item.Resource;
            row.transform.parent = RowsRoot.transform;
            // Row i sits at -i times ROW_HEIGHT; the third row, i = 2, sits at -180.
            row.transform.localPosition = new Vector3(0f, -i * ROW_HEIGHT, -1f);
            InventoryItemBehavior behavior = row.GetComponent<InventoryItemBehavior>();
            behavior.ipb = this;
            behavior.UpdateForItem(item);
            // A zero or negative quantity disables the row.
            if (item.Quantity > 0)
            {
                behavior.SetEnabled();
            }
            else
            {
                behavior.SetDisabled();
            }
        }
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override string PopupName
    {
        // Matches the prefab name that Open loads.
        get { return "InventoryPopup"; }
    }
}
