/*
 * Builds a horizontal strip of buttons for the player's gear inside a scrollable panel and tracks
 * at most one selected button. Open sets the actor and the controlling scene before handing the
 * popup over, because Show reads both. Show creates the buttons, and each button reaches
 * SelectGear back through its equipPopup reference.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gear the player holds, one button per item, for the hero in CurrentActor. Items the hero
/// fails the "Equip" requirement of are greyed; tapping an item selects it.
/// </summary>
public class EquipGearPopup : PopupBehavior
{
    public const float ENTRY_WIDTH = 120f;

    public tk2dTextMesh TitleText;
    public tk2dUIScrollableArea ScrollPanel;
    public GameObject MaskLeft;
    public GameObject MaskRight;
    public tk2dButton CloseButton;

    public Slot CurrentActor;

    private List<InventoryButtonItem> m_items = new List<InventoryButtonItem>();
    private InventoryButtonItem m_selected;

    public static EquipGearPopup Open(Slot actor)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("EquipGearPopup");
        EquipGearPopup popup = go.GetComponent<EquipGearPopup>();
        popup.CurrentActor = actor;
        popup.ControllerScene = ServiceLocator.SceneManager.getActiveScene();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        TitleText.text = CurrentActor.EntityInstance.GetCardName();
        TitleText.Commit();
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";

        // Ids are sorted ordinally, so the strip order stays stable however the inventory
        // dictionary enumerates.
        List<string> itemIds = new List<string>(GameState.Player.Inventory.Values.Keys);
        itemIds.Sort(string.CompareOrdinal);
        foreach (string itemId in itemIds)
        {
            InventoryItem item = GameState.Player.Inventory.Values[itemId];
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(itemId, true);
            // Skipped here: items with no stock left, ids with no template, and templates that
            // aren't gear.
            if (item.Quantity <= 0 || template == null || !template.HasComponent<GearComponent>())
            {
                continue;
            }
            GameObject entry = ServiceLocator.ResourceCache.Create("InventoryButtonItem");
            entry.name = itemId;
            entry.transform.parent = ScrollPanel.contentContainer.transform;
            // Buttons sit side by side, one ENTRY_WIDTH apart, placed by the count of items kept
            // so far. The third kept item lands at x = 2 * 120 = 240.
            entry.transform.localPosition = new Vector3(m_items.Count * ENTRY_WIDTH, 0f, -1f);
            InventoryButtonItem button = entry.GetComponent<InventoryButtonItem>();
            button.equipPopup = this;
            button.Setup(itemId, ((int)item.Quantity).ToString(), null);
            button.SelectedHighlight.SetActive(false);
            m_items.Add(button);
        }
        // Never less than the visible length, so a short list still fills the panel. Five items
        // give 5 * 120 = 600.
        ScrollPanel.ContentLength = Mathf.Max(ScrollPanel.VisibleAreaLength, m_items.Count * ENTRY_WIDTH);

        // The hero management scene gets a hook once all buttons exist.
        if (ControllerScene is HeroManagementScene)
        {
            (ControllerScene as HeroManagementScene).OnShowEquipGearPopup(this);
        }
    }

    /// <summary>
    /// Sent by an item's button; the tapped item becomes the selection, a second tap clears it.
    /// </summary>
    public void SelectGear(tk2dButton button)
    {
        InventoryButtonItem item = button.GetComponent<InventoryButtonItem>();
        if (m_selected != null)
        {
            m_selected.ToggleSelect();
        }
        // Tapping B while A is selected turns A off and B on. Tapping A again while it is selected
        // turns it off and leaves nothing selected.
        m_selected = m_selected == item ? null : item;
        if (m_selected != null)
        {
            m_selected.ToggleSelect();
        }
    }

    public void OnCloseClicked()
    {
        Close();
    }
}
