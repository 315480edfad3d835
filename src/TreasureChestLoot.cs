using System.Collections.Generic;

/// <summary>
/// The chest on a map's treasure node (node data {"chestType": "TreasureChest" |
/// "TreasureChestUber" | "EventTreasureChest", "lootTable": loot entity id}). Opening it has the
/// server roll the loot table, and shows the grant in the chest popup.
/// </summary>
public class TreasureChestLoot
{
    public const string COMMON_CHEST = "TreasureChest";
    public const string RARE_CHEST = "TreasureChestUber";
    public const string EVENT_CHEST = "EventTreasureChest";

    public MapNode MapNode;
    public string ChestType = COMMON_CHEST;
    public string LootTable;
    public bool IsOpened;

    public void loadFromServerObject(Dictionary<string, object> data)
    {
        ChestType = data.GetOrDefault("chestType") as string ?? COMMON_CHEST;
        LootTable = data.GetOrDefault("lootTable") as string;
        IsOpened = data.SafeGetBool("opened", false);
    }

    public bool IsRare
    {
        get { return ChestType == RARE_CHEST; }
    }

    /// <summary>
    /// Opens the chest once: the grant the server rolled is shown (and granted) by the chest popup,
    /// and the party HUD counts it once the popup closes.
    /// </summary>
    public void Open(DungeonExplorerScene scene)
    {
        if (IsOpened)
        {
            return;
        }
        IsOpened = true;
        OpenChestTransaction transaction = new OpenChestTransaction(LootTable);
        transaction.SuccessCallback = delegate(BaseTransaction t)
        {
            if (!t.Successful || t.ResultsRaw.GetSubtree("grant") == null)
            {
                IsOpened = false;
                OKPopupBehavior.Open(HB.Loc("chest_open_failed_title"), HB.Loc("chest_open_failed_body"));
                return;
            }
            InstantTreasureOpenPopup popup = InstantTreasureOpenPopup.Instance;
            popup.ThisGrant = Grant.CreateFromData(t.ResultsRaw.GetSubtree("grant"));
            popup.isRare = IsRare;
            popup.ParentDungeonExplorer = scene;
            ServiceLocator.Popups.OpenPopup(popup);
            if (scene.HUD != null)
            {
                scene.HUD.OnLootFound(ChestType);
                popup.OnPopupClosed += scene.HUD.UpdateItemCounts;
            }
        };
        transaction.queue();
    }
}
