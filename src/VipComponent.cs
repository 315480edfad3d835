using System.Collections.Generic;

/// <summary>
/// Data: the VIP perks of each VIP level, level 1 first. A perk is a named number, e.g.
/// "researchEarlyTime" (seconds) or a resource id whose value is a percent bonus on that resource.
/// </summary>
public class VipComponent : BaseComponent
{
    public List<Dictionary<string, double>> Levels = new List<Dictionary<string, double>>();
}
