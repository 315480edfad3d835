using System.Collections.Generic;

/// <summary>
/// Data of a research: its kind (Type "command", "summon", "artifact" or "alchemy"; SubType
/// "cache" or "knowledge" for artifacts), how long it takes (ResearchTime, seconds), what it costs
/// to start (Costs {resource: amount}), what it grants when collected, the text keys (table
/// "Counters") that describe what it unlocks, and its icon in the research icon bundle.
/// </summary>
public class ResearchComponent : BaseComponent
{
    public string Type;
    public string SubType;
    public double ResearchTime;
    public Dictionary<string, double> Costs = new Dictionary<string, double>();
    public List<Grant> Grants = new List<Grant>();
    public List<string> Descriptions = new List<string>();
    public string Icon;

    public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
    {
        base.InitializeComponent(entityName, componentData);
        Grants = new List<Grant>();
        List<object> grants = componentData.GetOrDefault("Grants") as List<object>;
        if (grants != null)
        {
            foreach (object grant in grants)
            {
                Grants.Add(Grant.CreateFromData(grant as Dictionary<string, object>));
            }
        }
    }
}
