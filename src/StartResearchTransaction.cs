using System.Collections.Generic;

/// <summary>
/// Sets an idle researcher to work on a research; the server takes its cost and answers the
/// researcher's new state.
/// </summary>
public class StartResearchTransaction : BaseTransaction
{
    public int ResearcherId;
    public Dictionary<string, object> Researcher;

    public StartResearchTransaction(int researcherId, string researchName)
        : base("research", "start")
    {
        ResearcherId = researcherId;
        Args["researcherId"] = researcherId;
        Args["researchId"] = researchName;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Researcher = data.GetSubtree("researcher");
    }
}
