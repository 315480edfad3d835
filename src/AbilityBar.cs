/*
 * Layout rebuilds the bar for one slot: one child per non-null ability, each a label and a
 * tk2dButton that sends OnAbilityClicked back to this object, with the button itself as the
 * argument so its Data carries the ability. OnAbilityClicked checks the team's mana and the
 * ability's isValid against the scene's current result. A refusal shows a flyup and a shake;
 * otherwise it records SelectedAbility and passes the choice to the scene. UpdateMana refreshes
 * the mana line, and Layout calls it last. Scene must be set for taps and mana to do anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's ability bar: the team's mana and a button for each special ability of the
/// selected hero. Tapping an ability the team can pay for makes it the hero's next action.
/// </summary>
public class AbilityBar : MonoBehaviour
{
    public const float ButtonSpacing = 70f;

    public tk2dTextMesh ManaText;
    public tk2dTextMesh HeroNameText;
    public BattleScene Scene;
    public Slot SelectedSlot;
    [NonSerialized] public AbilityComponent SelectedAbility;

    /// <summary>
    /// The bar owns these children; every Layout destroys them before building anew.
    /// </summary>
    private List<GameObject> m_Buttons = new List<GameObject>();

    /// <summary>
    /// Shows the given hero's abilities, one button each ("Ability1", "Ability2", ...).
    /// </summary>
    public void Layout(Slot slot)
    {
        SelectedSlot = slot;
        foreach (GameObject button in m_Buttons)
        {
            Destroy(button);
        }
        m_Buttons.Clear();
        HeroNameText.text = slot != null ? slot.DisplayName : string.Empty;
        HeroNameText.Commit();
        if (slot != null)
        {
            for (int i = 0; i < slot.Abilities.Count; i++)
            {
                AbilityComponent ability = slot.Abilities[i].Ability;
                if (ability == null)
                {
                    continue;
                }
                // Numbered by buttons already made, so skipped abilities leave no gap: [A, null,
                // B] gives Ability1 at y -70 and Ability2 at y -140.
                GameObject buttonObject = new GameObject("Ability" + (m_Buttons.Count + 1));
                buttonObject.layer = gameObject.layer;
                buttonObject.transform.parent = transform;
                buttonObject.transform.localPosition = new Vector3(0f, -ButtonSpacing * (m_Buttons.Count + 1), 0f);
                tk2dTextMesh label = buttonObject.AddComponent<tk2dTextMesh>();
                label.text = HB.LocWithParams("battle_ability_button", "Battle", Hash.Create("name", HB.Loc(slot.Abilities[i].AbilityName, "Abilities"), "cost", ability.Cost));
                label.Commit();
                tk2dButton button = buttonObject.AddComponent<tk2dButton>();
                button.targetObject = gameObject;
                button.messageName = "OnAbilityClicked";
                // The button is passed as the argument, which is why OnAbilityClicked takes a
                // tk2dButton.
                button.PastSelfAsArg = true;
                button.Data = ability;
                m_Buttons.Add(buttonObject);
            }
        }
        UpdateMana();
    }

    public void UpdateMana()
    {
        // Without a scene or player team the text keeps its last value.
        if (Scene != null && Scene.PlayerTeam != null)
        {
            ManaText.text = HB.LocWithParams("battle_mana", "Battle", Hash.Create("mana", Scene.GetMana(Scene.PlayerTeam), "max", Scene.PlayerTeam.MaxMana));
            ManaText.Commit();
        }
    }

    public void OnAbilityClicked(tk2dButton button)
    {
        AbilityComponent ability = button.Data as AbilityComponent;
        if (ability == null || SelectedSlot == null || Scene == null)
        {
            return;
        }
        // A cost above the team's mana, or an ability that isValid rejects, both refuse the tap
        // and leave SelectedAbility unchanged.
        if (Scene.GetMana(Scene.PlayerTeam) < ability.Cost || !ability.isValid(SelectedSlot, Scene.CurrentResult))
        {
            FlyupStatusText.Show(HB.Loc("battle_not_enough_mana", "Battle"), string.Empty, button.transform.position);
            button.gameObject.MildShake();
            return;
        }
        ServiceLocator.SoundManager.PlayClip("UI_select_ability_01");
        SelectedAbility = ability;
        Scene.OnAbilitySelected(SelectedSlot, ability);
    }
}
