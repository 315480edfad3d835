using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The signed-in player: resources, flags and counters, regen tickers, events, research, inventory
/// and purchases, as the server last sent them and as the client has changed them since.
/// </summary>
public class Player
{
    public const string EVOLVE_RESEARCH = "e_research_cmd_ritual_2";
    public const string FORTIFY_RESEARCH = "e_research_cmd_ritual_3";
    public const string RETIRE_RESEARCH = "e_research_cmd_ritual_1";

    public Dictionary<string, double> Resources = new Dictionary<string, double>();
    public Dictionary<string, int> Flags = new Dictionary<string, int>();
    public Dictionary<string, int> Counters = new Dictionary<string, int>();
    public Dictionary<string, double> History = new Dictionary<string, double>();
    public Dictionary<string, Ticker> Tickers = new Dictionary<string, Ticker>();
    public Dictionary<string, Dictionary<string, string>> Events = new Dictionary<string, Dictionary<string, string>>();
    public Dictionary<string, PlayerEvent> CurrentEvents = new Dictionary<string, PlayerEvent>();
    public string PrimaryEventId;
    public PlayerMap CurrentMap;
    public string MissionLockedTo = string.Empty;
    public Dictionary<int, Dictionary<string, object>> Researchers = new Dictionary<int, Dictionary<string, object>>();
    public List<string> CompletedResearch = new List<string>();
    public Inventory Inventory = new Inventory();
    public Dictionary<string, PurchaseOrder> PurchaseOrders = new Dictionary<string, PurchaseOrder>();
    public double HighestSpend;
    public Dictionary<string, List<Grant>> RaidRewardLog = new Dictionary<string, List<Grant>>();
    public Dictionary<string, int> InitialGuildEventPerformance = new Dictionary<string, int>();
    public int ClaimedMemberRewardTierKey;
    public Guild Guild;
    public HordeState CurrentHorde;
    public ChatConfiguration ChatConfiguration;
    public bool HasNewFriends;

