using System;
using System.Collections.Generic;

/// <summary>
/// Collects the reward of an arena title the player has reached. The reply, granted or refused,
/// holds the player's resources as the server keeps them, and the client takes them.
/// </summary>
public class TitleCollectTransaction : BaseTransaction
{
    public TitleCollectTransaction(double titleLevel)
        : base("player", "collectTitle")
    {
        Args["level"] = (int)titleLevel;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        Dictionary<string, object> resources = data.GetSubtree("resources");
        if (resources == null || GameState.Player == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> pair in resources)
        {
            GameState.Player.Resources[pair.Key] = Convert.ToDouble(pair.Value);
        }
    }
}
