/*
 * Shows the renown levels of one quest region in a popup. Open loads the prefab and wires its
 * close button. It then asks QuestManager for the region's level count, the player's current level
 * and the renown each level needs, and joins one localized line per level into a single text
 * block.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A quest region's renown levels: the title each level brings and the renown it needs, the
/// player's current level marked.
/// </summary>
public class RegionRenownRewardsPopup : PopupBehavior
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh LevelsText;
    public tk2dButton CloseButton;

    public static RegionRenownRewardsPopup Open(string regionName)
    {
        RegionRenownRewardsPopup popup = ServiceLocator.ResourceCache.Create("RegionRenownRewardsPopup").GetComponent<RegionRenownRewardsPopup>();
        popup.CloseButton.targetObject = popup.gameObject;
        popup.CloseButton.messageName = "OnCloseClicked";
        popup.TitleText.text = HB.Loc(regionName + "_name", "Passive Quests");
        popup.TitleText.Commit();

        QuestManager quests = ServiceLocator.QuestManager;
        // The level that matches this gets the "> " prefix below. A current level of 0, or any
        // value outside 1..levelCount, marks no line.
        int current = quests.GetCurrentRenownLevel(regionName);
        List<string> lines = new List<string>();
        int levelCount = quests.GetRegion(regionName).RenownLevels.Count;
        // Levels are 1-based, so a region with 3 renown levels gives lines for levels 1, 2 and 3,
        // in that order.
        for (int level = 1; level <= levelCount; level++)
        {
            // The renown is formatted with "N0": no decimals, with the culture's group separators,
            // so 12500 becomes "12,500" under an English culture.
            string line = HB.LocWithParams("renown_level_line", "Passive Quests", Hash.Create(
                "level", level,
                "title", HB.Loc(regionName + "_title_" + level, "Passive Quests"),
                "renown", quests.GetRenownNeededForLevel(regionName, level).ToString("N0")));
            lines.Add(level == current ? "> " + line : line);
        }
        popup.LevelsText.text = string.Join("\n", lines.ToArray());
        popup.LevelsText.Commit();
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public void OnCloseClicked()
    {
        Close();
    }

    public override bool ShowHUD { get { return true; } }

    public override string PopupName { get { return "RegionRenownRewardsPopup"; } }
}
