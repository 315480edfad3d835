using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Combat ability definition. The string constants are the values compared against the matching
/// string fields, for example Type against ABILITY_TYPE_BASIC in isBasic.
/// </summary>
public class AbilityComponent : BaseComponent
{
    public string ProcWindow;
    public string RenderType;

    public EffectConfiguration EffectConfiguration;
    public bool CanStack;

    public const string EFFECT_TYPE_RIGGED = "Rigged";
    public const string EFFECT_TYPE_STORM = "Storm";

    public const string ATTACKER_DESTINATION_MIDFIELD = "Midfield";
    public const string ATTACKER_DESTINATION_HOME = "Home";
    public const string ATTACKER_DESTINATION_DEFEND = "Defend";
    public const string ATTACKER_DESTINATION_VICTIM = "Victim";

    public string Type;
    public string Category;

    public const string ABILITY_TYPE_HEAL = "heal";
    public const string ABILITY_TYPE_DAMAGE = "damage";
    public const string ABILITY_TYPE_HEAL_OVER_TIME = "hot";
    public const string ABILITY_TYPE_DAMAGE_OVER_TIME = "dot";
    public const string ABILITY_TYPE_LOCK = "lock"; // -> Prevents target from attacking for XX turns
    public const string ABILITY_TYPE_MANA_DORK = "manadork"; // -> grants a slot some mana
    public const string ABILITY_TYPE_MANA_REGEN = "manaregen"; // -> granta slot some regular ol' mana regen
    public const string ABILITY_TYPE_INITIATIVE = "initiative"; // -> change the speed of gameplay
    public const string ABILITY_TYPE_WARD = "ward"; // -> prevent incoming damage 
    public const string ABILITY_TYPE_REFLECT = "reflect"; // -> Send Damage back to Source. Reduces Damage
    public const string ABILITY_TYPE_COUNTER = "counter"; // -> return remaining damage to opponent
    public const string ABILITY_TYPE_RAID_PENETRATION = "raidPenetration"; // -> piercing attacks get additional Dmg
    public const string ABILITY_TYPE_STUN = "stun"; // -> Survivor Ability that skips attacks
    public const string ABILITY_TYPE_AFFINITY = "affinity"; // -> grant or remove stat modifications to certain affinity types
    public const string ABILITY_TYPE_PROTECT = "protect"; // -->Protects a hero from another's blows
    public const string ABILITY_TYPE_BUFF = "buff"; //  allies or enemies -> has a temporary or permanent effect that modifies stats
    public const string ABILITY_TYPE_ATROT = "atrot"; // -> Applies chained abilities each round a slot remains on the field
    public const string ABILITY_TYPE_BASIC = "basic";// -> basic damaging abilities chained into protects, etc
    public const string ABILITY_TYPE_DRAIN = "drain"; // -> removing mana from the opposing still
    public const string ABILITY_TYPE_BIND = "bind"; // -> binding limbs to prevent action
    public const string ABILITY_TYPE_DEFEND = "defend"; // --> Defending Others, gives you guard etc
    public const string ABILITY_TYPE_STEAL = "steal"; // -> Steal Mana
    public const string ABILITY_TYPE_DESTROY = "destroy"; // -> Destroy slot like an extra hard blow
    public const string ABILITY_TYPE_SUMMON = "summon"; // -> Summon a temporary slot
    public const string ABILITY_TYPE_IMBUE = "imbue"; // -> Imbue a slot with mana -> (chained onto shadow gather skill)
    public const string ABILITY_TYPE_OVERRIDE = "override"; // -> override a commander ability
    public const string ABILITY_TYPE_HPINVERSE = "hpinverse"; // -> inverse of knockdown, deals damage when your hp is lower than target hp, used against tigah
    public const string ABILITY_TYPE_HPINVERSE_DAMAGE = "hpinverse_damage"; // -> accompanied by an hpinverse chained ability, deals the damage of the chained ability to the target when your hp is low
    public const string ABILITY_TYPE_DAMAGERAMP = "damageramp"; // -> direct damage that increases with every hit in the battle, used Against Aethar

    public const string RENDER_TYPE_TARGETTED = "Targetted";
    public const string RENDER_TYPE_BOARD = "Board";
    public const string RENDER_TYPE_NORMAL = "Normal";
    
    public string NextTurnTrigger; //--> When an Active ability that has activated, it needs to be notified to active again on the next turn

    public const string NEXT_TURN_TRIGGER_SKID_COMPLETE = "SkidComplete";
    public const string NEXT_TURN_TRIGGER_BLOOD = "Blood";


    public double AttackMod;   // translates to damage
    public double DefMod;      // provides armor against non hp or mp author
    public int AttackMin;      // Minimum power that is used for the ability. 
    public int AttackMax;      // Maximum power that can be used for this ability.

    public int MaxUsesPerBattle;

