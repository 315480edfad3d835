using System.Collections.Generic;

/// <summary>
/// An event's set-up: its kind (EventType "pvp", "horde", "bounty", "guild"...; EventSubType),
/// texts (LocPrefix in the "Events" table), art ("Bundle:Asset" names in BundleName), the
/// currencies and keys it uses, how it is entered (EventEntryType "key" with EntryKey), its
/// mission, packs and prize tables (CurrencyTotalRewards: a StreakRewards entity; Prizes1: a
/// LeaderboardRewards entity), and its script: the heroes it favours with their combat buffs
/// and static buffs, and the share of extra event currency each favoured squad hero brings.
/// </summary>
public class EventsComponent : BaseComponent
{
    public string LocPrefix;
    public string EventType;
    public string EventSubType;
    public bool IsGeneric;
    public string EventGenericKey;
    public string BundleName;
    public Dictionary<string, string> BundlesRequired;
    public string EventBackground;
    public string EventRulesBacking;
    public string Leaderboard1Icon;
    public string EventCurrencyId;
    public string SecondaryCurrency;
    public string EventPackCurrencyId;
    public string EntryKey;
    public string EventEntryType;
    public string EventKey1;
    public string EventKey2;
    public string EventKey3;
    public string EventKey4;
    public string LinkedMission;
    public List<string> MissionList = new List<string>();
    public string BossMapTemplate;
    public long BossOpenTime;
    public string PrimaryCardPack;
    public string SecondaryCardPack;
    public string PrimaryGearPack;
    public string Prizes1;
    public string CurrencyTotalRewards;
    public double HeroCurrencyBonus;
    public Dictionary<string, List<EventScriptMemberAbilityConfiguration>> CombatBuffs = new Dictionary<string, List<EventScriptMemberAbilityConfiguration>>();
    public Dictionary<string, List<Buff>> StaticBuffs = new Dictionary<string, List<Buff>>();

    /// <summary>
    /// The bundles the event's screens need, by use; the promo bundle when the data names none.
    /// </summary>
    public Dictionary<string, string> GetBundlesRequired()
    {
        if (BundlesRequired != null && BundlesRequired.Count > 0)
        {
            return BundlesRequired;
        }
        if (string.IsNullOrEmpty(BundleName))
        {
            return null;
        }
        Dictionary<string, string> bundles = new Dictionary<string, string>();
        bundles["promo"] = BundleName;
        return bundles;
    }

    public bool IsEventMission(string missionName)
    {
        return missionName == LinkedMission || (MissionList != null && MissionList.Contains(missionName));
    }

    public bool IsHeroInEventScript(string heroId)
    {
        return (CombatBuffs != null && CombatBuffs.ContainsKey(heroId)) || (StaticBuffs != null && StaticBuffs.ContainsKey(heroId));
    }

    public List<EventScriptMemberAbilityConfiguration> GetCombatBuffsForHero(string heroId)
    {
        return CombatBuffs != null ? CombatBuffs.GetOrDefault(heroId) : null;
    }

    public List<EventScriptMemberAbilityConfiguration> GetEventCombatBuffsForHero(string heroId)
    {
        return GetCombatBuffsForHero(heroId) ?? new List<EventScriptMemberAbilityConfiguration>();
    }

    public List<Buff> GetEventStaticBuffsForHero(string heroId)
    {
        List<Buff> buffs = StaticBuffs != null ? StaticBuffs.GetOrDefault(heroId) : null;
        return buffs ?? new List<Buff>();
    }
}
