using System.Collections.Generic;

/// <summary>
/// Settles an encounter's fight: on a win the server grants the squad's heroes their XP (as
/// LevelUpComponent.XPFormula works it out) and answers with each hero's level and XP and the
/// player's changed resources.
/// </summary>
public class EndEncounterTransaction : BaseTransaction
{
    public Dictionary<string, object> Cards;
    public Dictionary<string, object> Resources;

    public EndEncounterTransaction(string encounterId, bool won, List<string> cardIds)
        : base("battle", "endEncounter")
    {
        Args["encounterId"] = encounterId;
        Args["won"] = won;
        Args["cards"] = cardIds;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Cards = data.GetSubtree("cards");
        Resources = data.GetSubtree("resources");
    }
}