    public const string AMOUNT_TYPE_SCALE = "scale";
    public const string AMOUNT_TYPE_FLAT = "flat";
    public const string AMOUNT_TYPE_PERCENT = "percent";

    public string ModType;

    public int Duration; // How many turns will this ability run for: 0 for Instant, 3 for 3 turns, etc. 
    public int Cost;  // MP Cost for the Ability 
    public int Power; // Strength of Ability 

    public string LinkedEntity;

    public const string VALUE_TYPE_PATK = "patkValue";
    public const string VALUE_TYPE_MATK = "matkValue";

    public string ValueType;

    public double Value;

    public int CoolDown;
    public string Icon;
    public string BuffIcon;

    public string BaseAttribute;     // modified by matk, patk, etc
    public string TargetAttribute; // base target stat : ie: HP
    public string Target;  //  The Intended Game Data that you will be modifying: HP, DEF

    public string MitigationStat; // the mitigation stat used for this ability
    public string ScaleStat; // The scale/magnitude of the ability is determined by this stat

    public string TargetSelection;
    public int TargetCount;
    public string TargetPreference;

    public List<string> DebuffTargets;

    public double OtherTargetDebuffEffectiveness;

    public const string DAMAGE_AFFINITY_MAGIC = "magic";
    public const string DAMAGE_AFFINITY_RED = "red";
    public const string DAMAGE_AFFINITY_PHYSICAL = "physical";

    public const string DOT_TYPE_BLEEDING = "dot_bleeding";
    public const string DOT_TYPE_BURNING = "dot_burning";
    public const string DOT_TYPE_POISONED = "dot_poisoned";
    public const string DOT_TYPE_DISEASED = "dot_diseased";

    public string AttackerDestination;

    // Visual Effects Data
    public string AttackVFX;
    public string AttackerExpression;
    public string DischargeVFX;
    public string TickVFX;
    public string ParticleVFX;
    public string HitVFX;
    public string MissVFX;

    public string ChainedEffects;
    public string CounterAbility;
    public double AffinityBonus;
    public int Rank;
    public string Affinity;

    public int MaxUses;

    public string PrimaryHateScalar;
    public double PrimaryHateValue;
    public string SecondaryHateScalar;
    public double SecondaryHateValue;

    public const string AUTO_CAST_PRECOMBAT = "precombat";

    public string AutoCast;
    public bool Passive;
    public string BattleType;

    public string DamageType;

    public const string BASEATTRIBUTE_PHYSICAL = "physical";
    public const string BASEATTRIBUTE_MAGIC = "magic";

    public string ResistanceCurve;

