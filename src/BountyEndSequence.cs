/*
 * End-of-bounty popup that shows the sigils gained, pays streak rewards and offers the next
 * mission. Open creates it and stores the map, event id, sigil totals and caller before Start
 * runs. Start hides the bounty HUD and loads the event's promo bundle for the logo and icons. It
 * then works out the streak rewards, pays or benches them, records the new streak level, lays out
 * up to three reward boxes and asks the events manager to load the next bounty mission. Update
 * calls Sync every half second to refresh the key count or the next-key timer, and to hide the
 * buttons once the event timer runs out. The static EnterEventMission checks a map's Consumes,
 * then spends them, before it switches scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BountyEndSequence : PopupBehavior
{
    public GameObject Caller;
    public string Callback;
    public string EventID;
    public string EventLocID;
    public string MapName;
    /// <summary>
    /// The player's sigil total passed to Open. It is the new total shown and is also stored as the
    /// streak level for the next run.
    /// </summary>
    public int TotalSigilCount;
    /// <summary>
    /// Guild-wide sigil total. Open sets it only when the player is in a guild and the primary
    /// event's type is "guild".
    /// </summary>
    public int TotalGuildSigilCount;

    public GameObject LogoContainer;
    public GameObject TopSeparatorContainer;
    public GameObject NextKeyContainer;
    public GameObject NextKeyText;
    public GameObject NextKeyTime;

    public GameObject AvailableContainer;
    public GameObject AvailableText;

    public GameObject EndsInText;
    public GameObject TimeLeftText;

    public GameObject EventOverText;

    public GameObject MapNameText;

    public GameObject TotalSigilContainer;
    public GameObject TotalSigilText;

    public GameObject SigilContainer;
    public GameObject SigilText;

    public GameObject RewardsText;
    public GameObject RewardContainer1;
    public GameObject RewardContainer2;
    public GameObject RewardContainer3;

    public GameObject ButtonContainer;
    public GameObject NextMapButton;
    public GameObject EnlistButton;
    public GameObject EnlistButtonText;

    public GameObject TipText;

    public GameObject CurrentHideoutUnderline;
    public GameObject TotalSigilDividerLine;

    public EventsComponent ec;

    /// <summary>
    /// Time.time of the last Sync; Update compares against it to limit how often Sync runs.
    /// </summary>
    private float lastUpdate;

    /// <summary>
    /// Promo asset bundle for the primary event. Start loads it and CleanUp ejects it.
    /// </summary>
    protected CompositeBundle EventPromoBundle;

    private void Start()
    {
        // The bounty HUD is hidden, but premium currency and gold stay visible on the main HUD.
        if (ServiceLocator.BountyHUD != null)
        {
            ServiceLocator.BountyHUD.Hide();
            ServiceLocator.HUD.PremiumCurrency.SetActive(true);
            ServiceLocator.HUD.Gold.SetActive(true);
        }

        // Start expects PrimaryEvent to be set, because its EventsComponent and BundleName are
        // used right after this without a further check.
        ec = GameState.Player.PrimaryEvent == null ? null : GameState.Player.PrimaryEvent.GetComponent<EventsComponent>();
        EventLocID = ec.LocPrefix;

        EventPromoBundle = new CompositeBundle();
        EventPromoBundle.bundleName = GameState.Player.PrimaryEvent.BundleName;
        // onEventPromoLoaded gets the loaded bundle and adds the logo, sigil icons, divider lines
        // and key icon from it.
        EventPromoBundle.Load(onEventPromoLoaded);

        MapNameText.GetComponent<tk2dTextMesh>().text = HB.Loc(MapName, "Maps");
        MapNameText.GetComponent<tk2dTextMesh>().Commit();

        // The total shows the player's own sigils. The guild total replaces it when the player is
        // in a guild and the event type is "guild".
        TotalSigilText.GetComponent<tk2dTextMesh>().text = Util.FormatLargeNumber(TotalSigilCount);

        //if bounty is a guild event show guild sigils gained
        if (GameState.Player.Guild != null && ec != null && ec.EventType != null && ec.EventType == "guild")
        {
            TotalSigilText.GetComponent<tk2dTextMesh>().text = Util.FormatLargeNumber(TotalGuildSigilCount);
        }
       
        TotalSigilText.GetComponent<tk2dTextMesh>().Commit();

        NextKeyText.GetComponent<tk2dTextMesh>().text = HB.Loc("events_next_key", "Events").ApplyMacros();
        NextKeyText.GetComponent<tk2dTextMesh>().Commit();

        TipText.GetComponent<tk2dTextMesh>().text = (HB.Loc(EventLocID + "_enlist_info_text", "Events")).ApplyMacros();
        TipText.GetComponent<tk2dTextMesh>().Commit();

        EnlistButtonText.GetComponent<tk2dTextMesh>().text = HB.Loc("e_events_bounty1_enlist_button_text", "Events").ApplyMacros();
        EnlistButtonText.GetComponent<tk2dTextMesh>().Commit();

        // Checked here once so an event that has already ended hides its buttons before the first
        // Update.
        CheckEventEnd();

        // The template named by the event's CurrencyTotalRewards. If it is null or has no
        // StreakRewardsComponent, no rewards are paid and the reward area is hidden.
        GameObject totalRewardsTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(GameState.Player.PrimaryEvent.CurrencyTotalRewards, false);

        //handle reward calulation
        int streakLevel = 0;
        // streakLevel is the sigil total stored at the end of the previous run, or 0 if none was
        // stored.
        if (GameState.Player.CurrentEvents[EventID].ExtraData.ContainsKey("streakLevel"))
        {
            streakLevel = (int)GameState.Player.CurrentEvents[EventID].ExtraData["streakLevel"];
        }

        // The stored level is raised to ClaimedMemberRewardTierKey when that is higher. Example:
        // stored 40, claimed tier 50, total 70 gives streakLevel 50, so 20 sigils are shown as
        // gained.
        if(streakLevel < GameState.Player.ClaimedMemberRewardTierKey)
        {
            streakLevel = GameState.Player.ClaimedMemberRewardTierKey;
        }

        // Non-guild events show TotalSigilCount minus streakLevel. Guild events show the change in
        // this player's guild performance for the event currency since its initial value, with a
        // missing key counting as 0.
        if (ec.EventType != "guild")
        {
            SigilText.GetComponent<tk2dTextMesh>().text = Util.FormatLargeNumber(TotalSigilCount - streakLevel);
        }
        else
        {
            // We need to show the user the difference in guild performance has been.
            int initialGuildPerformance = GameState.Player.InitialGuildEventPerformance.ContainsKey(ec.EventCurrencyId) ? (int)GameState.Player.InitialGuildEventPerformance[ec.EventCurrencyId] : 0;
            // Needs the player to be listed in Guild.MemberById under their platform user id.
            int currentGuildPerformance = GameState.Player.Guild.MemberById[GameState.Authentication.PlatformUserId].UserData.GuildEventPerformance.ContainsKey(ec.EventCurrencyId) ? (int)GameState.Player.Guild.MemberById[GameState.Authentication.PlatformUserId].UserData.GuildEventPerformance[ec.EventCurrencyId] : 0;
            
            SigilText.GetComponent<tk2dTextMesh>().text = Util.FormatLargeNumber(currentGuildPerformance - initialGuildPerformance);
        }
        SigilText.GetComponent<tk2dTextMesh>().Commit();

        Dictionary<string, object> cardParameters = new Dictionary<string, object>();

        List<string> cardEntityIds = new List<string>();
        // GetRewardForStreak gets both the previous streak level and the new total, so the rewards
        // depend on the stretch between them.
        if (totalRewardsTemplate != null && totalRewardsTemplate.HasComponent<StreakRewardsComponent>())
        {
            //need to get count of uncollected streak levels... so Reach - collected
            List<Grant> rewards = totalRewardsTemplate.GetComponent<StreakRewardsComponent>().GetRewardForStreak(streakLevel, TotalSigilCount);
            foreach (Grant reward in rewards)
            {

                // Outside guild events, non-card grants are paid directly under the "BountyStreak"
                // reason. Every grant in a guild event, and every CardGrant, instead creates a
                // card entity, resets it to level 1 with 0 XP and adds it to the bench.
                if (reward != null && ec.EventType != "guild" && reward.GrantType != "CardGrant")
                {
                    reward.DoGrant("BountyStreak");
                }
                else
                {
                    GameObject card = ServiceLocator.EntityTemplates.createEntityByName(reward.EntityTemplateId, false);
                    card.GetComponent<LevelUpComponent>().CurrentLevel = 1;
                    card.GetComponent<LevelUpComponent>().XpInLevel = 0;
                    GameState.Deck.Bench.Add(card);
                    cardEntityIds.Add(card.GetEntityId());
                }

            }
            // The ids of the cards created here go to LoadNextBountyMission through
            // cardParameters.
            cardParameters.Add("cardEntityIds", cardEntityIds);

            // record final streak level for next event
            GameState.Player.CurrentEvents[EventID].ExtraData["streakLevel"] = TotalSigilCount;

            // One reward goes in the centre box. Two rewards use the outer boxes, moved to x -68
            // and 68. Three or more fill all three boxes, and any past the third are not shown.
            // Zero hides the heading and all boxes.
            if (rewards.Count == 1)
            {
                setupRewardBox(rewards[0], RewardContainer2);
                RewardContainer1.SetActive(false);
                RewardContainer3.SetActive(false);
            }
            else if (rewards.Count == 2)
            {
                setupRewardBox(rewards[0], RewardContainer1);
                setupRewardBox(rewards[1], RewardContainer3);
                RewardContainer2.SetActive(false);
                //move reward container 1 to be -68
                RewardContainer1.transform.setLocalX(-68);
                //move reward containser 3 to be 68
                RewardContainer3.transform.setLocalX(68);
            }
            else if (rewards.Count > 2)
            {
                setupRewardBox(rewards[0], RewardContainer1);
                setupRewardBox(rewards[1], RewardContainer2);
                setupRewardBox(rewards[2], RewardContainer3);
            }
            else
            {
                RewardsText.SetActive(false);
                RewardContainer1.SetActive(false);
                RewardContainer2.SetActive(false);
                RewardContainer3.SetActive(false);
            }



        }
        else
        {
            RewardsText.SetActive(false);
            RewardContainer1.SetActive(false);
            RewardContainer2.SetActive(false);
            RewardContainer3.SetActive(false);
        }
        

        // Runs in every case. cardParameters is still empty when the template has no streak
        // rewards.
        ServiceLocator.EventsManager.LoadNextBountyMission(this, cardParameters);
        
        //temp fixes since guild event performance update and loot grant dont see eachotehr
        if (ec.EventType == "guild")
        {
            GameState.Player.Guild.RefreshGuild();
        }
    }

    /// <summary>
    /// Resource and loot-table grants show the template's default icon, with an "xN" label only
    /// when the quantity is above 1. Any other grant type shows a card preview chiclet for the
    /// template id, scaled to 1.1. Both are parented into container in callbacks, once the asset is
    /// ready.
    /// </summary>
    private void setupRewardBox(Grant reward, GameObject container)
    {
        GameObject rewardTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(reward.EntityTemplateId, false);

        if(reward.GrantType == "ResourceGrant" || reward.GrantType == "LootTableGrant")
        {
            
            ServiceLocator.ResourceCache.FetchIconComponentAsset(rewardTemplate.GetComponent<IconComponent>().Default, gameObject, (GameObject icon) =>
            {

                container.AddChild(icon);
                icon.transform.localPosition = new Vector3(0, 0, -5);
                if (reward.Quantity > 1)
                {
                    container.GetComponentInChildren<tk2dTextMesh>().text = "x" + reward.Quantity;
                    container.GetComponentInChildren<tk2dTextMesh>().Commit();

                }
            });
        }
        else
        {
            // The chiclet is flagged as owned before and set to hide stats, so it shows only the
            // card preview.
            GameObject chiclet = ServiceLocator.ResourceCache.Create("CardPreviewChiclet");
            chiclet.GetComponent<CardPreviewChiclet>().HasOwnedBefore = true;
            chiclet.GetComponent<CardPreviewChiclet>().ShowStats = false;
            chiclet.GetComponent<CardPreviewChiclet>().LoadChiclet(reward.EntityTemplateId, () =>
            {
                container.AddChild(chiclet);
                chiclet.gameObject.transform.localPosition = new Vector3(0, 0, -10);
                chiclet.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            });
            // The layer is set right after LoadChiclet is called, so the chiclet matches this
            // popup's layer when the callback adds it.
            chiclet.SetLayerRecursively(this.gameObject.layer);
        }

    }
    
    private void onEventPromoLoaded(CompositeBundle bundle)
    {
        // Unity's overloaded comparison treats a destroyed popup as null. So if the bundle loads
        // after the popup has closed, it is ejected instead of used.
        if(this != null)
        {
            // Everything made from the bundle is moved to the dialog layer so it draws with the
            // popup. The key icon is added to the next-map button only if the bundle contains a
            // "key" object.
            GameObject logoObj = bundle.CreateObject("EventTitleText");   
            LogoContainer.AddChild(logoObj);
            logoObj.transform.localPosition = new Vector3(0, 0, -1);
            LogoContainer.SetLayerRecursively(GameConstants.DIALOG_LAYER);
            logoObj.GetComponent<tk2dTextMesh>().text = HB.Loc(EventLocID + "_title", "Events");
            logoObj.GetComponent<tk2dTextMesh>().Commit();

            GameObject resObj = bundle.CreateObject("icon_bountysigil_Homescreen");

            TotalSigilContainer.AddChild(resObj);
            resObj.transform.localPosition = new Vector3(0, -7, 0);
            TotalSigilContainer.SetLayerRecursively(GameConstants.DIALOG_LAYER);

            GameObject res2Obj = bundle.CreateObject("icon_bountysigil_Homescreen");

            SigilContainer.AddChild(res2Obj);
            res2Obj.transform.localPosition = new Vector3(0, -7, 0);
            SigilContainer.SetLayerRecursively(GameConstants.DIALOG_LAYER);

            GameObject lineObj = bundle.CreateObject("WrapUp_SeparationLine_yellow");
            CurrentHideoutUnderline.AddChild(lineObj);
            lineObj.transform.localPosition = new Vector3(0, 0, -1);
            // The two lines use the same sprite. The sprite scale makes them 20 or 40 wide to fit
            // their containers.
            lineObj.GetComponent<tk2dSprite>().scale = new Vector3(20, 3, 1);
            lineObj.layer = GameConstants.DIALOG_LAYER;

            GameObject line2Obj = bundle.CreateObject("WrapUp_SeparationLine_yellow");
            TotalSigilDividerLine.AddChild(line2Obj);
            line2Obj.transform.localPosition = new Vector3(0, 0, -1);
            line2Obj.GetComponent<tk2dSprite>().scale = new Vector3(40, 3, 1);
            line2Obj.layer = GameConstants.DIALOG_LAYER;

            if (bundle.HasObject("key"))
            {
                GameObject keyObj = bundle.CreateObject("key");

                NextMapButton.AddChild(keyObj);
                keyObj.transform.localPosition = new Vector3(85f, 0, -10);
                NextMapButton.SetLayerRecursively(GameConstants.DIALOG_LAYER);
            }
        }
        else
        {
            bundle.Eject();
        }
    }

    public void OnTransactionComplete()
    {
        // Shows the button row. Does nothing if ButtonContainer is unset or already destroyed.
        if (ButtonContainer != null)
        {
            ButtonContainer.SetActive(true);
        }

    }

    private void OnOkayClicked()
    {
        // Close and the scene switch run inside the loading screen callback, so they happen behind
        // it.
        ServiceLocator.LoadingScreen.BeginShow(() =>
        {                    
            Close();
            ServiceLocator.SceneManager.showScene("WorldMapScene");
        });
    }

    private void OnEnlistClicked()
    {
        ServiceLocator.LoadingScreen.BeginShow(() =>
        {
            Close();
            ServiceLocator.SceneManager.showScene("WorldMapScene");
            // The shop opens on its "Heroes" page after the world map scene switch is requested.
            ShopPopup.Open("Heroes");                
        });
        
    }

    private void OnNextDungeonClicked()
    {
        // Allow interaction with the UI while the transition is playing
        EasyTouch.SetEnabled(true);

        // Force best dungeon when it's a bounty event, otherwise go as a choice
        string mapName = GameState.Player.CurrentEvents[EventID].ExtraData["currentMission"].ToString();
        // This popup is the caller for a resource purchase, and Close is what runs on leaving.
        // After a purchase, the resource popup sends OnOORSuccess back, which runs this click
        // again.
        EnterEventMission(GameState.Player.PrimaryEvent, mapName, gameObject, "OnOORSuccess", Close);
    }

    /// <summary>
    /// Enters the event's linked mission's one map: its Consumes are spent, or the first one
    /// short is offered (a purchase sends retryMessage to caller). The event's page enters its
    /// map the same way.
    /// </summary>
    public static void EnterEventMission(EventsComponent ec, string mapName, GameObject caller, string retryMessage, Action leave)
    {
        // requestedScenario stays null, and the method returns without doing anything, unless
        // mapName is the event's linked mission, the type is guild, rampage, horde or bounty, and
        // that mission has exactly one map.
        string requestedScenario = null;
        bool goodToGo = false;

        List<MapComponent> mapComps = GameState.Player.GetMapsForMission(mapName);

        string eventType = ec.EventType;

        if (mapName == ec.LinkedMission){
            if (ec.EventType == "guild" || ec.EventType == "rampage" || ec.EventType == "horde" || ec.EventType == "bounty"){
                if (mapComps.Count == 1){
                    requestedScenario = mapComps[0].MapName;
                    // The scenario is stored in cross-scene state before any resource check, so it
                    // stays set even when a shortfall stops entry.
                    GameState.CrossSceneState.ScenarioRequested = requestedScenario;
                    goodToGo = true;
                }
            }
        }

        if (requestedScenario == null)
        {
            return;
        }

        GameObject dungeonGameObject = ServiceLocator.EntityTemplates.getEntityTemplateByName(requestedScenario, false);
        MapComponent dungeonMapComponent = dungeonGameObject.GetComponent<MapComponent>();
        // If Consumes is null or has no "Consumes" set, nothing is spent and entry goes ahead.
        RequirementCollection consumes = dungeonMapComponent.Consumes;

        if (consumes != null)
        {
            RequirementSet consumeSet = consumes.GetRequirementSetByName("Consumes");
            if (consumeSet != null)
            {
                for (int j = 0; j < consumeSet.Requirements.Length; j++)
                {
                    // Counter names go through ConvertSpecialResource here and again when
                    // deducting, so the check and the deduction use the same resource.
                    string consumedResourceName = ServiceLocator.EntityTemplates.ConvertSpecialResource(consumeSet.Requirements[j].CounterName);
                    double numberToConsume = consumeSet.Requirements[j].Value;


                    // Every requirement is checked first and deducted below only once all pass. The
                    // first shortfall opens the out-of-resource popup instead.
                    if (GameState.Player.GetResourceValue(consumedResourceName) >= numberToConsume)
                    {
                        //success
                    }
                    else
                    {
                        goodToGo = false;
                        // The popup asks for the shortfall, truncated to int. Example: need 3, own
                        // 1, so it asks for 2. Later requirements are not checked.
                        OutOfResourcePopupBehavior resPopup = OutOfResourcePopupBehavior.Open(consumedResourceName,
                            (int)(numberToConsume - GameState.Player.GetResourceValue(consumedResourceName)));
                        resPopup.OnCloseTarget = caller;
                        resPopup.OnClosePurchaseSuccessfulMessageName = retryMessage;
                        resPopup.OnClosePurchaseDidNothingMessageName = "OnOORFail";
                        resPopup.transform.localPosition = new Vector3(resPopup.transform.localPosition.x,
                            resPopup.transform.localPosition.y, -1800);
                        break;
                    }
                }
                // Because goodToGo is in the loop condition, resources are deducted only when
                // every requirement passed. Each amount is granted as a negative value.
                for (int j = 0; goodToGo && j < consumeSet.Requirements.Length; j++)
                {
                    GameState.Player.GrantResource(ServiceLocator.EntityTemplates.ConvertSpecialResource(consumeSet.Requirements[j].CounterName), -1 * consumeSet.Requirements[j].Value);
                }
            }
        }

        if (goodToGo)
        {
            // leave runs first in the loading screen callback. Bounty events, and events with the
            // "bounties" subtype, go to CryptScene; all others go to DungeonExplorerScene.
            ServiceLocator.LoadingScreen.BeginShow(() =>
            {
                leave();
                // Perform this at the end of the transition, so it happens behind the scenes
                if(eventType == "bounty" || ec.EventSubType == "bounties"){
                    ServiceLocator.SceneManager.showScene("CryptScene");
                }else{
                    ServiceLocator.SceneManager.showScene("DungeonExplorerScene");
                }
                
            });
        }
    }

    protected void OnOORSuccess()
    {
        // The purchase is counted before the click runs again.
        ServiceLocator.Stats.Count("Event.horde.BuyKey", "EventPopup");
        // After a purchase the whole click is replayed, so the requirements are checked again and
        // consumed once all pass.
        OnNextDungeonClicked();
    }

    protected void OnOORFail()
    {
        GameLog.debug("failed OOR");
    }

    public static BountyEndSequence Open(string mapName, string eventID, int resourceCount, GameObject caller, string callback)
    {
        // The fields are set before OpenPopup because Start reads EventID, MapName and
        // TotalSigilCount.
        GameObject popupObject = ServiceLocator.ResourceCache.Create("BountyEndSequence");
        BountyEndSequence popup = popupObject.GetComponent<BountyEndSequence>();
        popup.EventID = eventID;
        popup.MapName = mapName;
        popup.TotalSigilCount = resourceCount;

        EventsComponent ec = GameState.Player.PrimaryEvent == null ? null : GameState.Player.PrimaryEvent.GetComponent<EventsComponent>();

        //if this is a guild event do stuff
        if (GameState.Player.Guild != null && ec != null && ec.EventType != null && ec.EventType == "guild")
        {
            // The guild total comes from LBCurrency under the event currency id and is truncated
            // to int.
            double guildResourceCount = GameState.Player.Guild.LBCurrency[ec.EventCurrencyId];
            popup.TotalGuildSigilCount = (int)guildResourceCount;
        }

        popup.Caller = caller;
        popup.Callback = callback;

        ServiceLocator.Popups.OpenPopup(popup);
        return popup;
    }

    public override void HandleEscapeIntent()
    {
        Close();
    }

    /// <summary>
    /// Left empty so no extra show logic runs when the popup manager shows this popup.
    /// </summary>
    public override void Show()
    {
    }

    public void Sync()
    {
        string entryKey = ec.EntryKey;
        // A positive count of ec.EntryKey shows the number available. Zero or less shows the time
        // to the next tick, which is in milliseconds and divided by 1000 for FormatTime. For
        // example, 90000 becomes 90 seconds.
        double availableEntries = GameState.Player.GetResourceValue(entryKey);
        if (availableEntries > 0)
        {
            AvailableText.GetComponent<tk2dTextMesh>().text = availableEntries.ToString();
            AvailableText.GetComponent<tk2dTextMesh>().Commit();
            NextKeyContainer.SetActive(false);
            AvailableContainer.SetActive(true);
        }
        else
        {
            AvailableContainer.SetActive(false);
            NextKeyContainer.SetActive(true);
             int tickTime = GameState.Player.GetTimeUntilNextTick(entryKey);
            NextKeyTime.GetComponent<tk2dTextMesh>().text = Util.FormatTime(Convert.ToDouble(tickTime) / 1000d);
            NextKeyTime.GetComponent<tk2dTextMesh>().Commit();
        }

        CheckEventEnd();
    }

    protected void CheckEventEnd()
    {
        // The event counts as over when it has no timer or TimeLeft is 0 or less. Then the enlist
        // and next-map buttons and the time texts hide, and the event-over text shows. Nothing
        // here shows them again.
        if (ServiceLocator.TimerManager.TimerForEvent(EventID) != null && ServiceLocator.TimerManager.TimerForEvent(EventID).TimeLeft > 0)
        {
            TimeLeftText.GetComponent<tk2dTextMesh>().text = Util.FormatTime(ServiceLocator.TimerManager.TimerForEvent(EventID).TimeLeft);
            TimeLeftText.GetComponent<tk2dTextMesh>().Commit();
        }
        else
        {
            EnlistButton.SetActive(false);
            NextMapButton.SetActive(false);
            EndsInText.SetActive(false);
            TimeLeftText.SetActive(false);
            EventOverText.SetActive(true);   
        }
    }

    void Update()
    {
        // Sync runs at most once every 0.5 seconds of game time.
        if (Time.time - lastUpdate > 0.5f)
        {
            lastUpdate = Time.time;
            Sync();
        }
    }

    public override void CleanUp()
    {
        // The bundle is ejected before destroying, but only if Start created it.
        if (EventPromoBundle != null)
            EventPromoBundle.Eject();
        Destroy(this.gameObject);
    }

    public override string PopupName
    {
        get { return "BountyEndSequence"; }
    }

    public override bool ShowHUD
    {
        get
        {
            // Whether the HUD shows depends on the scene that is active when it is asked.
            return ServiceLocator.SceneManager.getActiveScene().HUDEnabled;
        }
    }

}
