/*
 * Keeps one actor's battle state on top of its hero rig. Health is stored only as DamageTaken and
 * is derived from GetStat("Hp"), which reads the rig's StatisticsComponent at the LevelUpComponent
 * level and then applies the flat and percent buff tables. TakeDamage, Heal, Revive and SetLevel
 * all change health through the CurrentHp setter and then rewrite the health bar text. A drop to
 * zero runs PlayDead, which tells the battle scene when the actor is player owned. The members
 * that touch the rig do nothing when Animation or its Character is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One actor of a squad and, in battle, of a team: the hero's card and rig, its place, its
/// health (the card's max HP less the damage taken, which a horde or dungeon run carries from
/// fight to fight), its abilities, buffs and hate list.
/// </summary>
public class Slot
{
    public string EntityId;
    public GameObject EntityInstance;
    public AnimationComponent Animation;
    public SlotConfiguration SlotConfiguration;
    public BattleTeam Team;
    public BattleScene CurrentBattleScene;
    public bool IsPlayerOwned;
    public bool Minion;
    public int ActorId;
    public float HomeX;
    public float HomeY;
    public int gridI;
    public int gridJ;
    public int Direction = 1;
    public string VisualTreatment = string.Empty;
    public bool AnimAttacking;
    public bool AnimDefending;
    public bool RenderingIntroTween;
    public string ActiveIdleAnimation;
    public bool hasTakenTurn;
    /// <summary>
    /// The only stored health value. Because HP is the max less this, a change of level or of an Hp
    /// buff moves CurrentHp with it, and zero means full health.
    /// </summary>
    public int DamageTaken;
    public List<AbilityInstanceConfiguration> Abilities = new List<AbilityInstanceConfiguration>();
    public Dictionary<string, int> UsedProcs = new Dictionary<string, int>();
    public HateList HateState;
    public List<AbilityLock> Locks = new List<AbilityLock>();

    /// <summary>
    /// Per-stat sums added to the level stat before any percentage is applied; keys are the stat
    /// names passed to GetStat.
    /// </summary>
    private Dictionary<string, double> m_FlatBuffs = new Dictionary<string, double>();
    /// <summary>
    /// Per-stat percentages, summed by addBuffs and applied to the value that already includes the
    /// flat buffs.
    /// </summary>
    private Dictionary<string, double> m_PercentBuffs = new Dictionary<string, double>();
    /// <summary>
    /// Set by InitHealthBar; when true, UpdateHealthBar puts the level into the bar text.
    /// </summary>
    private bool m_ShowLevel;

    public int SlotIndex
    {
        // Gives -1 while no configuration is set.
        get { return SlotConfiguration != null ? SlotConfiguration.SlotIndex : -1; }
    }

    public Squad Squad
    {
        get { return Team != null ? Team.Squad : null; }
    }

    public CharacterAudioComponent CharacterAudio
    {
        get
        {
            // Adds the audio component the first time it is asked for, so later calls return the
            // same one. Unlike Level and DisplayName, this needs EntityInstance to be set.
            CharacterAudioComponent audio = EntityInstance.GetComponent<CharacterAudioComponent>();
            if (audio == null)
            {
                audio = EntityInstance.AddComponent<CharacterAudioComponent>();
            }
            return audio;
        }
    }

    public int Level
    {
        get
        {
            LevelUpComponent levelUp = EntityInstance != null ? EntityInstance.GetComponent<LevelUpComponent>() : null;
            // A rig without a LevelUpComponent counts as level 1.
            return levelUp != null ? levelUp.CurrentLevel : 1;
        }
    }

    public string DisplayName
    {
        get { return EntityInstance != null ? EntityInstance.GetCardName() : string.Empty; }
    }

    /// <summary>
    /// A battle stat at the hero's level, with the flat buffs added and then the percent buffs
    /// applied: a 10 percent buff on 50 Attack gives 55.
    /// </summary>
    public double GetStat(string statName)
    {
        StatisticsComponent stats = EntityInstance != null ? EntityInstance.GetComponent<StatisticsComponent>() : null;
        // Without a StatisticsComponent the base is 0, so only the buffs count.
        double value = stats != null ? stats.GetStatAtLevel(statName, Level) : 0;
        if (m_FlatBuffs.ContainsKey(statName))
        {
            value += m_FlatBuffs[statName];
        }
        if (m_PercentBuffs.ContainsKey(statName))
        {
            // The percent applies to base plus flat buffs: base 50 with flat +10 and 10 percent
            // gives 60 + 6 = 66.
            value += value * m_PercentBuffs[statName] / 100.0;
        }
        return value;
    }

    public int DerivedMaxHp
    {
        // Rounded and at least 1, so a rig with no stats still has 1 HP. Math.Round sends halves
        // to the even number, so 48.5 gives 48 and 49.5 gives 50.
        get { return Math.Max(1, (int)Math.Round(GetStat("Hp"))); }
    }

    public int CurrentHp
    {
        // Never below 0, even when DamageTaken exceeds a max that has since dropped, for example
        // after RemoveAllBuffs removes an Hp buff.
        get { return Math.Max(0, DerivedMaxHp - DamageTaken); }
        // Clamps to 0..max and stores the difference. With a max of 100, setting 130 stores 0
        // damage and setting -5 stores 100.
        set { DamageTaken = DerivedMaxHp - Mathf.Clamp(value, 0, DerivedMaxHp); }
    }

    public bool IsDead
    {
        get { return CurrentHp <= 0; }
    }

    public bool SortAsDead
    {
        get { return IsDead; }
    }

    public void TakeDamage(int amount)
    {
        // Sampled before the change so PlayDead runs only on the hit that kills, and not again on
        // hits to an actor that is already dead.
        bool wasAlive = !IsDead;
        CurrentHp = CurrentHp - amount;
        UpdateHealthBar(true);
        if (wasAlive && IsDead)
        {
            PlayDead();
        }
    }

    /// <summary>
    /// Heals a living actor up to its max HP and returns the HP actually restored.
    /// </summary>
    public int Heal(int amount)
    {
        // A dead actor can only come back through Revive.
        if (IsDead)
        {
            return 0;
        }
        int before = CurrentHp;
        CurrentHp = before + amount;
        UpdateHealthBar(true);
        // Returns the actual gain, after the setter's clamp: at 90 of 100, healing 25 returns 10.
        return CurrentHp - before;
    }

    /// <summary>
    /// Brings a dead actor back with the given HP; in battle the scene tells its listeners.
    /// </summary>
    public void Revive(int hp)
    {
        // Does nothing for a living actor, so it never overwrites that actor's current HP.
        if (!IsDead)
        {
            return;
        }
        // At least 1 HP, so the actor is not left dead; a value above the max is cut to the max by
        // the setter.
        CurrentHp = Math.Max(1, hp);
        if (Animation != null && Animation.Character != null)
        {
            Animation.playAnimation(Animation.IdleState, true);
            Animation.Character.healthBarVisible = true;
        }
        UpdateHealthBar(true);
        if (CurrentBattleScene != null && IsPlayerOwned)
        {
            CurrentBattleScene.PlayerRevived(this);
        }
    }

    public void PlayDead()
    {
        // Plays the death sound, then does the same as PlayDeadSilent. Calling PlayDeadSilent
        // alone shows the death on the rig with no sound and no scene notice.
        ServiceLocator.SoundManager.PlayClip(CharacterAudio.Death);
        PlayDeadSilent();
        if (CurrentBattleScene != null && IsPlayerOwned)
        {
            CurrentBattleScene.PlayerDied(this);
        }
    }

    public void PlayDeadSilent()
    {
        if (Animation != null && Animation.Character != null)
        {
            Animation.playAnimation(Animation.DeathState, false);
            Animation.Character.healthBarVisible = false;
            Animation.Character.moveIndicatorVisible = false;
        }
    }

    public void InitializeHateList(BattleScene scene)
    {
        // Builds a new list on each call and adds every actor in the scene, this one included.
        HateState = new HateList(this);
        foreach (Slot actor in scene.m_allActors)
        {
            HateState.AddActor(actor);
        }
    }

    /// <summary>
    /// Readies the health bar (hidden until the fight begins); showLevel adds the level to it.
    /// </summary>
    public void InitHealthBar(bool showLevel)
    {
        // Actors on the player team always show their level, whatever is passed.
        m_ShowLevel = showLevel || (Team != null && Team.Type == BattleTeam.TYPE_PLAYER);
        if (Animation != null && Animation.Character != null)
        {
            Animation.Character.healthBarVisible = false;
        }
    }

    public void UpdateHealthBar(bool animate)
    {
        if (Animation == null || Animation.Character == null || Animation.Character.HealthBar == null)
        {
            return;
        }
        // The bar reads the name, then the level if m_ShowLevel is set, then current/max, such as
        // 40/100.
        string text = DisplayName;
        if (m_ShowLevel)
        {
            text += " " + HB.LocWithParams("battle_level", "Battle", Hash.Create("level", Level));
        }
        text += " " + CurrentHp + "/" + DerivedMaxHp;
        Animation.Character.HealthBar.text = text;
        Animation.Character.HealthBar.Commit();
        if (animate)
        {
            Animation.Character.gameObject.MildShake();
        }
    }

    public void SetupVisualTreatment()
    {
        if (Animation == null || Animation.Character == null)
        {
            return;
        }
        Animation.Character.Tint = VisualTreatment == "boss" ? new Color(1f, 0.8f, 0.8f, 1f) : Color.white;
    }

    /// <summary>
    /// Boss rigs use the big character size; every other rig uses 1.
    /// </summary>
    public float GetRigScaleWithVisualTreatment()
    {
        return VisualTreatment == "boss" ? (float)AnimationComponent.BigCharacterSize : 1f;
    }

    /// <summary>
    /// Puts the actor at the given level with full health.
    /// </summary>
    public void SetLevel(int level)
    {
        LevelUpComponent levelUp = EntityInstance.GetComponent<LevelUpComponent>();
        if (levelUp != null && levelUp.CurrentLevel != level)
        {
            levelUp.CurrentLevel = level;
        }
        // Clears the damage after the level change, so the actor starts at the new level's full
        // max.
        DamageTaken = 0;
        UpdateHealthBar(false);
    }

    public void AddEncounterPercentBuff(Dictionary<string, object> buffs)
    {
        addBuffs(m_PercentBuffs, buffs);
    }

    public void AddEncounterBuff(Dictionary<string, object> buffs)
    {
        addBuffs(m_FlatBuffs, buffs);
    }

    private void addBuffs(Dictionary<string, double> target, Dictionary<string, object> buffs)
    {
        foreach (KeyValuePair<string, object> buff in buffs)
        {
            double amount = Convert.ToDouble(buff.Value);
            target[buff.Key] = (target.ContainsKey(buff.Key) ? target[buff.Key] : 0) + amount;
        }
        // Refreshed because an Hp buff changes the max shown on the bar.
        UpdateHealthBar(false);
    }

    public bool HasBuffs
    {
        get { return m_FlatBuffs.Count > 0 || m_PercentBuffs.Count > 0; }
    }

    public void ActivateBuffParticleEffects()
    {
        if (Animation != null && Animation.Character != null)
        {
            Animation.Character.buffEffectVisible = HasBuffs;
        }
    }

    public void RemoveAllBuffs()
    {
        m_FlatBuffs.Clear();
        m_PercentBuffs.Clear();
        if (Animation != null && Animation.Character != null)
        {
            Animation.Character.buffEffectVisible = false;
        }
    }

    public void RemoveAllLocks()
    {
        Locks.Clear();
    }
}
