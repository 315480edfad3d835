using UnityEngine;

/// <summary>
/// The scene of a map run ("DungeonExplorerScene"): the party HUD over the player's current map,
/// and the map's chests. HUD and user input can be switched off while a popup of the run is up.
/// </summary>
public class DungeonExplorerScene : BaseScene
{
    public static DungeonExplorerScene Instance;

    public bool HUDInteractionEnabled = true;
    public bool UserInteractionEnabled = true;
    public DungeonExplorerHUD HUD;

    public PlayerMap CurrentMap
    {
        get { return GameState.Player.CurrentMap; }
    }

    public override void OnShow()
    {
        Instance = this;
        HUD = DungeonExplorerHUD.Show(false);
        HUD.Des = this;
        addObjectToScene(HUD.gameObject);
        HUD.Layout();
    }

    public override void OnHide()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Opens a chest of the given loot table and kind ("TreasureChest", "TreasureChestUber" or
    /// "EventTreasureChest").
    /// </summary>
    public void OpenChest(string lootTable, string chestType)
    {
        TreasureChestLoot chest = new TreasureChestLoot();
        chest.LootTable = lootTable;
        chest.ChestType = chestType;
        chest.Open(this);
    }
}
