/*
 * Fills a hero's abilities panel from the entity's ActionComponent. setup writes the basic attack
 * name, then pairs the three fixed name/icon slots with the script's ability list in order. A slot
 * is blanked and its icon hidden when it has no ability, or when the ability is locked and
 * hideLocked is set. setIcon clears the slot's icon and fetches the new one asynchronously.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hero's abilities panel: the basic attack and up to three special abilities, each with its
/// name and icon; a locked ability reads as locked.
/// </summary>
public class AbilitiesUI : MonoBehaviour
{
    [NonSerialized] public GameObject EntityInstance;
    public tk2dTextMesh basicAttackName;
    public tk2dTextMesh ability1Name;
    public tk2dTextMesh ability2Name;
    public tk2dTextMesh ability3Name;
    public GameObject ability1Icon;
    public GameObject ability2Icon;
    public GameObject ability3Icon;

    /// <summary>
    /// Fills the panel; with hideLocked, locked abilities are left out instead of marked.
    /// </summary>
    public void setup(bool hideLocked)
    {
        // EntityInstance must be assigned from code before setup runs.
        ActionComponent action = EntityInstance.GetComponent<ActionComponent>();
        basicAttackName.text = action.BasicAttack != null ? HB.Loc(action.BasicAttack.AbilityName, "Abilities") : string.Empty;
        basicAttackName.Commit();
        List<AbilityInstanceConfiguration> abilities = action.GetAbilitiesFromScript();
        tk2dTextMesh[] names = { ability1Name, ability2Name, ability3Name };
        GameObject[] icons = { ability1Icon, ability2Icon, ability3Icon };
        for (int i = 0; i < names.Length; i++)
        {
            // Example: two abilities, the second locked, with hideLocked set: slot 0 shown, slot 1
            // hidden, slot 2 hidden because 2 is not below Count.
            bool shown = i < abilities.Count && (abilities[i].Unlocked || !hideLocked);
            // Clearing first stops a hidden slot keeping the name from an earlier setup call.
            names[i].text = string.Empty;
            if (shown)
            {
                names[i].text = HB.Loc(abilities[i].AbilityName, "Abilities");
                if (!abilities[i].Unlocked)
                {
                    names[i].text += " " + HB.Loc("battle_ability_locked", "Battle");
                }
                setIcon(icons[i], abilities[i].Ability);
            }
            names[i].Commit();
            icons[i].SetActive(shown);
        }
    }

    private void setIcon(GameObject iconRoot, AbilityComponent ability)
    {
        // This returns before DestroyAllChildren, so a missing ability or icon name leaves the
        // slot's previous icon in place.
        if (ability == null || string.IsNullOrEmpty(ability.Icon))
        {
            return;
        }
        iconRoot.DestroyAllChildren();
        ServiceLocator.ResourceCache.FetchIconComponentAsset(ability.Icon, iconRoot, delegate(GameObject icon)
        {
            icon.transform.parent = iconRoot.transform;
            icon.transform.localPosition = Vector3.zero;
        });
    }
}
