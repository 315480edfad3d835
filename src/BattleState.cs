using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rules of a fight between the scene's teams. Each team takes its turns in actor order,
/// skipping the dead. An ability's power is a roll between AttackMin and AttackMax; damage adds
/// the user's Attack (Magic for magic abilities) times AttackMod, is scaled by the row modifiers,
/// is cut by the target's MitigationStat as power * 100 / (100 + stat), and is raised by half
/// on a critical hit (Critical percent chance); heals add the user's Magic times AttackMod;
/// buffs raise the TargetAttribute by Value percent.
/// </summary>
public class BattleState
{
    public BattleScene Scene;
    public List<BattleTeam> Teams = new List<BattleTeam>();

    private Dictionary<BattleTeam, int> m_NextActorIndex = new Dictionary<BattleTeam, int>();

    /// <summary>
    /// Sorts each team's slots by actor id and starts every team's turn order at its first actor.
    /// </summary>
    public void GenerateIndicies()
    {
        m_NextActorIndex.Clear();
        foreach (BattleTeam team in Teams)
        {
            team.Squad.Slots.Sort(CompareByActorId);
            m_NextActorIndex[team] = 0;
        }
    }

    private static int CompareByActorId(Slot a, Slot b)
    {
        return a.ActorId.CompareTo(b.ActorId);
    }

    /// <summary>
    /// The team's next living actor in turn order, or null when none is alive.
    /// </summary>
    public Slot NextActor(BattleTeam team)
    {
        List<Slot> slots = team.Squad.Slots;
        int start = m_NextActorIndex.ContainsKey(team) ? m_NextActorIndex[team] : 0;
        for (int i = 0; i < slots.Count; i++)
        {
            int index = (start + i) % slots.Count;
            if (!slots[index].IsDead)
            {
                m_NextActorIndex[team] = (index + 1) % slots.Count;
                return slots[index];
            }
        }
        return null;
    }

    public BattleTeam GetOpposingTeam(BattleTeam team)
    {
        foreach (BattleTeam other in Teams)
        {
            if (other != team)
            {
                return other;
            }
        }
        return null;
    }

    /// <summary>
    /// Whom the ability lands on: a group ability hits every living actor of its side, a friendly
    /// one the most hurt living ally (or the user for a self ability), any other the user's hate
    /// target.
    /// </summary>
    public List<Slot> ChooseTargets(Slot user, AbilityComponent ability)
    {
        List<Slot> targets = new List<Slot>();
        BattleTeam side = ability.TargetsFriendly ? user.Team : GetOpposingTeam(user.Team);
        if (ability.TargetSelection.Contains("group"))
        {
            foreach (Slot slot in side.Squad.Slots)
            {
                if (!slot.IsDead)
                {
                    targets.Add(slot);
                }
            }
        }
        else if (ability.TargetsSelf)
        {
            targets.Add(user);
        }
        else if (ability.TargetsFriendly)
        {
            Slot mostHurt = null;
            foreach (Slot slot in side.Squad.Slots)
            {
                if (!slot.IsDead && (mostHurt == null || (double)slot.CurrentHp / slot.DerivedMaxHp < (double)mostHurt.CurrentHp / mostHurt.DerivedMaxHp))
                {
                    mostHurt = slot;
                }
            }
            if (mostHurt != null)
            {
                targets.Add(mostHurt);
            }
        }
        else if (user.HateState != null && user.HateState.GetTarget() != null)
        {
            targets.Add(user.HateState.GetTarget());
        }
        return targets;
    }

    /// <summary>
    /// Works out the ability's effect on the target and applies it. The queued buff items ride
    /// along on the player's attacks; one that kills spends them (BuffItemsUsed) on its target.
    /// </summary>
    public AbilityUseDetails CalculateAbilityDetails(Slot user, Slot target, AbilityComponent ability, List<string> queuedBuffItems)
    {
        AbilityUseDetails details = new AbilityUseDetails();
        details.User = user;
        details.Target = target;
        details.Ability = ability;
        int power = UnityEngine.Random.Range(ability.AttackMin, ability.AttackMax + 1);

        if (ability.Type == AbilityComponent.ABILITY_TYPE_HEAL)
        {
            details.IsHeal = true;
            details.Amount = target.Heal(power + (int)Math.Round(user.GetStat("Magic") * ability.AttackMod));
        }
        else if (ability.Type == AbilityComponent.ABILITY_TYPE_BUFF)
        {
            Dictionary<string, object> buff = new Dictionary<string, object>();
            buff[ability.TargetAttribute] = ability.Value;
            target.AddEncounterPercentBuff(buff);
        }
        else
        {
            bool magic = ability.BaseAttribute == AbilityComponent.BASEATTRIBUTE_MAGIC;
            double damage = power + user.GetStat(magic ? "Magic" : "Attack") * ability.AttackMod;
            damage *= RowModifier(ability, user, true) * RowModifier(ability, target, false);
            if (ability.CanBeMitigated)
            {
                damage = damage * 100.0 / (100.0 + Math.Max(0, target.GetStat(ability.MitigationStat)));
            }
            if (UnityEngine.Random.value * 100f < user.GetStat("Critical"))
            {
                details.IsCritical = true;
                damage *= 1.5;
            }
            details.Amount = Math.Max(1, (int)Math.Round(damage));
            target.TakeDamage(details.Amount);
            details.Killed = target.IsDead;
            if (details.Killed && queuedBuffItems != null && queuedBuffItems.Count > 0)
            {
                details.BuffItemsUsed = new List<string>(queuedBuffItems);
            }
            if (target.HateState != null)
            {
                target.HateState.AddHate(user, details.Amount);
            }
        }

        string abilityId = ability.GetEntityTemplateId();
        if (abilityId != null)
        {
            user.UsedProcs[abilityId] = (user.UsedProcs.ContainsKey(abilityId) ? user.UsedProcs[abilityId] : 0) + 1;
        }
        return details;
    }

    private double RowModifier(AbilityComponent ability, Slot slot, bool attacking)
    {
        if (ability.DamageModifiers == null || slot.SlotConfiguration == null || slot.SlotConfiguration.RowPosition == null)
        {
            return 1;
        }
        string row = slot.SlotConfiguration.RowPosition.ToLower();
        if (!ability.DamageModifiers.ContainsKey(row))
        {
            return 1;
        }
        return attacking ? ability.DamageModifiers[row].AttackModifier : ability.DamageModifiers[row].DefenseModifier;
    }
}
