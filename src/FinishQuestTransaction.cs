using System.Collections.Generic;

/// <summary>
/// Claims a quest whose time has passed; the reply lists what was granted ({resource: amount}).
/// </summary>
public class FinishQuestTransaction : BaseTransaction
{
    public Dictionary<string, double> Grants = new Dictionary<string, double>();

    public FinishQuestTransaction(string questName)
        : base("quest", "finish")
    {
        Args["questId"] = questName;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Dictionary<string, object> grants = data.GetSubtree("grants");
        if (grants != null)
        {
            foreach (KeyValuePair<string, object> pair in grants)
            {
                Grants[pair.Key] = grants.SafeGetDouble(pair.Key, 0);
            }
        }
    }
}
