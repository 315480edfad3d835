using System.Collections.Generic;

/// <summary>
/// Claims the streak rewards of a bounty event up to the player's currency total (card rewards
/// become the cards with the given entity ids) and readies the event's next mission. The reply
/// holds the event's extra data and the player's resources.
/// </summary>
public class LoadNextBountyMissionTransaction : BaseTransaction
{
    public Dictionary<string, object> ExtraData;
    public Dictionary<string, object> Resources;

    public LoadNextBountyMissionTransaction(string eventId, int total, List<string> cardEntityIds)
        : base("events", "loadNextBountyMission")
    {
        Args["eventId"] = eventId;
        Args["total"] = total;
        Args["cardEntityIds"] = cardEntityIds;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        ExtraData = data.GetSubtree("extraData");
        Resources = data.GetSubtree("resources");
    }
}
