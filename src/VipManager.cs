using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's VIP status: the VIP level is the player's "e_resource_vip_level" resource, and
/// each level's perks come from the "e_vip" entity's VipComponent.
/// </summary>
public class VipManager
{
    public const string VIP_LEVEL_RESOURCE = "e_resource_vip_level";
    public const string VIP_ENTITY = "e_vip";

    public int MaxLevel
    {
        get
        {
            VipComponent vip = GetVipComponent();
            return vip != null ? vip.Levels.Count : 0;
        }
    }

    public bool IsVipActive()
    {
        return GetCurrentLevel() > 0;
    }

    /// <summary>
    /// The player's VIP level, capped at the highest level the data describes.
    /// </summary>
    public int GetCurrentLevel()
    {
        if (GameState.Player == null)
        {
            return 0;
        }
        return Math.Min((int)GameState.Player.GetResourceValue(VIP_LEVEL_RESOURCE), MaxLevel);
    }

    /// <summary>
    /// The current level's value of a perk; 0 without VIP or when the level lacks the perk.
    /// </summary>
    public double GetValueForField(string field)
    {
        int level = GetCurrentLevel();
        if (level <= 0)
        {
            return 0;
        }
        Dictionary<string, double> perks = GetVipComponent().Levels[level - 1];
        return perks.ContainsKey(field) ? perks[field] : 0;
    }

    /// <summary>
    /// Seconds before its end at which a VIP's research can be finished for free.
    /// </summary>
    public double GetResearchEarlyTime()
    {
        return GetValueForField("researchEarlyTime");
    }

    /// <summary>
    /// The extra amount a VIP gets on a grant of a resource: the level's percent bonus for that
    /// resource, rounded down. 20 coins with a 10 percent bonus give 2.
    /// </summary>
    public double RunVipCheck(string resourceName, double quantity)
    {
        return Math.Floor(quantity * GetValueForField(resourceName) / 100);
    }

    private VipComponent GetVipComponent()
    {
        GameObject vip = ServiceLocator.EntityTemplates.getEntityTemplateByName(VIP_ENTITY, true);
        return vip != null ? vip.GetComponent<VipComponent>() : null;
    }
}
