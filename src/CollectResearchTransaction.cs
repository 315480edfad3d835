using System.Collections.Generic;

/// <summary>
/// Collects a researcher's research: the server grants it and frees the researcher. A research
/// the player rushed is finished first, for the gems its remaining time costs (GemCost).
/// </summary>
public class CollectResearchTransaction : BaseTransaction
{
    public int ResearcherId;
    public string ResearchName;
    public double GemCost;
    public Dictionary<string, object> Researcher;

    public CollectResearchTransaction(int researcherId)
        : base("research", "collect")
    {
        ResearcherId = researcherId;
        Args["researcherId"] = researcherId;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        ResearchName = data.GetOrDefault("research") as string;
        GemCost = data.SafeGetDouble("gemCost", 0);
        Researcher = data.GetSubtree("researcher");
    }
}
