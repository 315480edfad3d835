using System.Collections.Generic;

/// <summary>
/// A trigger's scripted actions. ProcessActions runs, highest Priority first, every action the
/// trigger data matches and marks it complete. Data: {"Actions": [TriggerAction fields, with
/// "Requirements" in RequirementCollection's form]}.
/// </summary>
public class TriggerEventsComponent : BaseComponent
{
    public List<TriggerAction> Actions = new List<TriggerAction>();

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        List<object> actions = componentData.GetOrDefault("Actions") as List<object>;
        for (int i = 0; actions != null && i < actions.Count; i++)
        {
            Dictionary<string, object> requirements = (actions[i] as Dictionary<string, object>).GetSubtree("Requirements");
            if (requirements != null)
            {
                Actions[i].Requirements = new RequirementCollection();
                Actions[i].Requirements.Initialize(requirements);
            }
        }
    }

    /// <summary>
    /// Returns true when any action ran.
    /// </summary>
    public bool ProcessActions(Dictionary<string, object> triggerData)
    {
        List<TriggerAction> actions = new List<TriggerAction>(Actions);
        actions.Sort(CompareByPriority);
        bool ran = false;
        foreach (TriggerAction action in actions)
        {
            if (action.ExecuteAction(triggerData))
            {
                action.CompleteAction();
                ran = true;
            }
        }
        return ran;
    }

    private static int CompareByPriority(TriggerAction a, TriggerAction b)
    {
        return b.Priority.CompareTo(a.Priority);
    }
}
