using System.Collections.Generic;

/// <summary>
/// An entity's requirement sets, read from {setName: [requirement]}. A set that is absent or
/// empty asks for nothing.
/// </summary>
public class RequirementCollection
{
    public List<RequirementSet> RequirementsByName = new List<RequirementSet>();

    public void Initialize(Dictionary<string, object> data)
    {
        RequirementsByName.Clear();
        if (data == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> pair in data)
        {
            List<object> list = pair.Value as List<object>;
            if (list == null)
            {
                continue;
            }
            RequirementSet set = new RequirementSet();
            set.RequirementName = pair.Key;
            List<Requirement> requirements = new List<Requirement>();
            foreach (object item in list)
            {
                if (item is Dictionary<string, object>)
                {
                    requirements.Add(Requirement.CreateFromData((Dictionary<string, object>)item));
                }
            }
            set.Requirements = requirements.ToArray();
            RequirementsByName.Add(set);
        }
    }

    public RequirementSet GetRequirementSetByName(string setName)
    {
        foreach (RequirementSet set in RequirementsByName)
        {
            if (set.RequirementName == setName)
            {
                return set;
            }
        }
        return null;
    }

    public bool HasRequirements(string setName)
    {
        RequirementSet set = GetRequirementSetByName(setName);
        return set != null && set.Requirements.Length > 0;
    }

    public RequirementCheckResult Check(string setName)
    {
        return Check(setName, null, null);
    }

    public RequirementCheckResult Check(string setName, string otherSetName)
    {
        return Check(setName, otherSetName, null);
    }

    /// <summary>
    /// Checks one set, or two when otherSetName is given; parameters carry what the requirements
    /// are checked against (e.g. "slot": the hero gear is for).
    /// </summary>
    public RequirementCheckResult Check(string setName, string otherSetName, Dictionary<string, object> parameters)
    {
        RequirementCheckResult result = new RequirementCheckResult();
        result.Success = checkSet(setName, parameters) && (otherSetName == null || checkSet(otherSetName, parameters));
        return result;
    }

    /// <summary>
    /// Whether the set could be met at all: it leaves out the passing states (flags and times)
    /// and checks the lasting ones.
    /// </summary>
    public RequirementCheckResult CheckPossible(string setName)
    {
        RequirementCheckResult result = new RequirementCheckResult();
        result.Success = checkSet(setName, null, true);
        return result;
    }

    /// <summary>
    /// The level a set asks for (its first requirement whose type is about a level), or 0.
    /// </summary>
    public int GetRequiredLevel(string setName)
    {
        return GetRequiredLevel(setName, null);
    }

    public int GetRequiredLevel(string setName, Dictionary<string, object> parameters)
    {
        RequirementSet set = GetRequirementSetByName(setName);
        if (set != null)
        {
            foreach (Requirement requirement in set.Requirements)
            {
                if (requirement.Type != null && requirement.Type.Contains("Level"))
                {
                    return (int)requirement.Value;
                }
            }
        }
        return 0;
    }

    private bool checkSet(string setName, Dictionary<string, object> parameters)
    {
        return checkSet(setName, parameters, false);
    }

    private bool checkSet(string setName, Dictionary<string, object> parameters, bool lastingOnly)
    {
        RequirementSet set = GetRequirementSetByName(setName);
        if (set == null)
        {
            return true;
        }
        foreach (Requirement requirement in set.Requirements)
        {
            if (lastingOnly && (requirement.Type == "FlagRequirement" || requirement.Type == "TimestampRequirement"))
            {
                continue;
            }
            if (!requirement.Check(parameters))
            {
                return false;
            }
        }
        return true;
    }
}
