/*
 * Drives the event features end to end through a GameHarness and checks both the client's
 * GameState and the harness server's store. Each test first calls Boot, which makes the next new
 * account a seeded one with the test's JSON overrides merged in and returns only once live events
 * have loaded. Tests then open popups, tap buttons and poll frames with RunUntil until a condition
 * holds. An extra Engine.Frame before a label is read gives the popup one more frame. ServerPlayer
 * reads the record saved for the signed-in user, so an assertion can tell a client-side change
 * from one the server kept.
 */
using System.Collections.Generic;
using GameServer;
using UnityEngine;
using Xunit;

public class EventTests
{
    /// <summary>
    /// Boots a new device whose new account is the seeded event runner (model@example.com), changed
    /// by the given player data (and deck data), and runs until the live events are in.
    /// </summary>
    private static GameHarness Boot(Dictionary<string, object> player, Dictionary<string, object> deck = null)
    {
        GameHarness game = new GameHarness();
        // The stored seed account is the base every test starts from, and player and deck
        // overrides are merged into its own subtrees.
        Dictionary<string, object> account = (Dictionary<string, object>)Store.Copy(game.Server.Store.Accounts["umodel"]);
        // A null override is treated as an empty dictionary, so Boot(null) boots the seed account
        // unchanged.
        Store.Merge(account.GetSubtree("player"), player ?? new Dictionary<string, object>());
        Store.Merge(account.GetSubtree("deck"), deck ?? new Dictionary<string, object>());
        // The seed must be set before Boot, because Boot creates the new device's account from it.
        game.Server.Store.Seed["newAccount"] = account;
        game.Boot();
        // Tests index CurrentEvents by id right away, so Boot waits until at least one event has
        // arrived.
        game.RunUntil(() => GameState.Player.CurrentEvents.Count > 0);
        return game;
    }

    /// <summary>
    /// Parses a test's inline JSON into the dictionary shape that Boot merges; the JSON must be an
    /// object for the cast to hold.
    /// </summary>
    private static Dictionary<string, object> Player(string json)
    {
        return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
    }

    /// <summary>
    /// Reads the player record the server stored for the currently signed-in platform user, not the
    /// client's copy.
    /// </summary>
    private static Dictionary<string, object> ServerPlayer(GameHarness game)
    {
        return game.Server.Store.Accounts.GetSubtree(GameState.Authentication.PlatformUserId).GetSubtree("player");
    }

    private static string Text(GameObject go)
    {
        return go.GetComponent<tk2dTextMesh>().text;
    }

    /// <summary>
    /// Opens the events popup on one event. It waits until either the PvP tab or the Horde tab is
    /// active, because which tab an event uses depends on the event. It then runs one more frame
    /// before the caller reads the tab's labels.
    /// </summary>
    private static EventsPopup OpenEvent(GameHarness game, string eventId)
    {
        EventsPopup popup = EventsPopup.Open(eventId);
        game.RunUntil(() => popup.PvPTab.gameObject.activeSelf || popup.HordeTab.gameObject.activeSelf);
        Engine.Frame();
        return popup;
    }

    /// <summary>
    /// For e_events_pvp1, these lookups show where a total falls among the tiers. A total of 180
    /// sits between the 100 and 250 tiers. A total sitting exactly on 250 counts that tier as
    /// reached, so the next threshold is 500. Totals below the first tier have a previous threshold
    /// of 0. Past the last tier there is no next reward.
    /// </summary>
    [Fact]
    public void ThresholdLookupsFindTheNextAndPreviousTierAndTheTiersCrossed()
    {
        using (GameHarness game = Boot(null))
        {
            EventStreakBonusManager bonus = ServiceLocator.EventStreakBonusManager;

            Assert.Equal("e_9200_havenhuman_rog_r1_1", bonus.GetNextReward("e_events_pvp1", 180).EntityTemplateId);
            Assert.Equal(250, bonus.GetNextThreshold("e_events_pvp1", 180));
            Assert.Equal(500, bonus.GetNextThreshold("e_events_pvp1", 250));
            Assert.Null(bonus.GetNextReward("e_events_pvp1", 1000));
            Assert.Equal(100, bonus.GetPreviousThreshold("e_events_pvp1", 180));
            Assert.Equal(0, bonus.GetPreviousThreshold("e_events_pvp1", 99));

            // Three grants come back for the range 100 to 500. The first is the 250 tier's hero,
            // so the 100 tier the range starts on is not paid again.
            List<Grant> crossed = bonus.GetStreakRewards("e_events_pvp1", 100, 500);
            Assert.Equal(new[] { "e_9200_havenhuman_rog_r1_1", "e_resource_premiumgem", "e_resource_pvp1_key" },
                crossed.ConvertAll(g => g.EntityTemplateId).ToArray());
        }
    }

