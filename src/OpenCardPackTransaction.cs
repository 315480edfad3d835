using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens a card pack on the server, which takes the pack's cost, rolls its cards from its loot
/// table and adds them to the deck. The reply's cards become entities in cards; its grants are
/// the pack's extra rewards; its resources are the player's balances after the cost.
/// </summary>
public class OpenCardPackTransaction : BaseTransaction
{
    public List<GameObject> cards = new List<GameObject>();
    public List<Grant> grants = new List<Grant>();

    public OpenCardPackTransaction(string cardPackId)
        : this("open", cardPackId)
    {
    }

    protected OpenCardPackTransaction(string method, string cardPackId)
        : base("cardpack", method)
    {
        Args["cardPackId"] = cardPackId;
    }

    protected override void handleResults(Dictionary<string, object> data)
    {
        if (!Successful)
        {
            GameLog.warn("Card pack " + Args["cardPackId"] + " refused: " + ErrorMessage);
            return;
        }
        List<object> cardList = data.GetOrDefault("cards") as List<object>;
        if (cardList != null)
        {
            foreach (object cardData in cardList)
            {
                GameObject card = ServiceLocator.EntityTemplates.loadEntityFromPersistentRepresentation(cardData as Dictionary<string, object>);
                if (card != null)
                {
                    // The deck's cards live across scenes.
                    Object.DontDestroyOnLoad(card);
                    cards.Add(card);
                }
            }
        }
        List<object> grantList = data.GetOrDefault("grants") as List<object>;
        if (grantList != null)
        {
            foreach (object grantData in grantList)
            {
                grants.Add(Grant.CreateFromData(grantData as Dictionary<string, object>));
            }
        }
        Dictionary<string, object> resources = data.GetSubtree("resources");
        if (resources != null)
        {
            foreach (KeyValuePair<string, object> pair in resources)
            {
                double balance = System.Convert.ToDouble(pair.Value);
                GameState.Player.GrantResource(pair.Key, balance - GameState.Player.GetResourceValue(pair.Key));
            }
        }
    }
}
