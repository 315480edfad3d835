using System.Collections.Generic;

/// <summary>
/// A guild raid's data: the boss, how long a run lasts (ms), the requirement sets that make it
/// visible ("Visible"), what starting it consumes ("Consumes") and the buffs it gives heroes. The
/// server also reads its "Rewards" (grants for the attackers of a won run).
/// </summary>
public class RaidComponent : BaseComponent
{
    public string RaidBossId;
    public double Duration;
    public RequirementCollection Requirements;
    public RequirementCollection Consumes;
    public StatisticsComponent RaidBossStats;
    public Dictionary<string, List<EventScriptMemberAbilityConfiguration>> CombatBuffs = new Dictionary<string, List<EventScriptMemberAbilityConfiguration>>();

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        Requirements = LoadCollection(componentData.GetSubtree("Requirements"));
        Consumes = componentData.GetSubtree("Consumes") != null ? LoadCollection(componentData.GetSubtree("Consumes")) : null;
    }

    /// <summary>
    /// The buffs the raid gives a hero in its battles ("CombatBuffs": {heroId: [buff]}), or null.
    /// </summary>
    public List<EventScriptMemberAbilityConfiguration> GetCombatBuffsForHero(string heroId)
    {
        return CombatBuffs != null ? CombatBuffs.GetOrDefault(heroId) : null;
    }

    private static RequirementCollection LoadCollection(Dictionary<string, object> data)
    {
        RequirementCollection collection = new RequirementCollection();
        if (data != null)
        {
            collection.Initialize(data);
        }
        return collection;
    }
}
