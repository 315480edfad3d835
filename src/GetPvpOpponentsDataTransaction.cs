using System.Collections.Generic;

/// <summary>
/// Looks up a PvP opponent: the named player, or (with no name) one the server matches from the
/// other players. Viewing only shows that player's squad; otherwise the reply becomes
/// PvpManager.currentOpponent and the fight begins. A revenge names the inbox message it answers.
/// </summary>
public class GetPvpOpponentsDataTransaction : BaseTransaction
{
    public bool Viewing;
    public string MessageId;
    public PvpPlayerData Opponent;

    public GetPvpOpponentsDataTransaction(string screenName, bool isRevenge)
        : base("pvp", "getOpponentData")
    {
        Args["screenName"] = screenName;
        Args["isRevenge"] = isRevenge;
    }

    public override void onBatched()
    {
        Args["messageId"] = MessageId;
        Args["viewing"] = Viewing;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        if (Successful && data.GetSubtree("opponent") != null)
        {
            Opponent = new PvpPlayerData(data.GetSubtree("opponent"));
        }
        if (SuccessCallback != null)
        {
            return;
        }
        if (Viewing)
        {
            ServiceLocator.PvpManager.OnOpponentToViewLoaded(this);
        }
        else
        {
            ServiceLocator.PvpManager.OnOpponentLoaded(this);
        }
    }
}
