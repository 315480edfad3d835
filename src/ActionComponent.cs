using System.Collections.Generic;

/// <summary>
/// A hero's action script: the basic attack it uses every turn and the special abilities it can
/// use for mana.
/// </summary>
public class ActionComponent : BaseComponent
{
    public const string DEFAULT_BASIC_ATTACK = "e_ability_basic_attack";

    public AbilityInstanceConfiguration BasicAttack;
    public List<AbilityInstanceConfiguration> Abilities = new List<AbilityInstanceConfiguration>();

    /// <summary>
    /// A script without its own basic attack uses DEFAULT_BASIC_ATTACK.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        if (BasicAttack == null || string.IsNullOrEmpty(BasicAttack.AbilityName))
        {
            BasicAttack = new AbilityInstanceConfiguration();
            BasicAttack.AbilityName = DEFAULT_BASIC_ATTACK;
        }
    }

    /// <summary>
    /// The script's abilities, each marked Unlocked when the hero's training rank reaches its
    /// researchRequired.
    /// </summary>
    public List<AbilityInstanceConfiguration> GetAbilitiesFromScript()
    {
        int rank = EntityData != null && EntityData.Training != null ? EntityData.Training.RankLevel : 0;
        List<AbilityInstanceConfiguration> abilities = new List<AbilityInstanceConfiguration>();
        foreach (AbilityInstanceConfiguration ability in Abilities)
        {
            AbilityInstanceConfiguration copy = new AbilityInstanceConfiguration();
            copy.AbilityName = ability.AbilityName;
            copy.researchRequired = ability.researchRequired;
            copy.Unlocked = ability.researchRequired <= rank;
            abilities.Add(copy);
        }
        return abilities;
    }
}