    public Dictionary<string, RowPositionDamageModifier> DamageModifiers { get; set; }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// DamageModifiers is rebuilt on every call, keyed by row name. Each row must have both "atk"
    /// and "def", or a KeyNotFoundException is thrown, and a repeated row overwrites the earlier
    /// one. For example, {"front":{"atk":1.2,"def":0.8}} gives DamageModifiers["front"] with
    /// AttackModifier 1.2 and DefenseModifier 0.8. DebuffTargets is replaced only when its key is
    /// present. EffectConfiguration is always non-null after this call.
    /// </summary>
    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);

        DamageModifiers = new Dictionary<string, RowPositionDamageModifier>();
        if (componentData.ContainsKey("positionModifiers"))
        {
            Dictionary<string, object> positionModifiers = componentData["positionModifiers"] as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> entry in positionModifiers)
            {
                Dictionary<string, object> row = entry.Value as Dictionary<string, object>;
                RowPositionDamageModifier mod = new RowPositionDamageModifier();
                mod.Row = entry.Key;
                mod.AttackModifier = Convert.ToDouble(row["atk"]);
                mod.DefenseModifier = Convert.ToDouble(row["def"]);
                DamageModifiers[mod.Row] = mod;
            }
        }

        if (componentData.ContainsKey("DebuffTargets"))
        {
            DebuffTargets = new List<string>();
            List<object> vals = componentData["DebuffTargets"] as List<object>;
            foreach (object val in vals)
            {
                DebuffTargets.Add(val.ToString());
            }
        }

        this.EffectConfiguration = new EffectConfiguration();
        if (componentData.ContainsKey("EffectConfiguration"))
        {
            this.EffectConfiguration.InitializeFromConfiguration(componentData["EffectConfiguration"] as Dictionary<string, object>);
        }
    }

    /// <summary>
    /// ChainedEffects is a comma list of template names. Empty pieces are skipped, so "a,,b" gives
    /// two abilities, but names are not trimmed, so "a, b" looks up " b". A new list and new
    /// template lookups are made on every get, and a null ChainedEffects throws.
    /// </summary>
    public List<AbilityComponent> ChainedAbilities
    {
        get
        {
            string[] chains = ChainedEffects.Split(',');
            List<AbilityComponent> abilities = new List<AbilityComponent>();

            foreach (string chain in chains)
            {
                if (!string.IsNullOrEmpty(chain))
                {
                    GameObject chainGo = ServiceLocator.EntityTemplates.getEntityTemplateByName(chain, false);
                    AbilityComponent chainAb = chainGo.GetComponent<AbilityComponent>();
                    abilities.Add(chainAb);
                }
            }

            return abilities;
        }
    }


    /// <summary>
    /// Always false, so no ability proc is ever rolled.
    /// </summary>
    public bool RollForProc(Slot slot)
    {
        return false;
    }



    public bool CanBeMitigated
    {
        // An empty MitigationStat or "none" means the ability is never mitigated.
        get { return !string.IsNullOrEmpty(MitigationStat) && this.MitigationStat != "none"; }
    }



    public bool isValid(Slot slot, BattleState state)
    {
        // A MaxUsesPerBattle of 0 or less means unlimited. Otherwise uses are counted per template
        // id in slot.UsedProcs: with a limit of 2 and a count of 2, the ability is invalid.
        if (MaxUsesPerBattle > 0)
        {
            if (slot.UsedProcs.ContainsKey(this.gameObject.GetEntityTemplateId()) &&
                slot.UsedProcs[this.gameObject.GetEntityTemplateId()] >= MaxUsesPerBattle)
            {
                return false;
            }
        }

        return true;
    }

    public bool isBasic
    {
        get { return Type == ABILITY_TYPE_BASIC; }
    }

    /// <summary>
    /// These are substring tests on TargetSelection, so one value can satisfy several:
    /// "friendly_self" is both TargetsSelf and TargetsFriendly. A null TargetSelection throws.
    /// </summary>
    public bool TargetsAlive
    {
        get { return !TargetSelection.Contains("dead"); }
    }

    public bool TargetsSelf
    {
        get { return TargetSelection.Contains("self"); }
    }

    public bool TargetsLeader
    {
        get { return TargetSelection.Contains("leader"); }
    }

    public bool TargetsFriendly
    {
        // "none" and "self" also count as friendly.
        get { return TargetSelection.Contains("friendly") || TargetSelection.Contains("none") || TargetSelection.Contains("self"); }
    }

    public override void OnNewEntity()
    {
    }

    public override void OnLoadedFromPersistentData()
    {
    }

    public override void Describe()
    {
    }

    public EntityPersistentData EntityData
    {
        get { return this.gameObject.GetData();}
    }

    /// <summary>
    /// The effect getters return null for an empty field. Otherwise they look the template up on
    /// every call.
    /// </summary>
    public FxComponent AttackEffect
    {
        get
        {
            if (string.IsNullOrEmpty(AttackVFX))
            {
                return null;
            }
            return ServiceLocator.EntityTemplates.getEntityTemplateByName(AttackVFX, false).GetComponent<FxComponent>();
        }
    }

    public FxComponent HitEffect
    {
        get
        {
            if (string.IsNullOrEmpty(HitVFX))
            {
                return null;
            }
            return ServiceLocator.EntityTemplates.getEntityTemplateByName(HitVFX, false).GetComponent<FxComponent>();
        }
    }

    public FxComponent MissEffect
    {
        get
        {
            if (string.IsNullOrEmpty(MissVFX))
            {
                return null;
            }
            return ServiceLocator.EntityTemplates.getEntityTemplateByName(MissVFX, false).GetComponent<FxComponent>();
        }
    }

    public FxComponent DischargeEffect
    {
        get
        {
            if (string.IsNullOrEmpty(DischargeVFX))
            {
                return null;
            }
            return ServiceLocator.EntityTemplates.getEntityTemplateByName(DischargeVFX, false).GetComponent<FxComponent>();
        }
    }

    public FxComponent ParticleEffect
    {
        get
        {
            if (string.IsNullOrEmpty(ParticleVFX))
            {
                return null;
            }
            return ServiceLocator.EntityTemplates.getEntityTemplateByName(ParticleVFX, false).GetComponent<FxComponent>();
        }
    }

    public FxComponent TickEffect
    {
        get
        {
            if (string.IsNullOrEmpty(TickVFX))
            {
                return null;
            }
            return ServiceLocator.EntityTemplates.getEntityTemplateByName(TickVFX, false).GetComponent<FxComponent>();
        }
    }
}

[Serializable]
public class AbilityLock
{
    public const string LOCK_TYPE_MELEE = "melee";
    public const string LOCK_TYPE_RANGED = "ranged";

    public int NumRoundsRemaining;
    public bool Expires;

    public string TargetAttribute;
    public string Name;
    public GameObject ParticleEffect;
    /// <summary>
    /// The default colour string is FFFFFF.
    /// </summary>
    public string HitColor = "FFFFFF";
}