    /// <summary>
    /// Reads the sign-in "player" data. Its keys:
    /// "resources" {resourceId: amount}; "flags" {name: int}; "counters" {name: int};
    /// "history" {name: number} (lifetime records such as "&lt;cardId&gt;_owned");
    /// "tickers" {name: {"start": ms, "paused": bool, "pausedAt": ms}} (a regen resource's ticker
    /// starts at the server time its last point was counted; other tickers time a map);
    /// "events" {eventId: {"status": "active"|"over", "start": ms, "end": ms, "extraData": {...}}}
    /// (the events service sends the live times after sign-in); "primaryEvent" eventId;
    /// "currentMap" {"mapName", "missionName", "collected": {resourceId: n}} while on a map;
    /// "missionLockedTo" mission id or "";
    /// "research" {"researchers": {"0": {"status", "research_name", "time_start", "time_end"}},
    /// "completed": [researchId]}; "inventory" {itemId: quantity};
    /// "purchases" {orderId: skuName}; "highestSpend" number;
    /// "raidRewardLog" {raidId: [grant]}; "initialGuildEventPerformance" {currencyId: int};
    /// "claimedMemberRewardTierKey" int; "guild" (Guild's data); "horde" (HordeState's data);
    /// "chat" (ChatConfiguration's data).
    /// </summary>
    public void loadFromServerData(Dictionary<string, object> data)
    {
        if (data == null)
        {
            data = new Dictionary<string, object>();
        }
        Resources.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "resources"))
        {
            Resources[pair.Key] = Convert.ToDouble(pair.Value);
        }
        Flags.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "flags"))
        {
            Flags[pair.Key] = Convert.ToInt32(pair.Value);
        }
        Counters.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "counters"))
        {
            Counters[pair.Key] = Convert.ToInt32(pair.Value);
        }
        History.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "history"))
        {
            History[pair.Key] = Convert.ToDouble(pair.Value);
        }
        Tickers.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "tickers"))
        {
            Tickers[pair.Key] = new Ticker(pair.Value as Dictionary<string, object>);
        }
        PrimaryEventId = data.GetOrDefault("primaryEvent") as string;
        loadEvents(Subtree(data, "events"));
        Dictionary<string, object> map = data.GetSubtree("currentMap");
        CurrentMap = map != null ? new PlayerMap(map) : null;
        MissionLockedTo = data.GetOrDefault("missionLockedTo") as string ?? string.Empty;

        Dictionary<string, object> research = Subtree(data, "research");
        Researchers.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(research, "researchers"))
        {
            Researchers[Convert.ToInt32(pair.Key)] = pair.Value as Dictionary<string, object>;
        }
        CompletedResearch.Clear();
        foreach (object name in (research.GetOrDefault("completed") as List<object>) ?? new List<object>())
        {
            CompletedResearch.Add(name as string);
        }
        Inventory.loadFromServerData(Subtree(data, "inventory"));
        PurchaseOrders.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "purchases"))
        {
            PurchaseOrders[pair.Key] = new PurchaseOrder(pair.Value as string, pair.Key);
        }
        HighestSpend = data.SafeGetDouble("highestSpend", 0);
        RaidRewardLog.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "raidRewardLog"))
        {
            List<Grant> grants = new List<Grant>();
            foreach (object grant in (pair.Value as List<object>) ?? new List<object>())
            {
                grants.Add(Grant.CreateFromData(grant as Dictionary<string, object>));
            }
            RaidRewardLog[pair.Key] = grants;
        }
        InitialGuildEventPerformance.Clear();
        foreach (KeyValuePair<string, object> pair in Subtree(data, "initialGuildEventPerformance"))
        {
            InitialGuildEventPerformance[pair.Key] = Convert.ToInt32(pair.Value);
        }
        ClaimedMemberRewardTierKey = data.SafeGetInt("claimedMemberRewardTierKey", 0);
        Guild = data.GetSubtree("guild") != null ? new Guild(data.GetSubtree("guild")) : null;
        CurrentHorde = data.GetSubtree("horde") != null ? new HordeState(data.GetSubtree("horde")) : null;
        ChatConfiguration = data.GetSubtree("chat") != null ? new ChatConfiguration(data.GetSubtree("chat")) : null;
    }

    /// <summary>
    /// Takes the events' live state: {eventId: {"status", "start", "end", "extraData"}}. Extra data
    /// already held for an event is kept unless the new entry brings its own.
    /// </summary>
    public void loadEvents(Dictionary<string, object> events)
    {
        Events.Clear();
        Dictionary<string, PlayerEvent> previous = CurrentEvents;
        CurrentEvents = new Dictionary<string, PlayerEvent>();
        foreach (KeyValuePair<string, object> pair in events)
        {
            Dictionary<string, object> entry = pair.Value as Dictionary<string, object> ?? new Dictionary<string, object>();
            Dictionary<string, string> strings = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> field in entry)
            {
                if (!(field.Value is Dictionary<string, object>) && !(field.Value is List<object>))
                {
                    strings[field.Key] = Convert.ToString(field.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (!strings.ContainsKey("status"))
            {
                strings["status"] = "active";
            }
            Events[pair.Key] = strings;
            PlayerEvent playerEvent = new PlayerEvent(pair.Key, entry);
            if (!entry.ContainsKey("extraData") && previous.ContainsKey(pair.Key))
            {
                playerEvent.ExtraData = previous[pair.Key].ExtraData;
            }
            CurrentEvents[pair.Key] = playerEvent;
        }
    }

    private static Dictionary<string, object> Subtree(Dictionary<string, object> data, string key)
    {
        return data.GetSubtree(key) ?? new Dictionary<string, object>();
    }

    // Time

    /// <summary>
    /// The server's time now, in milliseconds.
    /// </summary>
    public long PlayerNowTime
    {
        get { return (long)ServiceLocator.time.projectedServerTimeInMilliseconds; }
    }

    // Resources

    public double GetResourceValue(string resourceName)
    {
        applyRegen(resourceName);
        return Resources.GetOrDefault(resourceName);
    }

    /// <summary>
    /// With convertSpecial, a placeholder name such as "event_currency" is first turned into the
    /// active event's resource.
    /// </summary>
    public double GetResourceValue(string resourceName, bool convertSpecial)
    {
        if (convertSpecial)
        {
            resourceName = ServiceLocator.EntityTemplates.ConvertSpecialResource(resourceName);
        }
        return GetResourceValue(resourceName);
    }

    public void GrantResource(string resourceName, double amount)
    {
        double before = GetResourceValue(resourceName);
        Resources[resourceName] = before + amount;
        Ticker ticker = Tickers.GetOrDefault(resourceName);
        if (ticker != null && before >= GetMaxValue(resourceName))
        {
            ticker.Start = PlayerNowTime;
        }
    }

    /// <summary>
    /// A resource's cap: the amount of the resource its ResourceComponent names as MaxQuantityResource,
    /// else the resource named "&lt;id&gt;_capacity".
    /// </summary>
    public int GetMaxValue(string resourceName)
    {
        ResourceComponent rc = getResourceComponent(resourceName);
        string capacityName = rc != null && !string.IsNullOrEmpty(rc.MaxQuantityResource) ? rc.MaxQuantityResource : resourceName + "_capacity";
        return (int)Resources.GetOrDefault(capacityName);
    }

    /// <summary>
    /// Milliseconds until a regenerating resource gains its next point; 0 when it is full or does
    /// not regenerate.
    /// </summary>
    public int GetTimeUntilNextTick(string resourceName)
    {
        applyRegen(resourceName);
        double interval = getRegenInterval(resourceName);
        Ticker ticker = Tickers.GetOrDefault(resourceName);
        if (interval <= 0 || ticker == null || Resources.GetOrDefault(resourceName) >= GetMaxValue(resourceName))
        {
            return 0;
        }
        return (int)Math.Max(0, interval - (ticker.Now(PlayerNowTime) - ticker.Start));
    }

    /// <summary>
    /// Spends a regenerating resource when there is enough of it; the caller's own transaction
    /// tells the server.
    /// </summary>
    public bool ExpendRegenResource(string resourceName, int amount)
    {
        double current = GetResourceValue(resourceName);
        if (current < amount)
        {
            return false;
        }
        GrantResource(resourceName, -amount);
        return true;
    }

    public void RefillEnergy()
    {
        refill("e_resource_energy");
    }

    public void RefillPvpEnergy()
    {
        refill("e_resource_pvp_energy");
    }

    private void refill(string resourceName)
    {
        int max = GetMaxValue(resourceName);
        if (GetResourceValue(resourceName) < max)
        {
            Resources[resourceName] = max;
        }
        if (Tickers.ContainsKey(resourceName))
        {
            Tickers[resourceName].Start = PlayerNowTime;
        }
    }

    private ResourceComponent getResourceComponent(string resourceName)
    {
        if (ServiceLocator.EntityTemplates == null || string.IsNullOrEmpty(resourceName))
        {
            return null;
        }
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(resourceName, true);
        return template != null ? template.GetComponent<ResourceComponent>() : null;
    }

    /// <summary>
    /// Milliseconds per regenerated point: the player's amount of the RegenResource (in seconds).
    /// </summary>
    private double getRegenInterval(string resourceName)
    {
        ResourceComponent rc = getResourceComponent(resourceName);
        if (rc == null || string.IsNullOrEmpty(rc.RegenResource))
        {
            return 0;
        }
        return Resources.GetOrDefault(rc.RegenResource) * 1000d;
    }

    /// <summary>
    /// Adds the points a regenerating resource has gained since its ticker last counted, up to its
    /// cap. The server counts the same way.
    /// </summary>
    private void applyRegen(string resourceName)
    {
        Ticker ticker = resourceName != null ? Tickers.GetOrDefault(resourceName) : null;
        if (ticker == null)
        {
            return;
        }
        double interval = getRegenInterval(resourceName);
        if (interval <= 0)
        {
            return;
        }
        double now = ticker.Now(PlayerNowTime);
        double current = Resources.GetOrDefault(resourceName);
        int max = GetMaxValue(resourceName);
        if (current >= max)
        {
            ticker.Start = now;
            return;
        }
        double points = Math.Floor((now - ticker.Start) / interval);
        if (points > 0)
        {
            Resources[resourceName] = Math.Min(max, current + points);
            ticker.Start = Resources[resourceName] >= max ? now : ticker.Start + points * interval;
        }
    }

    public void PauseTicker(string tickerName)
    {
        Ticker ticker = Tickers.GetOrDefault(tickerName);
        if (ticker != null && !ticker.Paused)
        {
            ticker.Pause(PlayerNowTime);
            new SetTickerPausedTransaction(tickerName, true).queue();
        }
    }

    public void UnpauseTicker(string tickerName)
    {
        Ticker ticker = Tickers.GetOrDefault(tickerName);
        if (ticker != null && ticker.Paused)
        {
            ticker.Unpause(PlayerNowTime);
            new SetTickerPausedTransaction(tickerName, false).queue();
        }
    }

    // Flags, counters and history

    public int GetFlagValue(string flagName)
    {
        return GetFlagValue(flagName, 0);
    }

    public int GetFlagValue(string flagName, int defaultValue)
    {
        int value;
        return Flags.TryGetValue(flagName, out value) ? value : defaultValue;
    }

    public bool HasSeenFlag(string flagName)
    {
        return GetFlagValue(flagName) > 0;
    }

    public void setFlag(string flagName, int value)
    {
        Flags[flagName] = value;
        new SetFlagTransaction(flagName, value).queue();
    }

    public void incrementFlag(string flagName)
    {
        setFlag(flagName, GetFlagValue(flagName) + 1);
    }

    public int GetCounterValue(string counterName)
    {
        return GetCounterValue(counterName, 0);
    }

    public int GetCounterValue(string counterName, int defaultValue)
    {
        int value;
        return Counters.TryGetValue(counterName, out value) ? value : defaultValue;
    }

    public void incrementCounter(string counterName)
    {
        incrementCounter(counterName, 1);
    }

    public void incrementCounter(string counterName, int amount)
    {
        if (string.IsNullOrEmpty(counterName))
        {
            return;
        }
        Counters[counterName] = GetCounterValue(counterName) + amount;
        new IncrementCounterTransaction(counterName, amount).queue();
    }

    public double GetPlayerHistoryValue(string historyName)
    {
        return History.GetOrDefault(historyName);
    }

    /// <summary>
    /// Notes that the player has owned this card; the server notes it when it grants the card.
    /// </summary>
    public void RecordCardOpened(string cardTemplateId)
    {
        History[cardTemplateId + "_owned"] = GetPlayerHistoryValue(cardTemplateId + "_owned") + 1;
    }

    // Events

    public List<string> GetActiveEvents()
    {
        List<string> result = new List<string>();
        foreach (string eventId in Events.Keys)
        {
            if (getEventsComponent(eventId) != null)
            {
                result.Add(eventId);
            }
        }
        return result;
    }

    public bool HasActiveEvents
    {
        get { return GetActiveEvents().Count > 0; }
    }

    public bool IsEventRunning(string eventId)
    {
        return Events.ContainsKey(eventId) && Events[eventId]["status"] != "over";
    }

    /// <summary>
    /// The first running event whose EventsComponent is generic, or null.
    /// </summary>
    public string GetActiveGenericEvent()
    {
        foreach (string eventId in GetActiveEvents())
        {
            if (IsEventRunning(eventId) && getEventsComponent(eventId).IsGeneric)
            {
                return eventId;
            }
        }
        return null;
    }

    /// <summary>
    /// The event the server names as primary, else the first running one.
    /// </summary>
    public EventsComponent PrimaryEvent
    {
        get
        {
            if (PrimaryEventId != null && Events.ContainsKey(PrimaryEventId) && getEventsComponent(PrimaryEventId) != null)
            {
                return getEventsComponent(PrimaryEventId);
            }
            foreach (string eventId in GetActiveEvents())
            {
                if (IsEventRunning(eventId))
                {
                    return getEventsComponent(eventId);
                }
            }
            return null;
        }
    }

    public GameObject CurrentEventObj
    {
        get
        {
            EventsComponent ec = PrimaryEvent;
            return ec != null ? ec.gameObject : null;
        }
    }

    /// <summary>
    /// The running event of type "pvp", or null.
    /// </summary>
    public EventsComponent CurrentPVPEvent
    {
        get
        {
            foreach (string eventId in GetActiveEvents())
            {
                if (IsEventRunning(eventId) && getEventsComponent(eventId).EventType == "pvp")
                {
                    return getEventsComponent(eventId);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// How much an event's currency found on its maps is multiplied: one plus the event's bonus
    /// for each squad hero the event favours.
    /// </summary>
    public double GetEventBonusMultiplier(EventsComponent ec)
    {
        double multiplier = 1;
        if (ec == null || GameState.Deck == null || GameState.Deck.Squad == null)
        {
            return multiplier;
        }
        foreach (GameObject card in GameState.Deck.Squad.Cards)
        {
            if (card != null && ec.IsHeroInEventScript(card.GetEntityTemplateId()))
            {
                multiplier += ec.HeroCurrencyBonus;
            }
        }
        return multiplier;
    }

    private EventsComponent getEventsComponent(string eventId)
    {
        if (ServiceLocator.EntityTemplates == null)
        {
            return null;
        }
        GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId, true);
        return template != null ? template.GetComponent<EventsComponent>() : null;
    }

    // Maps

    /// <summary>
    /// The map of the player's current map, or null.
    /// </summary>
    public GameObject CurrentMission
    {
        get
        {
            if (CurrentMap == null || string.IsNullOrEmpty(CurrentMap.MissionName))
            {
                return null;
            }
            return ServiceLocator.EntityTemplates.getEntityTemplateByName(CurrentMap.MissionName, true);
        }
    }

    public bool IsInDungeon
    {
        get { return CurrentMap != null; }
    }

    /// <summary>
    /// The maps of a mission whose "Visible" requirements the player meets.
    /// </summary>
    public List<MapComponent> GetMapsForMission(string missionName)
    {
        List<MapComponent> maps = new List<MapComponent>();
        foreach (GameObject template in ServiceLocator.EntityTemplates.Index.GetEntitiesByTag("map"))
        {
            MapComponent map = template.GetComponent<MapComponent>();
            if (map != null && map.MissionName == missionName && (map.Requirements == null || map.Requirements.Check("Visible").Success))
            {
                maps.Add(map);
            }
        }
        return maps;
    }

    // Research

    public bool IsResearchUnlocked(string researchName)
    {
        return CompletedResearch.Contains(researchName);
    }

    public bool HasCompletedEvolveResearch
    {
        get { return IsResearchUnlocked(EVOLVE_RESEARCH); }
    }

    public bool HasCompletedFortifyResearch
    {
        get { return IsResearchUnlocked(FORTIFY_RESEARCH); }
    }

    public bool HasCompletedRetireResearch
    {
        get { return IsResearchUnlocked(RETIRE_RESEARCH); }
    }

    /// <summary>
    /// Finishes a researcher's running research now; the rush's own transaction tells the server.
    /// </summary>
    public void RushResearch(int researcherId)
    {
        Dictionary<string, object> researcher = Researchers.GetOrDefault(researcherId);
        if (researcher != null)
        {
            researcher["time_end"] = (double)PlayerNowTime;
        }
    }

    public bool CanShowResearchToaster
    {
        get
        {
            return ServiceLocator.SceneManager.ActiveScene == "TownScene" && !ServiceLocator.Popups.HasPopupOpened;
        }
    }

    // Purchases

    public void RecordIAPComplete(string skuName, string orderId)
    {
        PurchaseOrders[orderId] = new PurchaseOrder(skuName, orderId);
    }

    public PurchaseOrder GetPurchaseOrderById(string orderId)
    {
        return PurchaseOrders.GetOrDefault(orderId);
    }

    public double getHighestSpend()
    {
        return HighestSpend;
    }

    // Features

    public bool CanUseArena
    {
        get { return GetMaxValue("e_resource_pvp_energy") > 0; }
    }

    public bool CanChat
    {
        get { return GetFlagValue("chat_banned") <= 0; }
    }

    /// <summary>
    /// Tells the guild that this member's standing (e.g. level) has changed.
    /// </summary>
    public void UpdateGuildPresence()
    {
        if (Guild != null)
        {
            Guild.BroadcastUpdate();
        }
    }
}
