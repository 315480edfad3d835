using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The guild's aether: its kinds, in the order every aether display lists them, and what a hero
/// given up to the guild turns into.
/// </summary>
public class AetherManager
{
    public static string[] aetherOrder = new string[] { "e_resource_aether_basic", "e_resource_aether_fire", "e_resource_aether_water", "e_resource_aether_nature" };

    /// <summary>
    /// The aether a hero yields: basic aether by rarity and level, and aether of the hero's own
    /// affinity by rarity (none when the guild has no aether of that affinity).
    /// </summary>
    public Dictionary<string, int> GetAetherConversionForHero(GameObject hero)
    {
        StatisticsComponent stats = hero.GetComponent<StatisticsComponent>();
        string affinityAether = "e_resource_aether_" + stats.Affinity;
        Dictionary<string, int> conversion = new Dictionary<string, int>();
        foreach (string aetherId in aetherOrder)
        {
            conversion[aetherId] = 0;
        }
        conversion["e_resource_aether_basic"] = stats.Rarity * 10 + hero.GetLevel();
        conversion[affinityAether] = System.Array.IndexOf(aetherOrder, affinityAether) > 0 ? stats.Rarity * 5 : 0;
        return conversion;
    }
}
