using System.Collections.Generic;

/// <summary>
/// What using ("opening") a resource does: the grants it holds, and for potions and revive
/// scrolls the share of a hero's health it restores and whether it brings a fallen hero back.
/// </summary>
public class OnOpenEffect
{
    public List<Grant> Contents = new List<Grant>();
    public bool Revive;
    public double HealPercent;

    public OnOpenEffect(Dictionary<string, object> data)
    {
        Revive = data.SafeGetBool("Revive", false);
        HealPercent = data.SafeGetDouble("HealPercent", 0);
        foreach (object grant in (data.GetOrDefault("Contents") as List<object>) ?? new List<object>())
        {
            Contents.Add(Grant.CreateFromData(grant as Dictionary<string, object>));
        }
    }
}
