using System.Collections.Generic;

/// <summary>
/// A hero's or monster's card statistics: rarity (1 common .. 7 mythic), class, affinity, evolve
/// stars and its level-1 battle stats, which grow by GrowthPerLevel (a share of the level-1
/// value) with each level above 1.
/// </summary>
public class StatisticsComponent : BaseComponent
{
    private static readonly string[] RARITY_ABBREVS = { "C", "U", "R", "E", "L", "H", "M" };
    private static readonly string[] RARITY_NAMES = { "Common", "Uncommon", "Rare", "Epic", "Legendary", "Heroic", "Mythic" };

    public int Rarity = 1;
    public string ClassType = string.Empty;
    public string ClassAbrv = string.Empty;
    public string ClassFriendlyName = string.Empty;
    public string Affinity = string.Empty;
    public int CurEvolve = 1;
    public int MaxEvolve = 1;
    public List<string> Modifiers = new List<string>();

    public int Hp;
    public int Attack;
    public int Defense;
    public int Magic;
    public int MagicDefense;
    public int Luck;
    public int Critical;
    public double GrowthPerLevel = 0.1;

    /// <summary>
    /// The class's icon sprite.
    /// </summary>
    public string ClassIcon
    {
        get { return "Chicklet_" + ClassFriendlyName + "Icon"; }
    }

    public bool IsCommander
    {
        get { return ClassType == "commander"; }
    }

    public string RarityAbbrev
    {
        get { return RARITY_ABBREVS[RarityIndex]; }
    }

    /// <summary>
    /// The rarity with the evolve stage, e.g. "R2".
    /// </summary>
    public string RarityAbbrevFull
    {
        get { return RarityAbbrev + CurEvolve; }
    }

    public string RarityNameInternal
    {
        get { return RARITY_NAMES[RarityIndex]; }
    }

    public string RarityName
    {
        get { return HB.Loc(RarityNameInternal); }
    }

    private int RarityIndex
    {
        get
        {
            if (Rarity < 1)
            {
                return 0;
            }
            if (Rarity > RARITY_ABBREVS.Length)
            {
                return RARITY_ABBREVS.Length - 1;
            }
            return Rarity - 1;
        }
    }

    /// <summary>
    /// A battle stat ("Hp", "Attack", "Defense", "Magic", "MagicDefense", "Luck", "Critical") at
    /// the given level; 0 for any other name.
    /// </summary>
    public double GetStatAtLevel(string statName, int level)
    {
        double baseValue = 0;
        switch (statName)
        {
            case "Hp": baseValue = Hp; break;
            case "Attack": baseValue = Attack; break;
            case "Defense": baseValue = Defense; break;
            case "Magic": baseValue = Magic; break;
            case "MagicDefense": baseValue = MagicDefense; break;
            case "Luck": baseValue = Luck; break;
            case "Critical": baseValue = Critical; break;
        }
        if (level < 1)
        {
            level = 1;
        }
        return baseValue + baseValue * GrowthPerLevel * (level - 1);
    }
}
