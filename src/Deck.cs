/*
 * A deck is rebuilt from the server's sign-in data by loadFromServerData, which creates every card
 * entity and then hands the formation and slot mapping to placeSquad. placeSquad is the one place
 * that splits cards into squad and bench, and persistSquadConfiguration runs it before saving, so
 * the local deck matches what is sent. The queries below read AllCards, a fresh list of squad
 * cards followed by the bench, so callers may sort or change the returned lists without touching
 * the deck.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's hero cards, each an entity created from its template and persistent data: the
/// squad (placed in the slots of its formation) and the bench (every other card).
/// </summary>
public class Deck
{
    public Squad Squad = new Squad();
    public List<GameObject> Bench = new List<GameObject>();

    /// <summary>
    /// Reads the sign-in "deck" data. Its keys: "cards" [{"template_name", "entityId",
    /// "persistentData": {"LevelUp": {"currentLevel", "xpInLevel"}}}]; "squad" {"configuration":
    /// the formation's template id (a SquadConfiguration entity), "slots": {entityId: slotIndex}}.
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data)
    {
        List<GameObject> cards = new List<GameObject>();
        // Missing data or a missing "cards" list yields an empty deck; entries that fail to load
        // are dropped.
        List<object> cardData = data != null ? data.GetOrDefault("cards") as List<object> : null;
        if (cardData != null)
        {
            foreach (object card in cardData)
            {
                GameObject entity = ServiceLocator.EntityTemplates.loadEntityFromPersistentRepresentation(card as Dictionary<string, object>);
                if (entity != null)
                {
                    // The player's cards outlive the scene that loaded them.
                    Object.DontDestroyOnLoad(entity);
                    cards.Add(entity);
                }
            }
        }
        Dictionary<string, object> squad = data.GetSubtree("squad") ?? new Dictionary<string, object>();
        SquadConfigurationComponent configuration = null;
        // A missing or non-string configuration, or an unknown template, leaves the squad without
        // a formation, so every card lands on the bench.
        GameObject configTemplate = squad.GetOrDefault("configuration") is string ? ServiceLocator.EntityTemplates.getEntityTemplateByName((string)squad["configuration"], true) : null;
        if (configTemplate != null)
        {
            configuration = configTemplate.GetComponent<SquadConfigurationComponent>();
        }
        Dictionary<string, int> mapping = new Dictionary<string, int>();
        foreach (KeyValuePair<string, object> pair in squad.GetSubtree("slots") ?? new Dictionary<string, object>())
        {
            // Slot indexes may arrive as any number type, e.g. a long 2 or a double 2.0, and both
            // become int 2.
            mapping[pair.Key] = System.Convert.ToInt32(pair.Value);
        }
        // The new cards go on the bench first; placeSquad then moves the placed ones into the
        // squad.
        Bench = cards;
        placeSquad(configuration, mapping);
    }

    /// <summary>
    /// Builds the squad from a formation and the slot index of each placed card; the cards not
    /// placed go to the bench.
    /// </summary>
    private void placeSquad(SquadConfigurationComponent configuration, Dictionary<string, int> entityIdToSlotIndexMapping)
    {
        // Gathers every known card, bench and current squad, without duplicates, so rebuilding
        // loses no card.
        List<GameObject> all = new List<GameObject>(Bench);
        if (Squad != null && Squad.Cards != null)
        {
            foreach (GameObject card in Squad.Cards)
            {
                if (card != null && !all.Contains(card))
                {
                    all.Add(card);
                }
            }
        }
        // The old squad is replaced outright; slots come only from the formation.
        Squad = new Squad();
        Squad.SquadConfiguration = configuration;
        Squad.Cards = new List<GameObject>();
        Squad.Slots = new List<Slot>();
        Bench = new List<GameObject>();
        if (configuration != null && configuration.Slots != null)
        {
            foreach (SlotConfiguration slotConfiguration in configuration.Slots)
            {
                Slot slot = new Slot();
                slot.SlotConfiguration = slotConfiguration;
                foreach (GameObject card in all)
                {
                    int index;
                    // Each slot takes the first card mapped to its index, and a later card mapped
                    // to the same index is skipped. Example: cards A and B both mapped to slot 0
                    // put A in slot 0 and B on the bench.
                    if (entityIdToSlotIndexMapping.TryGetValue(card.GetEntityId(), out index) && index == slotConfiguration.SlotIndex && slot.EntityInstance == null)
                    {
                        slot.EntityId = card.GetEntityId();
                        slot.EntityInstance = card;
                        Squad.Cards.Add(card);
                    }
                }
                // Slots without a card are still added, empty, so Slots follows the formation's
                // slot list.
                Squad.Slots.Add(slot);
            }
        }
        // Cards placed in no slot, including those mapped to an index the formation lacks, go to
        // the bench.
        foreach (GameObject card in all)
        {
            if (!Squad.Cards.Contains(card))
            {
                Bench.Add(card);
            }
        }
    }

    /// <summary>
    /// Makes the given formation and placement the squad, and saves it on the server.
    /// </summary>
    public void persistSquadConfiguration(SquadConfigurationComponent configuration, Dictionary<string, int> entityIdToSlotIndexMapping)
    {
        placeSquad(configuration, entityIdToSlotIndexMapping);
        // A null formation is saved as a null configuration id.
        string configurationId = configuration != null ? configuration.gameObject.GetEntityTemplateId() : null;
        new SaveSquadTransaction(configurationId, entityIdToSlotIndexMapping).queue();
    }

    private List<GameObject> AllCards
    {
        get
        {
            // Squad cards come first, so lookups that take the first match prefer the squad.
            List<GameObject> all = new List<GameObject>(Squad.Cards ?? new List<GameObject>());
            all.AddRange(Bench);
            return all;
        }
    }

    public int CardCount()
    {
        return AllCards.Count;
    }

    public bool IsFull()
    {
        // The capacity is a player resource value, and reaching it counts as full, e.g. 50 cards
        // with a capacity of 50.
        return CardCount() >= GameState.Player.GetResourceValue("e_resource_library_capacity");
    }

    /// <summary>
    /// The commander: the commander card in the squad, else any commander card held.
    /// </summary>
    public GameObject Commander
    {
        get
        {
            foreach (GameObject card in AllCards)
            {
                if (card != null && card.isCommander())
                {
                    return card;
                }
            }
            return null;
        }
    }

    public int CommanderLevel
    {
        get
        {
            GameObject commander = Commander;
            // No commander, or one without a level component, gives level 0.
            return commander != null && commander.GetComponent<LevelUpComponent>() != null ? commander.GetComponent<LevelUpComponent>().CurrentLevel : 0;
        }
    }

    public List<GameObject> GetNonCommandersInDeck()
    {
        List<GameObject> result = new List<GameObject>();
        foreach (GameObject card in AllCards)
        {
            if (!card.isCommander())
            {
                result.Add(card);
            }
        }
        return result;
    }

    /// <summary>
    /// Every card, highest level first; with considerEvents, the heroes a running event favours
    /// come first.
    /// </summary>
    public List<GameObject> GetAllCardsSorted(bool considerEvents)
    {
        List<GameObject> cards = AllCards;
        sortCards(cards, considerEvents);
        return cards;
    }

    public List<GameObject> GetBenchSorted()
    {
        List<GameObject> cards = new List<GameObject>(Bench);
        sortCards(cards, false);
        return cards;
    }

    private void sortCards(List<GameObject> cards, bool considerEvents)
    {
        // Without considerEvents the event list stays empty, so every card compares equal on the
        // first key.
        List<EventsComponent> events = new List<EventsComponent>();
        if (considerEvents)
        {
            foreach (string eventId in GameState.Player.GetActiveEvents())
            {
                if (GameState.Player.IsEventRunning(eventId))
                {
                    events.Add(ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId).GetComponent<EventsComponent>());
                }
            }
        }
        cards.Sort(delegate(GameObject a, GameObject b)
        {
            // Arguments are swapped to sort descending: event heroes before others, then higher
            // levels before lower.
            int byEvent = isEventHero(b, events).CompareTo(isEventHero(a, events));
            if (byEvent != 0)
            {
                return byEvent;
            }
            int byLevel = cardLevel(b).CompareTo(cardLevel(a));
            if (byLevel != 0)
            {
                return byLevel;
            }
            // Remaining ties go by template id in ordinal order, e.g. "hero_a" before "hero_b".
            return string.Compare(a.GetEntityTemplateId(), b.GetEntityTemplateId(), System.StringComparison.Ordinal);
        });
    }

    private static bool isEventHero(GameObject card, List<EventsComponent> events)
    {
        foreach (EventsComponent ec in events)
        {
            if (ec.IsHeroInEventScript(card.GetEntityTemplateId()))
            {
                return true;
            }
        }
        return false;
    }

    private static int cardLevel(GameObject card)
    {
        LevelUpComponent levelUp = card.GetComponent<LevelUpComponent>();
        // Cards without a level component sort as level 0.
        return levelUp != null ? levelUp.CurrentLevel : 0;
    }
}
