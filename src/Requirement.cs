using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One condition: {"Type", "CounterName", "CheckType" (">", "<", "=", ">=", "<="), "Value",
/// "EntityTemplateId"}. ResourceRequirement compares the player's amount of CounterName (a
/// placeholder such as "event_key" names the running event's resource), CounterRequirement and
/// FlagRequirement a counter or flag, TimestampRequirement the server time in seconds, and
/// HeroLevelRequirement the level of the hero passed as "slot". Any other Type names a
/// Requirement class of its own with a static Check(Requirement).
/// </summary>
[Serializable]
public class Requirement
{
    public const string CHECK_TYPE_GTE = ">=";
    public const string CHECK_TYPE_LTE = "<=";

    public string Type;
    public string CounterName;
    public string CheckType = CHECK_TYPE_GTE;
    public double Value;
    public string EntityTemplateId;

    public static Requirement CreateFromData(Dictionary<string, object> data)
    {
        Requirement requirement = new Requirement();
        Dictionary<string, object> parameters = data.GetSubtree("Params") ?? data;
        requirement.Type = (data.GetOrDefault("Type") ?? data.GetOrDefault("RequirementType")) as string ?? "ResourceRequirement";
        requirement.CounterName = (parameters.GetOrDefault("CounterName") ?? parameters.GetOrDefault("ResourceName")) as string;
        requirement.CheckType = parameters.GetOrDefault("CheckType") as string ?? CHECK_TYPE_GTE;
        requirement.Value = parameters.SafeGetDouble("Value", 0);
        requirement.EntityTemplateId = parameters.GetOrDefault("EntityTemplateId") as string;
        return requirement;
    }

    public bool Check(Dictionary<string, object> parameters)
    {
        MethodInfo custom = customMethod("Check");
        if (custom != null)
        {
            return (bool)custom.Invoke(null, new object[] { this });
        }
        return Compare(currentValue(parameters), CheckType, Value);
    }

    public static bool Compare(double current, string checkType, double value)
    {
        switch (checkType)
        {
            case ">":
                return current > value;
            case "<":
                return current < value;
            case "=":
            case "==":
                return current == value;
            case CHECK_TYPE_LTE:
                return current <= value;
            case CHECK_TYPE_GTE:
                return current >= value;
            default:
                return false;
        }
    }

    private double currentValue(Dictionary<string, object> parameters)
    {
        switch (Type)
        {
            case "CounterRequirement":
                return GameState.Player.GetCounterValue(CounterName);
            case "FlagRequirement":
                return GameState.Player.GetFlagValue(CounterName);
            case "TimestampRequirement":
                return ServiceLocator.time.projectedServerTimeInMilliseconds / 1000d;
            case "HeroLevelRequirement":
                GameObject hero = parameters != null ? parameters.GetOrDefault("slot") as GameObject : null;
                return hero != null ? hero.GetLevel() : 0;
            default:
                return GameState.Player.GetResourceValue(CounterName, true);
        }
    }

    /// <summary>
    /// The static method of the Requirement class named by Type, when there is one.
    /// </summary>
    private MethodInfo customMethod(string methodName)
    {
        System.Type type = string.IsNullOrEmpty(Type) ? null : typeof(Requirement).Assembly.GetType(Type);
        if (type == null || type == typeof(Requirement) || !typeof(Requirement).IsAssignableFrom(type))
        {
            return null;
        }
        return type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static, null, new System.Type[] { typeof(Requirement) }, null);
    }
}
