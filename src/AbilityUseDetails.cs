using System.Collections.Generic;

/// <summary>
/// What one use of an ability did to one target: the damage dealt or HP healed, whether it was a
/// critical hit, whether the target died of it, and the battle items spent on it then.
/// </summary>
public class AbilityUseDetails
{
    public Slot User;
    public Slot Target;
    public AbilityComponent Ability;
    public int Amount;
    public bool IsHeal;
    public bool IsCritical;
    public bool Killed;
    public List<string> BuffItemsUsed;
}
