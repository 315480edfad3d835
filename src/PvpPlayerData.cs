/*
 * Parses another player's lookup record into fields, using defaults for missing values. The Squad
 * is built from deckData the first time it is read and cached after that, so every reader shares
 * the same card entities.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Another player as the PvP lookup sends them: {"userId", "screenName", "championLevel",
/// "commanderEntityId", "guildBanner", "honor", "deckData": {"squad": {"configuration":
/// formation id, "slots": [{"entityId", "slotIndex"}], "cards": [persistent cards, each with its
/// "id"]}}, "battleStakes": {...}}.
/// battleStakes holds "xpReward" and "goldReward" for a map fight, and "valorRewards",
/// "startingValorRewards", "streakBonus", "fighterBonus", "myRank", "oppRank" and
/// "oppTotalCurrency" for an event fight.
/// </summary>
public class PvpPlayerData
{
    public string UserId;
    public string ScreenName;
    public int ChampionLevel;
    public string CommanderEntityId;
    public string GuildBanner;
    public int Honor;
    public Dictionary<string, object> deckData;
    public Dictionary<string, object> battleStakes;

    private Squad m_Squad;

    public PvpPlayerData(Dictionary<string, object> data)
    {
        UserId = data.GetOrDefault("userId") as string;
        ScreenName = data.GetOrDefault("screenName") as string;
        // A missing champion level becomes 1 and missing honor becomes 0.
        ChampionLevel = data.SafeGetInt("championLevel", 1);
        CommanderEntityId = data.GetOrDefault("commanderEntityId") as string;
        GuildBanner = data.GetOrDefault("guildBanner") as string;
        Honor = data.SafeGetInt("honor", 0);
        // Missing subtrees become empty dictionaries, so buildSquad and other readers never get
        // null here.
        deckData = data.GetSubtree("deckData") ?? new Dictionary<string, object>();
        battleStakes = data.GetSubtree("battleStakes") ?? new Dictionary<string, object>();
    }

    /// <summary>
    /// The squad's cards as live entities, placed in the slots of the squad's formation, built
    /// from deckData on first use.
    /// </summary>
    public Squad Squad
    {
        get
        {
            if (m_Squad == null)
            {
                m_Squad = buildSquad();
            }
            return m_Squad;
        }
    }

    private Squad buildSquad()
    {
        Squad squad = new Squad();
        squad.Cards = new List<GameObject>();
        squad.Slots = new List<Slot>();
        Dictionary<string, object> squadData = deckData.GetSubtree("squad") ?? new Dictionary<string, object>();
        Dictionary<string, int> slotIndexes = new Dictionary<string, int>();
        // This maps each entityId to its slotIndex. Entries without a string entityId are skipped,
        // a repeated id keeps its last index, and a missing slotIndex counts as 0.
        foreach (object slotObj in (squadData.GetOrDefault("slots") as List<object>) ?? new List<object>())
        {
            Dictionary<string, object> slotData = slotObj as Dictionary<string, object>;
            if (slotData != null && slotData.GetOrDefault("entityId") is string)
            {
                slotIndexes[(string)slotData["entityId"]] = slotData.SafeGetInt("slotIndex", 0);
            }
        }
        foreach (object cardObj in (squadData.GetOrDefault("cards") as List<object>) ?? new List<object>())
        {
            // Cards that fail to load, returning null, are left out of Cards without any error.
            GameObject card = ServiceLocator.EntityTemplates.loadEntityFromPersistentRepresentation(cardObj as Dictionary<string, object>);
            if (card != null)
            {
                squad.Cards.Add(card);
            }
        }
        // The formation is looked up only when "configuration" is a string. Otherwise the else
        // branch below runs.
        GameObject configTemplate = squadData.GetOrDefault("configuration") is string ? ServiceLocator.EntityTemplates.getEntityTemplateByName((string)squadData["configuration"], true) : null;
        if (configTemplate != null)
        {
            SquadConfigurationComponent configuration = configTemplate.GetComponent<SquadConfigurationComponent>();
            squad.SquadConfiguration = configuration;
            // There is one Slot for each slot in the formation, including slots that no card
            // fills.
            foreach (SlotConfiguration slotConfiguration in configuration.Slots)
            {
                Slot slot = new Slot();
                slot.SlotConfiguration = slotConfiguration;
                foreach (GameObject card in squad.Cards)
                {
                    int index;
                    // The first card whose recorded index equals this slot's index fills it. For
                    // example, with {"a": 0, "b": 1}, slot 1 gets card b. A card with no slot
                    // entry stays in Cards but is in no slot.
                    if (slot.EntityInstance == null && slotIndexes.TryGetValue(card.GetEntityId(), out index) && index == slotConfiguration.SlotIndex)
                    {
                        slot.EntityId = card.GetEntityId();
                        slot.EntityInstance = card;
                    }
                }
                squad.Slots.Add(slot);
            }
        }
        else
        {
            // Without a formation, each card gets its own slot in load order, and those slots have
            // no SlotConfiguration.
            foreach (GameObject card in squad.Cards)
            {
                Slot slot = new Slot();
                slot.EntityId = card.GetEntityId();
                slot.EntityInstance = card;
                squad.Slots.Add(slot);
            }
        }
        return squad;
    }
}
