/*
 * Holds one reward as a type, a template id and a quantity. CreateFromData parses it from
 * dictionary data. DoGrant counts it in stats, then changes GameState by type: cards go onto the
 * bench, loot tables are rolled into further grants, and guild resources, counters and plain
 * resources are updated, with plain resources as the default.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something given to the player: {"GrantType": "ResourceGrant"|"CardGrant"|"LootTableGrant"|
/// "GuildResourceGrant"|"CounterGrant"|..., "EntityTemplateId": id, "Quantity": n} (the id and
/// quantity may also sit in a "Params" object). DoGrant applies it to the client's state; the
/// server applies the same grant when it handles the call that earned it.
/// </summary>
public class Grant
{
    public string GrantType;
    public string EntityTemplateId;
    public double Quantity;

    public static Grant CreateFromData(Dictionary<string, object> data)
    {
        Grant grant = new Grant();
        // Null data gives a Grant with no type, no id and quantity 0.
        if (data == null)
        {
            return grant;
        }
        // The id and quantity come from Params when present, each falling back to the top level.
        // GrantType is always read from the top level and defaults to ResourceGrant.
        Dictionary<string, object> parameters = data.GetSubtree("Params") ?? data;
        grant.GrantType = data.GetOrDefault("GrantType") as string ?? "ResourceGrant";
        grant.EntityTemplateId = (parameters.GetOrDefault("EntityTemplateId") ?? data.GetOrDefault("EntityTemplateId")) as string;
        // {"GrantType":"CardGrant","Params":{"EntityTemplateId":"c1"}} has no Quantity anywhere,
        // so it reads 1. A stored null Quantity also reads 1.
        grant.Quantity = parameters.ContainsKey("Quantity") ? parameters.SafeGetDouble("Quantity", 1) : data.SafeGetDouble("Quantity", 1);
        return grant;
    }

    public string GetEntityTemplateId()
    {
        return EntityTemplateId;
    }

    public void DoGrant(string source)
    {
        DoGrant(null, source);
    }

    /// <summary>
    /// Applies the grant. A card grant takes its cards from extraData["cardEntities"] when the
    /// caller made them already, else creates them; new cards go to the bench.
    /// </summary>
    public void DoGrant(Dictionary<string, object> extraData, string source)
    {
        ServiceLocator.Stats.Count("Grant." + GrantType, EntityTemplateId ?? "", source ?? "");
        switch (GrantType)
        {
            case "CardGrant":
                List<GameObject> made = extraData != null ? extraData.GetOrDefault("cardEntities") as List<GameObject> : null;
                // Quantity is truncated to an int, so 2.7 grants two cards.
                for (int i = 0; i < (int)Quantity; i++)
                {
                    GameObject card = null;
                    // Pre-made cards are taken from the front and removed from the caller's list.
                    // A list shared across grants therefore hands out each card once.
                    if (made != null && made.Count > 0)
                    {
                        card = made[0];
                        made.RemoveAt(0);
                    }
                    else
                    {
                        card = ServiceLocator.EntityTemplates.createEntityByName(EntityTemplateId);
                    }
                    if (card != null)
                    {
                        // This lets the card survive scene loads.
                        UnityEngine.Object.DontDestroyOnLoad(card);
                        GameState.Player.RecordCardOpened(card.GetEntityTemplateId());
                        GameState.Deck.Bench.Add(card);
                    }
                }
                break;
            case "LootTableGrant":
                GameObject table = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityTemplateId, true);
                LootComponent loot = table != null ? table.GetComponent<LootComponent>() : null;
                // Without a loot table, or with no rolls, the whole quantity is granted as a
                // resource under the same id.
                if (loot == null || loot.Rolls == null || loot.Rolls.Count == 0)
                {
                    GameState.Player.GrantResource(EntityTemplateId, Quantity);
                    break;
                }
                for (int i = 0; i < (int)Quantity; i++)
                {
                    Grant rolled = new Grant();
                    // Random.Range with int bounds excludes the upper bound, so each roll picks
                    // one entry uniformly. The same entry can come up twice.
                    rolled.EntityTemplateId = loot.Rolls[UnityEngine.Random.Range(0, loot.Rolls.Count)];
                    GameObject rolledTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(rolled.EntityTemplateId, true);
                    // A rolled template tagged "card" becomes a one-card grant; anything else
                    // becomes a one-unit resource. extraData is passed down, so pre-made cards are
                    // used first.
                    rolled.GrantType = rolledTemplate != null && rolledTemplate.GetComponent<HonorboundGameObjectComponent>().Tags.Contains("card") ? "CardGrant" : "ResourceGrant";
                    rolled.Quantity = 1;
                    rolled.DoGrant(extraData, source);
                }
                break;
            case "GuildResourceGrant":
                // A player without a guild gets nothing from this grant.
                if (GameState.Player.Guild != null)
                {
                    GameState.Player.Guild.GrantResource(EntityTemplateId, Quantity);
                }
                break;
            case "CounterGrant":
                // Adds the truncated quantity to the current counter value, so counter 3 plus
                // quantity 2 stores 5.
                GameState.Player.Counters[EntityTemplateId] = GameState.Player.GetCounterValue(EntityTemplateId) + (int)Quantity;
                break;
            default:
                GameState.Player.GrantResource(EntityTemplateId, Quantity);
                break;
        }
    }
}
