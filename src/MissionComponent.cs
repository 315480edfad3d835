using System.Collections.Generic;

/// <summary>
/// A mission on the world map: its kind ("event" for an event's mission, with LinkedEvent), what
/// it takes to enter, and the combat buffs its script gives heroes, by hero template id.
/// </summary>
public class MissionComponent : BaseComponent
{
    public string Type;
    public string LinkedEvent;
    public RequirementCollection Requirements = new RequirementCollection();
    public Dictionary<string, List<EventScriptMemberAbilityConfiguration>> CombatBuffs = new Dictionary<string, List<EventScriptMemberAbilityConfiguration>>();

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        Requirements = new RequirementCollection();
        Requirements.Initialize(componentData != null ? componentData.GetSubtree("Requirements") : null);
    }

    public List<EventScriptMemberAbilityConfiguration> GetCombatBuffsForHero(string heroId)
    {
        return CombatBuffs != null ? CombatBuffs.GetOrDefault(heroId) : null;
    }
}
