using System;
using UnityEngine;

/// <summary>
/// What a guild's level gives it, read from the "e_guild_level_curve" entity. Levels past the
/// curve's end get its last entry.
/// </summary>
public class GuildLevelCurveManager
{
    public const string CURVE_ID = "e_guild_level_curve";

    private GuildLevelCurveComponent Curve
    {
        get
        {
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(CURVE_ID);
            return template.GetComponent<GuildLevelCurveComponent>();
        }
    }

    private static int Index(int level, int length)
    {
        return Math.Max(0, Math.Min(level, length) - 1);
    }

    public int GetCapacity(int level)
    {
        int[] capacity = Curve.Capacity;
        return capacity[Index(level, capacity.Length)];
    }

    public int GetRelicSlots(int level)
    {
        int[] slots = Curve.RelicSlots;
        return slots[Index(level, slots.Length)];
    }

    public double GetResourceCap(int level)
    {
        double[] caps = Curve.AetherCap;
        return caps[Index(level, caps.Length)];
    }

    /// <summary>
    /// The first level at or after fromLevel that gives one more relic slot than the level before
    /// it; past the curve's end, fromLevel itself.
    /// </summary>
    public int GetNextRelicUnlock(int fromLevel)
    {
        int[] slots = Curve.RelicSlots;
        for (int level = Math.Max(fromLevel, 2); level <= slots.Length; level++)
        {
            if (slots[level - 1] > slots[level - 2])
            {
                return level;
            }
        }
        return fromLevel;
    }
}
