/*
 * Fills the panel's text meshes from the hero's StatisticsComponent at its current level, using 1
 * when there is no LevelUpComponent. EntityInstance must be set before setup is called.
 */
using System;
using UnityEngine;

/// <summary>
/// A hero's stats panel: level and the battle stats at that level.
/// </summary>
public class StatsUI : MonoBehaviour
{
    [NonSerialized] public GameObject EntityInstance;
    public tk2dTextMesh LevelText;
    public tk2dTextMesh HpText;
    public tk2dTextMesh AttackText;
    public tk2dTextMesh DefenseText;
    public tk2dTextMesh MagicText;
    public tk2dTextMesh MagicDefenseText;

    public void setup()
    {
        StatisticsComponent stats = EntityInstance.GetComponent<StatisticsComponent>();
        LevelUpComponent levelUp = EntityInstance.GetComponent<LevelUpComponent>();
        int level = levelUp != null ? levelUp.CurrentLevel : 1;
        setText(LevelText, level.ToString());
        // The "0" format rounds to a whole number, so 52.6 shows as 53. Unlike Slot.GetStat, this
        // adds no encounter buffs.
        setText(HpText, stats.GetStatAtLevel("Hp", level).ToString("0"));
        setText(AttackText, stats.GetStatAtLevel("Attack", level).ToString("0"));
        setText(DefenseText, stats.GetStatAtLevel("Defense", level).ToString("0"));
        setText(MagicText, stats.GetStatAtLevel("Magic", level).ToString("0"));
        setText(MagicDefenseText, stats.GetStatAtLevel("MagicDefense", level).ToString("0"));
    }

    private static void setText(tk2dTextMesh textMesh, string text)
    {
        textMesh.text = text;
        textMesh.Commit();
    }
}
