using UnityEngine;

/// <summary>
/// The events view of the player's guild: the running guild event with buttons for its assault
/// map, its rules and its leaderboard prizes.
/// </summary>
public class GuildEventsInterior : MonoBehaviour
{
    public tk2dTextMesh EventTitleText;
    public tk2dButton AssaultMapButton;
    public tk2dButton EventInfoButton;
    public tk2dButton PrizesButton;

    void Start()
    {
        AssaultMapButton.targetObject = gameObject;
        AssaultMapButton.messageName = "OnAssaultMapClicked";
        EventInfoButton.targetObject = gameObject;
        EventInfoButton.messageName = "OnEventInfoClicked";
        PrizesButton.targetObject = gameObject;
        PrizesButton.messageName = "OnPrizesClicked";

        EventsComponent guildEvent = GuildEvent();
        EventTitleText.text = guildEvent != null ? HB.Loc(guildEvent.LocPrefix + "_title", "Events") : HB.Loc("guild_event_none");
        EventTitleText.Commit();
        AssaultMapButton.gameObject.SetActive(guildEvent != null);
        EventInfoButton.gameObject.SetActive(guildEvent != null);
        PrizesButton.gameObject.SetActive(guildEvent != null);
    }

    /// <summary>
    /// The player's primary event when it is a guild event.
    /// </summary>
    private EventsComponent GuildEvent()
    {
        EventsComponent primary = GameState.Player.PrimaryEvent;
        return primary != null && primary.EventType == "guild" ? primary : null;
    }

    public void OnAssaultMapClicked()
    {
        string eventId = GuildEvent().GetEntityTemplateId();
        LoadPromo(delegate(CompositeBundle loaded)
        {
            GuildAssaultMapPopup.Open(eventId, gameObject);
        });
    }

    public void OnEventInfoClicked()
    {
        string eventId = GuildEvent().GetEntityTemplateId();
        LoadPromo(delegate(CompositeBundle loaded)
        {
            EventRulesPopup.Open(eventId);
        });
    }

    /// <summary>
    /// The map and the rules page are drawn from the event's promo bundle, which is loaded first.
    /// </summary>
    private void LoadPromo(BundleLoaded onLoaded)
    {
        EventsComponent guildEvent = GuildEvent();
        string eventId = guildEvent.GetEntityTemplateId();
        CompositeBundle promo = GameState.CrossSceneState.EventPromoBundles.GetOrDefault(eventId);
        if (promo == null)
        {
            promo = new CompositeBundle(guildEvent.BundleName);
            GameState.CrossSceneState.EventPromoBundles[eventId] = promo;
            GameState.CrossSceneState.BundleToEventMap[guildEvent.BundleName] = eventId;
        }
        promo.Load(onLoaded);
    }

    /// <summary>
    /// The prize package of the event's first placement: member tiers and the guild's reward.
    /// </summary>
    public void OnPrizesClicked()
    {
        GameObject prizes = ServiceLocator.EntityTemplates.getEntityTemplateByName(GuildEvent().Prizes1);
        GuildLeaderboardRewardPopup.Instance.Show(prizes.GetComponent<LeaderboardRewardsComponent>().Rewards[0]);
    }
}
