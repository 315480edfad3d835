using System.Collections.Generic;

/// <summary>
/// Data of a passive quest: its region, how long it runs, the region's renown resource it earns
/// (Collection, one per minute), the text key prefix, its rewards ([{EntityTemplateId, Quantity}]),
/// the resources it costs to start ([{CounterName, Value}]) and the heroes it needs
/// ([{MinLevel}], one hero each).
/// </summary>
public class QuestComponent : BaseComponent
{
    public string Region;
    public double DurationMinutes;
    public string Collection;
    public string LocPrefix;
    public List<object> BaseReward = new List<object>();
    public List<object> RequiredResources = new List<object>();
    public List<object> RequiredCards = new List<object>();
}
