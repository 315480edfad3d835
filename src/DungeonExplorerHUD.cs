using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The party HUD of a dungeon and of a horde rest area: one DungeonProgressionSlot per squad hero
/// (health, XP, level), the healing potion and revive scroll with their counts, and the chests
/// found. Tapping an item offers it on each hero it can help (a bubble on the hero); with none
/// left, tapping a bubble offers to buy one.
/// </summary>
public class DungeonExplorerHUD : MonoBehaviour
{
    public const string HEALING_POTION = "e_consumable_healing_potion";
    public const string REVIVE_SCROLL = "e_consumable_revive_scroll";
    private const float SLOT_SPACING = 110f;

    public GameObject SlotContainer;
    public tk2dButton HealingPotionButton;
    public tk2dTextMesh HealingPotionCount;
    public tk2dButton ReviveScrollButton;
    public tk2dTextMesh ReviveScrollCount;
    public GameObject CommonTreasureIcon;
    public GameObject RareTreasureIcon;
    public GameObject EventTreasureIcon;
    public tk2dTextMesh LootCountText;

    public GameObject Target;
    public DungeonExplorerScene Des;
    public BattleScene HordeBattleScene;
    public bool isHordeRestArea;
    public bool IsHorde;

    [System.NonSerialized] public List<DungeonProgressionSlot> Slots = new List<DungeonProgressionSlot>();
    private InventoryItem m_SelectedItem;
    private int m_LootFound;

    public static DungeonExplorerHUD Show(bool isHorde)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("DungeonExplorerHUD");
        DungeonExplorerHUD hud = go.GetComponent<DungeonExplorerHUD>();
        hud.IsHorde = isHorde;
        hud.Target = go;
        go.SetActive(true);
        return hud;
    }

    public void SetupForHordeRestArea()
    {
        isHordeRestArea = true;
        CommonTreasureIcon.SetActive(false);
        RareTreasureIcon.SetActive(false);
        EventTreasureIcon.SetActive(false);
        LootCountText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the party from the squad's heroes and wires the item buttons.
    /// </summary>
    public void Layout()
    {
        foreach (DungeonProgressionSlot old in Slots)
        {
            Destroy(old.gameObject);
        }
        Slots.Clear();
        List<Slot> heroes = new List<Slot>();
        foreach (Slot slot in GameState.Deck.Squad.Slots)
        {
            if (slot != null && slot.EntityInstance != null)
            {
                heroes.Add(slot);
            }
        }
        for (int i = 0; i < heroes.Count; i++)
        {
            GameObject go = ServiceLocator.ResourceCache.Create("DungeonProgressionSlot");
            DungeonProgressionSlot progressionSlot = go.GetComponent<DungeonProgressionSlot>();
            go.transform.parent = SlotContainer.transform;
            go.layer = gameObject.layer;
            go.transform.localPosition = new Vector3((i - (heroes.Count - 1) / 2f) * SLOT_SPACING, 0f, -1f);
            progressionSlot.CurrentActor = heroes[i];
            progressionSlot.Target = gameObject;
            progressionSlot.LoadChiclet();
            Slots.Add(progressionSlot);
        }
        HealingPotionButton.targetObject = gameObject;
        HealingPotionButton.messageName = "OnHealingPotionClicked";
        ReviveScrollButton.targetObject = gameObject;
        ReviveScrollButton.messageName = "OnReviveScrollClicked";
        UpdateItemCounts();
    }

    public void UpdateItemCounts()
    {
        HealingPotionCount.text = ((int)GameState.Player.GetResourceValue(HEALING_POTION)).ToString();
        HealingPotionCount.Commit();
        ReviveScrollCount.text = ((int)GameState.Player.GetResourceValue(REVIVE_SCROLL)).ToString();
        ReviveScrollCount.Commit();
    }

    public void OnHealingPotionClicked()
    {
        OnItemClicked(HEALING_POTION);
    }

    public void OnReviveScrollClicked()
    {
        OnItemClicked(REVIVE_SCROLL);
    }

    /// <summary>
    /// Offers the item on every hero (each slot shows it only where it helps; with none held, a
    /// tap on the bubble offers to buy one and uses it); tapping the same item again takes the
    /// offer back.
    /// </summary>
    public void OnItemClicked(string resourceName)
    {
        if (!InteractionAllowed())
        {
            gameObject.Shake();
            return;
        }
        InventoryItem item = null;
        if (m_SelectedItem == null || m_SelectedItem.Resource != resourceName)
        {
            item = new InventoryItem(resourceName, GameState.Player.GetResourceValue(resourceName));
        }
        offer(item);
    }

    /// <summary>
    /// Sent by a slot that used (or bought and used) an item: the offer closes and the counts
    /// and bars show the change.
    /// </summary>
    public void ItemConsumed(bool lastOne)
    {
        offer(null);
        UpdateItemCounts();
        foreach (DungeonProgressionSlot slot in Slots)
        {
            slot.UpdateSlot();
        }
    }

    private void offer(InventoryItem item)
    {
        m_SelectedItem = item;
        foreach (DungeonProgressionSlot slot in Slots)
        {
            slot.InventoryItemHit(item);
        }
    }

    /// <summary>
    /// A tap on a hero shows the hero's details.
    /// </summary>
    public void OnChicletClicked(Slot actor)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("HeroDetailsPopup");
        HeroDetailsPopup popup = go.GetComponent<HeroDetailsPopup>();
        popup.actor = actor;
        ServiceLocator.Popups.OpenPopup(popup);
        popup.startAnimation();
    }

    /// <summary>
    /// Shows the found chest's icon and counts it.
    /// </summary>
    public void OnLootFound(string lootType)
    {
        m_LootFound++;
        GetChestIconFromChestType(lootType).SetActive(true);
        LootCountText.text = m_LootFound.ToString();
        LootCountText.Commit();
    }

    public GameObject GetChestIconFromChestType(string chestType)
    {
        switch (chestType)
        {
            case TreasureChestLoot.RARE_CHEST:
                return RareTreasureIcon;
            case TreasureChestLoot.EVENT_CHEST:
                return EventTreasureIcon;
            default:
                return CommonTreasureIcon;
        }
    }

    private bool InteractionAllowed()
    {
        return isHordeRestArea || Des == null || Des.HUDInteractionEnabled;
    }
}
