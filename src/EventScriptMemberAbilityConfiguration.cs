/// <summary>
/// A combat buff an event, mission or raid script gives a hero: an ability to use on the hero
/// (AbilityToUse), or an amount added to TargetStat ("All" for every stat, "EventCommanderLevel"
/// to raise the hero to the commander's level), as a "percent" or "flat" ModType.
/// </summary>
public class EventScriptMemberAbilityConfiguration
{
    public string AbilityToUse;
    public string TargetStat;
    public double Amount;
    public string ModType;
}
