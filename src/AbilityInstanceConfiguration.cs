using UnityEngine;

/// <summary>
/// An ability as a hero's action script lists it: the ability's template id (also its name's
/// string key in the "Abilities" table), the training rank that unlocks it, and whether the
/// hero has it unlocked.
/// </summary>
public class AbilityInstanceConfiguration
{
    public string AbilityName;
    public int researchRequired;
    public bool Unlocked = true;

    public AbilityComponent Ability
    {
        get
        {
            if (string.IsNullOrEmpty(AbilityName))
            {
                return null;
            }
            GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(AbilityName);
            return template != null ? template.GetComponent<AbilityComponent>() : null;
        }
    }
}