    [Fact]
    public void AnEventTabShowsItsStatusAndNextPrizeAndListsTheTiersWithTheReachedOnesDimmed()
    {
        using (GameHarness game = Boot(null))
        {
            // With the seeded total of 180, the tab shows progress from tier 100 toward tier 250.
            PvPInfoTab tab = OpenEvent(game, "e_events_pvp1").PvPTab;

            Assert.Equal("180", Text(tab.CurrentCurrencyAmount));
            Assert.Equal("250", Text(tab.NextThresholdValue));
            // The bar fill is the share of the current span: (180 - 100) / (250 - 100) = 80 / 150.
            Assert.Equal(80f / 150f, tab.RewardBarFill.ClipRect.width, 3);
            Assert.Equal("2", Text(tab.AvailableText));
            // With keys in hand, the go button is wired to enter the event, not to offer a key.
            Assert.Equal("OnEnterClicked", tab.GoButton.GetComponent<tk2dButton>().messageName);
            Assert.True(tab.EnlistButton.activeSelf);
            // Opening the event also shows its rules popup.
            Assert.NotNull(ServiceLocator.Popups.GetShownPopup<EventRulesPopup>());

            // Tapping the prize area lists every tier of the event.
            tab.PrizeContainer.GetComponent<tk2dButton>().Tap();
            game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<EventThresholdRewardsPopup>() != null);
            Engine.Frame();
            List<GameObject> items = ServiceLocator.Popups.GetShownPopup<EventThresholdRewardsPopup>().RewardItems;
            Assert.Equal(5, items.Count);
            Assert.Equal("100", Text(items[0].GetComponent<ThresholdRewardItem>().ThresholdNumber));
            // Alpha 0.5 marks a reached tier: 180 reaches the 100 tier (index 0) but not the 250
            // tier (index 1).
            Assert.Equal(0.5f, items[0].GetComponent<ThresholdRewardItem>().PrizeName.GetComponent<tk2dTextMesh>().color.a);
            Assert.Equal(1f, items[1].GetComponent<ThresholdRewardItem>().PrizeName.GetComponent<tk2dTextMesh>().color.a);
        }
    }

    /// <summary>
    /// The Horde event starts with zero keys, and its key ticker is seeded to start at the current
    /// time.
    /// </summary>
    [Fact]
    public void WithoutKeysTheTabCountsToTheNextKeyAndOffersOneAndAnEndedEventHidesItsButtons()
    {
        // Starting the ticker at the current time makes the countdown read in minutes when it is
        // checked.
        string now = PlayerState.NowMs().ToString();
        using (GameHarness game = Boot(Player("{\"resources\": {\"e_resource_horde_key\": 0}, \"tickers\": {\"e_resource_horde_key\": {\"start\": " + now + "}}}")))
        {
            EventsPopup horde = OpenEvent(game, "e_events_horde1");
            Assert.True(horde.HordeTab.NextKeyContainer.activeSelf);
            Assert.Equal("59m", Text(horde.HordeTab.NextKeyTime));
            // With no key, the go button offers the missing key instead of entering.
            horde.HordeTab.GoButton.GetComponent<tk2dButton>().Tap();
            Engine.Frame();
            Assert.Equal("e_resource_horde_key", ServiceLocator.Popups.GetShownPopup<OutOfResourcePopupBehavior>().ResourceRequired);
            // The offer is closed so that the ended event's popup is the only one shown next.
            ServiceLocator.Popups.CloseAllPopups();

            // e_events_pvp0 is a seeded event that has already ended, so its time label reads the
            // ended text and its enlist and info buttons are hidden.
            PvPInfoTab ended = OpenEvent(game, "e_events_pvp0").PvPTab;
            Assert.Equal(HB.Loc("motd_ended"), Text(ended.TimeLeft));
            Assert.Equal(HB.Loc("event_ended_text", "Events"), Text(ended.NextKeyText));
            Assert.False(ended.EnlistButton.activeSelf);
            Assert.False(ended.InfoButton.activeSelf);
        }
    }

    /// <summary>
    /// BountyEndSequence.Open is given a total of 120 sigils for the bounty event. The sigils shown
    /// are the gain since the last claim: 120 - 80 means the seed's claimed level is 40. Tiers
    /// crossed from 40 to 120 pay gems and a card, and both are saved on the server. Opening again
    /// with the same 120 shows 0 gained and pays nothing, and the bench still holds the single
    /// card.
    /// </summary>
    [Fact]
    public void TheBountyWrapUpGrantsTheTiersCrossedSinceTheLastClaimOnceAndOffersAKeyForTheNextMap()
    {
        using (GameHarness game = Boot(null))
        {
            BountyEndSequence wrapUp = BountyEndSequence.Open("e_map_bounty1_1", "e_events_bounty1", 120, null, null);
            // currentMission appearing in the event's extra data is what the wrap-up's server save
            // is waited on by.
            game.RunUntil(() => GameState.Player.CurrentEvents["e_events_bounty1"].ExtraData.ContainsKey("currentMission"));

            Assert.Equal("80", Text(wrapUp.SigilText));
            Assert.Equal(110, GameState.Player.GetResourceValue("e_resource_premiumgem"));
            string card = GameState.Deck.Bench[0].GetEntityId();
            Dictionary<string, object> server = ServerPlayer(game);
            Assert.Equal(110.0, server.GetSubtree("resources")["e_resource_premiumgem"]);
            Assert.Contains(game.Server.Store.Accounts.GetSubtree(GameState.Authentication.PlatformUserId).GetSubtree("deck")["cards"] as List<object>,
                c => ((Dictionary<string, object>)c)["entityId"] as string == card);
            // The new streak level is saved, so a later wrap-up measures its gain from 120.
            Assert.Equal(120, server.GetSubtree("events").GetSubtree("e_events_bounty1").GetSubtree("extraData")["streakLevel"]);
            // Going on to the next map without a bounty key brings up the key offer first.
            wrapUp.SendMessage("OnNextDungeonClicked");
            OutOfResourcePopupBehavior noKey = ServiceLocator.Popups.GetShownPopup<OutOfResourcePopupBehavior>();
            Assert.Equal("e_resource_bounty1_key", noKey.ResourceRequired);
            Engine.Frame();
            // Accepting the offer buys a key and enters the map straight away, so the bought key
            // is already spent when the map loads.
            noKey.SendMessage("OnOkClicked");
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "CryptScene" && GameState.Player.CurrentMap != null);
            Assert.Equal("e_map_bounty1_1", GameState.Player.CurrentMap.MapName);
            Assert.Equal(0, GameState.Player.GetResourceValue("e_resource_bounty1_key"));

            // The same total again: nothing has been gained since the claim just made.
            BountyEndSequence again = BountyEndSequence.Open("e_map_bounty1_1", "e_events_bounty1", 120, null, null);
            Engine.Frame();
            Assert.Equal("0", Text(again.SigilText));
            Assert.False(again.RewardsText.activeSelf);
            Assert.Single(GameState.Deck.Bench);
        }
    }

    /// <summary>
    /// This test plays a bounty map by tapping through it. The event heroes are placed in the first
    /// two squad slots through Boot's deck overrides. The account starts with exactly one bounty
    /// key.
    /// </summary>
    [Fact]
    public void TheBountyEventsGoSpendsAKeyAndItsMapsEndShowsTheWrapUpWithTheSigilsItsChestPaid()
    {
        // The cards and squad slots are deck data, so they go into the deck subtree rather than
        // the player subtree.
        Dictionary<string, object> eventHeroInSquad = Player("{\"cards\": [{\"template_name\": \"e_9100_havenhuman_cmd_h1_1\", \"entityId\": \"er_cmd\", \"persistentData\": {\"LevelUp\": {\"currentLevel\": 8}}}, " +
            "{\"template_name\": \"e_9200_havenhuman_rog_r1_1\", \"entityId\": \"er_rog\", \"persistentData\": {\"LevelUp\": {\"currentLevel\": 4}}}], \"squad\": {\"slots\": {\"er_cmd\": 0, \"er_rog\": 1}}}");
        using (GameHarness game = Boot(Player("{\"resources\": {\"e_resource_bounty1_key\": 1}}"), eventHeroInSquad))
        {
            Tap(game, "TownScene/TownElements/WorldMapButton");
            Tap(game, "WorldMapScene/e_events_bounty1");
            game.RunUntil(() => GameObject.Find("EventsPopup/HordeTab/GoButton") != null);
            Engine.Frame();
            Tap(game, "EventsPopup/HordeTab/GoButton");
            Tap(game, "CryptScene/MapRoot/Node1_0");
            // Entering the first node has already spent the only key on the server.
            Assert.Equal(0.0, ServerPlayer(game).GetSubtree("resources")["e_resource_bounty1_key"]);
            // The battle is waited on until the OK popup's title reads Victory.
            game.RunUntil(() => GameObject.Find("OKPopup/TitleText") != null && Text(GameObject.Find("OKPopup/TitleText")) == "Victory!", 120);
            Tap(game, "OKPopup/OkButton");
            Tap(game, "CryptScene/MapRoot/Node2_0");
            Assert.Equal("CryptScene", ServiceLocator.SceneManager.ActiveScene);
            game.RunUntil(() => GameObject.Find("InstantTreasureOpenPopup/ItemNameText") != null);
            // Dismissing the chest popup lets the last node be tapped.
            GameObject.Find("InstantTreasureOpenPopup").SendMessage("OnNextClicked");
            Tap(game, "CryptScene/MapRoot/Node3_0");

            // Reaching the map's last node opens the wrap-up on its own.
            game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<BountyEndSequence>() != null);
            BountyEndSequence wrapUp = ServiceLocator.Popups.GetShownPopup<BountyEndSequence>();
            game.RunUntil(() => GameState.Player.CurrentEvents["e_events_bounty1"].ExtraData.ContainsKey("currentMission"));
            // The total of 165 gives a gain of 125 over the seed's claimed 40, and both the sigil
            // resource and the streak level are saved as 165.
            Assert.Equal("165", Text(wrapUp.TotalSigilText));
            Assert.Equal("125", Text(wrapUp.SigilText));
            Assert.Equal(165.0, ServerPlayer(game).GetSubtree("resources")["e_resource_bounty1_sigil"]);
            Assert.Equal(165, ServerPlayer(game).GetSubtree("events").GetSubtree("e_events_bounty1").GetSubtree("extraData")["streakLevel"]);
        }
    }

    /// <summary>
    /// The account's bounty key ticker is seeded to start at the current time, and no key is seeded
    /// in, so the go button must offer one.
    /// </summary>
    [Fact]
    public void TheBountyEventsRulesShowItsPrizeHeroAndItsGoWithoutAKeyOffersOneWhosePurchaseEntersTheMap()
    {
        string now = PlayerState.NowMs().ToString();
        using (GameHarness game = Boot(Player("{\"tickers\": {\"e_resource_bounty1_key\": {\"start\": " + now + "}}}")))
        {
            EventsPopup bounty = OpenEvent(game, "e_events_bounty1");
            Assert.Equal("59m", Text(bounty.HordeTab.NextKeyTime));
            // Tapping the event logo opens the rules popup, which shows the prize hero with
            // quantity x1.
            Tap(game, "EventsPopup/HordeTab/MainLogo");
            game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<EventRulesPopup>() != null);
            Engine.Frame();
            Assert.Equal("x1", Text(ServiceLocator.Popups.GetShownPopup<EventRulesPopup>().HeroChicletQuantity1));
            ServiceLocator.Popups.GetShownPopup<EventRulesPopup>().Close();
            bounty.HordeTab.GoButton.GetComponent<tk2dButton>().Tap();
            Engine.Frame();
            OutOfResourcePopupBehavior offer = ServiceLocator.Popups.GetShownPopup<OutOfResourcePopupBehavior>();
            Assert.Equal("e_resource_bounty1_key", offer.ResourceRequired);
            offer.SendMessage("OnOkClicked");
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "CryptScene" && GameState.Player.CurrentMap != null);
            Assert.Equal("e_map_bounty1_1", GameState.Player.CurrentMap.MapName);
            // The bought key is spent on entering the map.
            Assert.Equal(0.0, ServerPlayer(game).GetSubtree("resources")["e_resource_bounty1_key"]);
            // The seed holds 100 gems (the title test reaches 125 after a 25-gem reward), so 80
            // here means the key cost 20 gems.
            Assert.Equal(80.0, ServerPlayer(game).GetSubtree("resources")["e_resource_premiumgem"]);
        }
    }

    /// <summary>
    /// Waits for the object at a scene path and then taps its button. GameObject.Find only finds
    /// active objects, so this also waits for the object to be shown.
    /// </summary>
    private static void Tap(GameHarness game, string path)
    {
        game.RunUntil(() => GameObject.Find(path) != null);
        GameObject.Find(path).GetComponent<tk2dButton>().Tap();
    }

    /// <summary>
    /// Title 3's reward is shown as 25 Gems and is granted once the server records
    /// title_3_collected, bringing gems from 100 to 125. Opening title 3 again, then title 4,
    /// leaves both the client count and the server count at 125.
    /// </summary>
    [Fact]
    public void TitleUpShowsAndGrantsAReachedTitlesRewardOnce()
    {
        using (GameHarness game = Boot(null))
        {
            TitleUpPopup popup = TitleUpPopup.Open(3);
            Assert.Equal("Gems", popup.RewardsText.text);
            Assert.Equal("25", popup.NumRewardsText.text);
            game.RunUntil(() => ServerPlayer(game).GetSubtree("history").ContainsKey("title_3_collected"));
            Assert.Equal(125.0, ServerPlayer(game).GetSubtree("resources")["e_resource_premiumgem"]);

            TitleUpPopup.Open(3);
            TitleUpPopup.Open(4);
            game.RunUntil(() => GameState.Player.GetResourceValue("e_resource_premiumgem") == 125);
            Assert.Equal(125.0, ServerPlayer(game).GetSubtree("resources")["e_resource_premiumgem"]);
        }
    }

    [Fact]
    public void ThePrizeListDimsOnlyTheTiersTheTotalReachesAndWithThemTheirEventBundledIcons()
    {
        // 499.6 valor is just short of the 500 tier, so the total must not be rounded up when
        // tiers are marked.
        using (GameHarness game = Boot(Player("{\"resources\": {\"e_resource_pvp1_valor\": 499.6}}")))
        {
            OpenEvent(game, "e_events_pvp1").PvPTab.PrizeContainer.GetComponent<tk2dButton>().Tap();
            game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<EventThresholdRewardsPopup>() != null);
            Engine.Frame();
            List<GameObject> items = ServiceLocator.Popups.GetShownPopup<EventThresholdRewardsPopup>().RewardItems;
            // At 499.6 the 250 tier (index 1) is dimmed but the next item (index 2) is not.
            Assert.Equal(0.5f, items[1].GetComponent<ThresholdRewardItem>().PrizeName.GetComponent<tk2dTextMesh>().color.a);
            Assert.Equal(1f, items[2].GetComponent<ThresholdRewardItem>().PrizeName.GetComponent<tk2dTextMesh>().color.a);
            ServiceLocator.Popups.CloseAllPopups();

            // Adding 0.4 brings the total to exactly 500, which reaches the 500 tier.
            GameState.Player.GrantResource("e_resource_pvp1_valor", 0.4);
            OpenEvent(game, "e_events_pvp1").PvPTab.PrizeContainer.GetComponent<tk2dButton>().Tap();
            game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<EventThresholdRewardsPopup>() != null);
            Engine.Frame();
            // The key prize at index 3 is dimmed once 500 is reached. The sprite under its icon is
            // dimmed with it, not just the name label.
            ThresholdRewardItem keys = ServiceLocator.Popups.GetShownPopup<EventThresholdRewardsPopup>().RewardItems[3].GetComponent<ThresholdRewardItem>();
            Assert.Equal("Arena Key x2", Text(keys.PrizeName));
            Assert.Equal(0.5f, keys.PrizeName.GetComponent<tk2dTextMesh>().color.a);
            Assert.Equal(0.5f, keys.PrizeIcon.transform.GetChild(0).GetComponent<tk2dSprite>().color.a);
        }
    }

    [Fact]
    public void TheQuestBoardsRenownMeterFillsFromTheStartOfTheCurrentLevel()
    {
        // Greenvale's level 2 runs from 30 to 90 renown: 45 is a quarter of the way.
        using (GameHarness game = Boot(Player("{\"resources\": {\"e_resource_renown_greenvale\": 45}}")))
        {
            // The renown meter is on the quest board, reached through the tavern.
            Tap(game, "TownScene/TownElements/TavernButton");
            Tap(game, "QuestTavernPopup/BoardButton");
            game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<AvailableQuestsPopup>() != null);

            AvailableQuestsPopup board = ServiceLocator.Popups.GetShownPopup<AvailableQuestsPopup>();
            // The label shows the raw total, while the meter fills by the offset within the level:
            // (45 - 30) / (90 - 30) = 15 / 60 = 0.25.
            Assert.Equal("45", Text(board.NextTierValue.gameObject));
            Assert.Equal(0.25f, board.RegionRenownMeter.ClipRect.width, 3);
        }
    }
}
