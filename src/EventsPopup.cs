using UnityEngine;

/// <summary>
/// An event's page: the PvP tab for a pvp event, the horde tab otherwise, shown once the event's
/// promo bundle is loaded. Its Go button enters the event, resumes its map, or offers the entry
/// item the player lacks.
/// </summary>
public class EventsPopup : PopupBehavior
{
    public PvPInfoTab PvPTab;
    public HordeInfoTab HordeTab;
    public tk2dButton CloseButton;

    public string EventEntityID;
    public GameObject EventObj;
    public CompositeBundle GeneralBundle;
    public string ItemRequirementEntityId;
    public bool OnWorldMap;

    public static EventsPopup Open(string eventId)
    {
        GameObject go = ServiceLocator.ResourceCache.Create("EventsPopup");
        EventsPopup popup = go.GetComponent<EventsPopup>();
        popup.EventEntityID = eventId;
        popup.EventObj = ServiceLocator.EntityTemplates.getEntityTemplateByName(eventId);
        popup.GeneralBundle = new CompositeBundle("Events-General");
        popup.OnWorldMap = ServiceLocator.SceneManager.ActiveScene == "WorldMapScene";
        popup.PvPTab.ParentPopup = popup;
        popup.HordeTab.ParentPopup = popup;
        popup.PvPTab.gameObject.SetActive(false);
        popup.HordeTab.gameObject.SetActive(false);
        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void Show()
    {
        CloseButton.targetObject = gameObject;
        CloseButton.messageName = "OnCloseClicked";
        EventsComponent ec = EventObj.GetComponent<EventsComponent>();
        CompositeBundle promo = GameState.CrossSceneState.EventPromoBundles.GetOrDefault(EventEntityID);
        if (promo == null)
        {
            promo = new CompositeBundle(ec.BundleName);
            GameState.CrossSceneState.EventPromoBundles[EventEntityID] = promo;
            GameState.CrossSceneState.BundleToEventMap[ec.BundleName] = EventEntityID;
        }
        promo.Load(onPromoLoaded);
    }

    private void onPromoLoaded(CompositeBundle promo)
    {
        if (this == null)
        {
            return;
        }
        if (EventObj.GetComponent<EventsComponent>().EventType == "pvp")
        {
            PvPTab.gameObject.SetActive(true);
            wire(PvPTab.GoButton, gameObject, null);
            wire(PvPTab.EnlistButton, PvPTab.gameObject, "OnEnlistClicked");
            wire(PvPTab.InfoButton, PvPTab.gameObject, "OnInfoClicked");
            wire(PvPTab.PrizeContainer, PvPTab.gameObject, "OnAllPrizesClicked");
            wire(PvPTab.MainLogo, PvPTab.gameObject, "OnEventInfoClicked");
            PvPTab.Setup(promo);
        }
        else
        {
            HordeTab.gameObject.SetActive(true);
            wire(HordeTab.GoButton, gameObject, null);
            wire(HordeTab.EnlistButton, EventObj.GetComponent<EventsComponent>().EventType == "bounty" ? gameObject : HordeTab.gameObject, "OnEnlistClicked");
            wire(HordeTab.PrizeContainer, HordeTab.gameObject, "OnAllPrizesClicked");
            wire(HordeTab.RightRewardIcon, HordeTab.gameObject, "OnInfoClicked");
            wire(HordeTab.MainLogo, HordeTab.gameObject, "OnEventInfoClicked");
            HordeTab.Setup(promo);
        }
    }

    /// <summary>
    /// Points a tab's button at its handler, as the prefab did; a null message leaves the one the
    /// tab sets.
    /// </summary>
    private static void wire(GameObject buttonObject, GameObject target, string messageName)
    {
        tk2dButton button = buttonObject.GetComponent<tk2dButton>();
        button.targetObject = target;
        if (messageName != null)
        {
            button.messageName = messageName;
        }
    }

    /// <summary>
    /// Enters the event: a horde run starts (spending a key), a pvp event goes to its match-up,
    /// a bounty event's map is entered as the bounty wrap-up's Next enters it (or resumed).
    /// </summary>
    public void OnEnterClicked()
    {
        EventsComponent ec = EventObj.GetComponent<EventsComponent>();
        ServiceLocator.Stats.Count("Event." + ec.EventType + ".Enter", EventEntityID);
        if (ec.EventType == "pvp")
        {
            ServiceLocator.PvpManager.FightType = PvpManager.FIGHT_EVENT;
            Close();
            ServiceLocator.SceneManager.showScene("PreCombatScene");
            return;
        }
        if (ec.EventType == "bounty")
        {
            if (GameState.Player.CurrentMap != null && GameState.Player.CurrentMap.MissionName == ec.LinkedMission)
            {
                OnGoNowClicked();
            }
            else
            {
                BountyEndSequence.EnterEventMission(ec, ec.LinkedMission, gameObject, "OnEnterClicked", Close);
            }
            return;
        }
        HordeState.StartRun(EventEntityID, delegate(HordeState state)
        {
            if (state == null)
            {
                OKPopupBehavior.Open(HB.Loc("event_enter_failed_title", "Events"), HB.Loc("event_enter_failed_body", "Events"));
                return;
            }
            Close();
            ServiceLocator.SceneManager.showScene("BattleScene");
        });
    }

    /// <summary>
    /// Goes back to the event's map the player is already on, or to the world map.
    /// </summary>
    public void OnGoNowClicked()
    {
        Close();
        if (GameState.Player.CurrentMap != null)
        {
            ServiceLocator.SceneManager.showMapScene();
        }
        else
        {
            ServiceLocator.SceneManager.showScene("WorldMapScene");
        }
    }

    /// <summary>
    /// The player has none of the entry item: offers to buy one; a purchase enters the event.
    /// </summary>
    public void OnNoConsumeItemClicked()
    {
        OutOfResourcePopupBehavior popup = OutOfResourcePopupBehavior.Open(ItemRequirementEntityId, 1);
        popup.OnCloseTarget = gameObject;
        popup.OnClosePurchaseSuccessfulMessageName = "OnEnterClicked";
    }

    /// <summary>
    /// The bounty event's Enlist: the bounty hunters' promo.
    /// </summary>
    public void OnEnlistClicked()
    {
        BountyEventPopup.Open();
    }

    public void OnCloseClicked()
    {
        Close();
    }
}
