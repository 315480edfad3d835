using System.Collections.Generic;

/// <summary>
/// Starts a quest with the given heroes; the server takes its cost and answers when it ends.
/// </summary>
public class StartQuestTransaction : BaseTransaction
{
    public double EndTime;

    public StartQuestTransaction(string questName, List<string> cards)
        : base("quest", "start")
    {
        Args["questId"] = questName;
        Args["cards"] = new List<object>(cards.ToArray());
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        EndTime = data.SafeGetDouble("endTime", 0);
    }
}
