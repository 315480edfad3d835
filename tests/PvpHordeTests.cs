/*
 * Drives the game through a GameHarness to check player-versus-player fights, the battle inbox,
 * horde event runs and walks across dungeon maps. Each test boots its own harness through Boot, or
 * boots one directly, which seeds the account the server creates. It then acts through SendMessage
 * or button taps and waits on game state with RunUntil. Results are checked both on the client
 * (GameState, scene objects, text meshes) and in the fake server's store (Held, FindByScreenName).
 * The private helpers at the end wrap the repeated steps: finding an opponent, winning the first
 * horde wave, opening the inbox, and reading text or held resources.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PvpHordeTests
{
    [Fact]
    public void MapPvpShowsBothSidesFleeLeavesAndAFoughtBattleIsSettled()
    {
        using (GameHarness game = Boot("{}"))
        {
            // FindOpponent starts a map fight search and returns the pre-fight screen once it
            // exists, so the opponent's stakes and squad are already filled in when read.
            PreMapPvpCombatSceneElementsBehavior screen = FindOpponent<PreMapPvpCombatSceneElementsBehavior>(game, PvpManager.FIGHT_MAP);
            PvpPlayerData opponent = ServiceLocator.PvpManager.currentOpponent;
            Assert.Equal(opponent.ScreenName, Text(screen.OppName));
            Assert.Equal(GameState.Authentication.ScreenName, Text(screen.MyName));
            Assert.Equal(opponent.battleStakes["xpReward"].ToString(), Text(screen.XPRewardNum));
            Assert.Equal(opponent.battleStakes["goldReward"].ToString(), Text(screen.CoinRewardNum));
            // Child 0 of each container is expected to be the commander's chicklet, for both the
            // player's own squad and the opponent's.
            Assert.Equal(GameState.Deck.Squad.Commander, screen.PlayerContainer.transform.GetChild(0).GetComponent<HeroChickletButton>().Card);
            Assert.Equal(opponent.Squad.Commander, screen.OpponentContainer.transform.GetChild(0).GetComponent<HeroChickletButton>().Card);

            // Fleeing must take the player back to the dungeon without creating a battle record,
            // so the server's pvpBattles section stays empty.
            screen.SendMessage("OnFleeClicked");
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "DungeonExplorerScene");
            Assert.Empty(game.Server.Store.Section("pvpBattles"));

            // A second opponent is found because fleeing left the first search's screen.
            screen = FindOpponent<PreMapPvpCombatSceneElementsBehavior>(game, PvpManager.FIGHT_MAP);
            Dictionary<string, object> defender = game.Server.Store.FindByScreenName(ServiceLocator.PvpManager.currentOpponent.ScreenName);
            // The defender's message count is taken before the fight so the wait below reacts only
            // to a new message. Inbox returns an empty list when the account has no inbox yet, so
            // a fresh defender starts from 0.
            int messages = Inbox(defender).Count;
            screen.SendMessage("OnBattleClicked");
            // Settling a fought battle is proven by a message landing in the defender's inbox. The
            // 600 passed to RunUntil gives the whole fight room to play out.
            game.RunUntil(() => Inbox(defender).Count > messages, 600);
            // Once the count has grown, the test expects the new message at index 0, sent under
            // the attacker's screen name.
            Assert.Equal(GameState.Authentication.ScreenName, ((Dictionary<string, object>)Inbox(defender)[0])["senderScreenName"]);
        }
    }

    [Fact]
    public void AWonMapPvpPaysTheShownXPStakeToEachHeroAndTheServerKeepsIt()
    {
        using (GameHarness game = Boot("{}"))
        {
            PreMapPvpCombatSceneElementsBehavior screen = FindOpponent<PreMapPvpCombatSceneElementsBehavior>(game, PvpManager.FIGHT_MAP);
            // The stake is read from the screen before the fight so the reward popup can be
            // compared with what the player was shown.
            string stake = Text(screen.XPRewardNum);
            screen.SendMessage("OnBattleClicked");
            BattleScene battle = GameState.CrossSceneState.CurrentBattleScene;
            game.RunUntil(() => battle.AbilityBarLeft.gameObject.activeSelf);
            // Setting every foe's DamageTaken to its DerivedMaxHp ends the fight in a win once the
            // ability bar shows it is running.
            foreach (Slot foe in battle.FoeTeam.Squad.Slots)
            {
                foe.DamageTaken = foe.DerivedMaxHp;
            }
            game.RunUntil(() => GameObject.Find("OKPopup") != null, 120);
            // Running two more seconds after the popup appears lets its body text and the XP grant
            // finish before they are read.
            Engine.Run(2f);

            Assert.Contains("Captain Brannoc +" + stake + " XP", GameObject.Find("OKPopup").GetComponent<OKPopupBehavior>().BodyText.text);
            LevelUpComponent commander = GameState.Deck.Squad.Commander.GetComponent<LevelUpComponent>();
            // The commander counts as paid if it either gained a level or holds XP within its
            // level.
            Assert.True(commander.CurrentLevel > 1 || commander.XpInLevel > 0);
            Dictionary<string, object> account = game.Server.Store.FindByScreenName(GameState.Authentication.ScreenName);
            // The server's copy of the commander is located in deck.cards by entityId
            // "starter_commander", then followed through persistentData.LevelUp. Its level and
            // in-level XP must match the client's.
            Dictionary<string, object> stored = ((List<object>)account.GetSubtree("deck")["cards"]).ConvertAll(c => (Dictionary<string, object>)c).Find(c => c["entityId"] as string == "starter_commander").GetSubtree("persistentData").GetSubtree("LevelUp");
            Assert.Equal(commander.CurrentLevel, Convert.ToInt32(stored["currentLevel"]));
            Assert.Equal(commander.XpInLevel, Convert.ToInt32(stored["xpInLevel"]));
        }
    }

    [Fact]
    public void EventPvpBoostSpendsTokensAndFightsOrWithTooFewOpensTheOutOfResourcePopup()
    {
        // The account starts with 3 mega battle tokens. The second boost below shows that one
        // boost costs all 3, so exactly one boost is affordable and the screen shows "1".
        using (GameHarness game = Boot("{\"player\": {\"resources\": {\"e_resource_mega_battle_token\": 3}}}"))
        {
            game.RunUntil(() => GameState.Player.CurrentPVPEvent != null);
            PreEventPvpCombatSceneElements screen = FindOpponent<PreEventPvpCombatSceneElements>(game, PvpManager.FIGHT_EVENT);
            Assert.Equal(ServiceLocator.PvpManager.currentOpponent.ScreenName, Text(screen.OppName));
            Assert.Equal("1", Text(screen.NumPacksAvailable));
            Assert.Equal(GameState.Deck.CommanderLevel, screen.CommSlotLevel.level);
            Assert.Equal(ServiceLocator.PvpManager.currentOpponent.ChampionLevel, screen.OppCommSlotLevel.level);

            screen.SendMessage("OnBoostClicked");
            // A battle id on PvpManager marks that the boosted fight has started.
            game.RunUntil(() => ServiceLocator.PvpManager.CurrentBattleId != null);
            // The pre-fight screen is destroyed once the fight starts. A destroyed Unity object
            // compares equal to null.
            Assert.True(screen == null);
            // After the boost the tokens read 0 both on the client and on the server.
            Assert.Equal(0, GameState.Player.GetResourceValue("e_resource_mega_battle_token"));
            Assert.Equal(0, Held(game, "e_resource_mega_battle_token"));

            screen = FindOpponent<PreEventPvpCombatSceneElements>(game, PvpManager.FIGHT_EVENT);
            screen.SendMessage("OnBoostClicked");
            // With 0 tokens left, a boost opens the out-of-resource popup instead of fighting.
            // AmountRequired of 3 is the boost's cost.
            game.RunUntil(() => Object.FindObjectOfType<OutOfResourcePopupBehavior>() != null);
            Assert.Equal(3, Object.FindObjectOfType<OutOfResourcePopupBehavior>().AmountRequired);
            Engine.Run(2f);
            // Two seconds later the pre-fight screen still exists, so the shortage popup does not
            // close it.
            Assert.True(screen != null);
        }
    }

    [Fact]
    public void EventPvpShowsMyEventCurrencyGroupedMyHeroesPastAnEmptySlotAndAFaintPromoBackground()
    {
        using (GameHarness game = Boot("{\"player\": {\"resources\": {\"e_resource_pvp1_valor\": 12345}}}"))
        {
            game.RunUntil(() => GameState.Player.CurrentPVPEvent != null);
            // The commander is placed in slot 0 and the cleric in slot 2, leaving slot 1 empty
            // before the screen is built.
            GameState.Deck.persistSquadConfiguration(GameState.Deck.Squad.SquadConfiguration, new Dictionary<string, int> { { "starter_commander", 0 }, { "starter_cleric", 2 } });
            PreEventPvpCombatSceneElements screen = FindOpponent<PreEventPvpCombatSceneElements>(game, PvpManager.FIGHT_EVENT);
            // 12345 valor is shown with a thousands separator as "12,345".
            Assert.Equal("12,345", Text(screen.MyEventCurrency));
            // The cleric is expected at display index 0 even though it sits in squad slot 2, while
            // the second slot root is hidden.
            Assert.Equal("Chicklet_ClericIcon", screen.MySlotClassSprites[0].SpriteName);
            Assert.False(screen.MySquadSlotRoots[1].activeSelf);
            Assert.True(screen.Background.transform.Find("events_pvp_promo_bg_swipe").GetComponent<tk2dSprite>().color.a < 1f);
        }
    }

    [Fact]
    public void InboxShowsADefeatWithItsHonorViewsTheAttackerAndRevengesWhileEnergyLasts()
    {
        // The seeded battle message has winningTeam equal to its sender's id, so the player lost
        // it, and its honorDelta is -5. Energy 1 with regen 0 allows exactly one revenge, and none
        // comes back during the test.
        using (GameHarness game = Boot("{\"player\": {\"resources\": {\"e_resource_pvp_energy\": 1, \"e_resource_pvp_energy_regen\": 0}}, \"inbox\": {\"messages\": [{\"messageId\": \"m1\", " +
            "\"type\": \"battle\", \"senderUserId\": \"urival1\", \"senderScreenName\": \"IronWarden\", \"championLevel\": 5, " +
            "\"args\": {\"battleId\": \"b1\", \"winningTeam\": \"urival1\", \"honorDelta\": -5, \"battleTimestamp\": 1700000000000}}]}}"))
        {
            // OpenInbox waits until the first entry is a battle entry before returning it.
            BattleInboxEntry entry = OpenInbox(game);
            Assert.True(entry.LoseBackgroundObject.activeSelf && !entry.WinBackgroundObject.activeSelf);
            Assert.Equal("-5", Text(entry.HonorTextObject));
            entry.SendMessage("OnViewClicked");
            game.RunUntil(() => Object.FindObjectOfType<OpponentSquadPopup>() != null);
            // The opponent popup lists one line per hero, each with its level and ending in a
            // newline.
            Assert.Equal("Commander Aldric Lvl 5\nRimeholm Knight Lvl 4\nRunewood Archer Lvl 4\n", Object.FindObjectOfType<OpponentSquadPopup>().SquadText.text);

            // The inbox is opened again each time because the earlier popup and scenes do not
            // carry over.
            OpenInbox(game).SendMessage("OnRevengeClicked");
            // Revenge starts a battle scene against the message's sender and spends the single
            // energy point on the server.
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "BattleScene" && ServiceLocator.PvpManager.currentOpponent != null);
            Assert.Equal("IronWarden", ServiceLocator.PvpManager.currentOpponent.ScreenName);
            Assert.Equal(0, Held(game, "e_resource_pvp_energy"));

            OpenInbox(game).SendMessage("OnRevengeClicked");
            // A single frame is enough for the out-of-energy popup to appear, so there is no
            // RunUntil here.
            Engine.Frame();
            Assert.Equal("e_resource_pvp_energy", Object.FindObjectOfType<OutOfResourcePopupBehavior>().ResourceRequired);
        }
    }

    [Fact]
    public void AHordeRunStartsWithTheTuningsManaAndGainsItEachTurn()
    {
        using (GameHarness game = Boot("{}"))
        {
            // The run's starting wave comes from the server's "e_events_horde1" data. The second
            // argument is null here.
            HordeState.StartRun("e_events_horde1", null);
            // Battle() returns null until the active scene is a BattleScene, and PlayerTeam may
            // still be unset on the first frames.
            game.RunUntil(() => Battle() != null && Battle().PlayerTeam != null);
            BattleScene battle = Battle();
            // The wait targets the initial mana plus one turn's gain, so it only passes once the
            // first turn's increment has been added to the starting amount.
            game.RunUntil(() => battle.GetMana(battle.PlayerTeam) == ServiceLocator.GameTuningManager.InitialRoundMana + ServiceLocator.GameTuningManager.ManaPerTurn);
            Assert.Equal(ServiceLocator.GameTuningManager.ManaPerTurn, battle.PlayerTeam.ManaInc);
        }
    }

    [Fact]
    public void AWonHordeWaveShowsItsLootOpensTheRestAreaWhoseChosenBoxShowsOnTheHudAndContinueStartsTheNextWave()
    {
        using (GameHarness game = Boot("{}"))
        {
            // WinFirstWave replaces wave 0 with one weak foe and returns the rest area once its
            // bonus boxes exist.
            HordeRestAreaPopup restArea = WinFirstWave(game);
            HordeState horde = GameState.Player.CurrentHorde;
            // "1 / 2" means one of the run's two waves is done.
            Assert.Equal("1 / 2", Text(ServiceLocator.HordeHUD.ProgressBarText));
            Assert.True(ServiceLocator.HordeHUD.CommonTreasureIcon.activeSelf);
            Assert.Equal("1", Battle().DungeonExplorerHUD.LootCountText.text);

            // Bonus box 2 is expected to grant "e_horde_bonus_magic", which then appears as the
            // only child of the HUD's buff panel.
            restArea.BonusItems[2].SendMessage("OnBoxClicked");
            game.RunUntil(() => ServiceLocator.HordeHUD.BuffPanel.transform.childCount == 1);
            Assert.Equal("e_horde_bonus_magic", ServiceLocator.HordeHUD.BuffPanel.transform.GetChild(0).GetComponent<HordeBonusItem>().BonusId);

            restArea.SendMessage("OnContinue");
            // Continue starts the next wave, and the progress text becomes "2 / 2".
            game.RunUntil(() => Text(ServiceLocator.HordeHUD.ProgressBarText) == "2 / 2");
            // CurrentWave counts from 0, so 1 is the second wave.
            Assert.Equal(1, horde.CurrentWave);
            Assert.Equal(15, GameState.Player.GetResourceValue("e_resource_horde1_currency"));
            Assert.Equal(1, GameState.Player.GetResourceValue("e_consumable_healing_potion"));
            // The client already holds 15 horde currency and 1 healing potion from the first wave.
            // The server copy is awaited separately because it catches up later.
            game.RunUntil(() => Held(game, "e_resource_horde1_currency") == 15 && Held(game, "e_consumable_healing_potion") == 1);
            Assert.Equal(GameState.Player.GetResourceValue("e_resource_premiumgem"), Held(game, "e_resource_premiumgem"));
        }
    }

    [Fact]
    public void MarksThatReachAPrizeShowItBeforeTheNextWaveAndTheRunsMarksRaiseTheEventTotal()
    {
        // The event total is seeded at 40. The run adds 15 marks from its first wave, so the total
        // awaited later is 40 + 15 = 55.
        using (GameHarness game = Boot("{\"player\": {\"events\": {\"e_events_horde1\": {\"extraData\": {\"totalCurrencyEarned\": 40}}}}}"))
        {
            // Coins are read before the run so the 300 gold prize can be checked as a difference.
            double coins = GameState.Player.GetResourceValue("e_resource_coin");
            HordeRestAreaPopup restArea = WinFirstWave(game);
            restArea.BonusItems[0].SendMessage("OnBoxClicked");
            restArea.SendMessage("OnContinue");
            // Crossing a prize threshold shows its reward popup before the next wave begins.
            game.RunUntil(() => ServiceLocator.Popups.GetShownPopup<OKPopupBehavior>() != null);
            Assert.Equal("300x Gold", ServiceLocator.Popups.GetShownPopup<OKPopupBehavior>().Body);
            Assert.Equal(coins + 300, GameState.Player.GetResourceValue("e_resource_coin"));
            Assert.Equal(coins + 300, Held(game, "e_resource_coin"));

            // The next wave only starts after the prize popup is dismissed.
            ServiceLocator.Popups.GetShownPopup<OKPopupBehavior>().SendMessage("OnOkClicked");
            game.RunUntil(() => Text(ServiceLocator.HordeHUD.ProgressBarText) == "2 / 2");
            // Leaving the run through the HUD's exit confirmation is what adds the run's marks to
            // the event total.
            ServiceLocator.HordeHUD.OnExitConfirm();
            game.RunUntil(() => Convert.ToInt32(GameState.Player.CurrentEvents["e_events_horde1"].ExtraData["totalCurrencyEarned"]) == 55);
            ServiceLocator.Popups.CloseAllPopups();
            EventsPopup tab = EventsPopup.Open("e_events_horde1");
            game.RunUntil(() => tab.HordeTab.gameObject.activeSelf);
            Assert.Equal("55", Text(tab.HordeTab.RightRewardHeaderValue));
            // The horde tab shows the raised total of 55 and 150 as its next objective.
            Assert.Equal("150", Text(tab.HordeTab.RightRewardObjectiveText));
        }
    }

    [Fact]
    public void ARevivedAndAHealedHeroUseUpTheirItemsAndWithNoneLeftTheBubbleOffersToBuy()
    {
        // One potion and one scroll are granted, so each use empties its stock.
        using (GameHarness game = Boot("{\"player\": {\"resources\": {\"e_consumable_healing_potion\": 1, \"e_consumable_revive_scroll\": 1}}}"))
        {
            DungeonExplorerHUD hud = EnterMap(game).HUD;
            Slot fallen = hud.Slots[1].CurrentActor;
            Slot hurt = hud.Slots[2].CurrentActor;
            // Damage equal to DerivedMaxHp fells the hero in slot 1, while slot 2 keeps some HP
            // after 50 damage.
            fallen.DamageTaken = fallen.DerivedMaxHp;
            hurt.DamageTaken = 50;

            // An item is used by arming it on the HUD and then hitting the target slot's bubble.
            hud.SendMessage("OnReviveScrollClicked");
            hud.Slots[1].SendMessage("BubbleHit");
            Assert.True(fallen.CurrentHp > 0);
            hud.SendMessage("OnHealingPotionClicked");
            hud.Slots[2].SendMessage("BubbleHit");
            Assert.Equal(0, hurt.DamageTaken);
            Assert.Equal("0", hud.HealingPotionCount.text);
            game.RunUntil(() => Held(game, "e_consumable_healing_potion") == 0 && Held(game, "e_consumable_revive_scroll") == 0);

            // Re-wounding the hero and using a potion with none left opens the purchase
            // confirmation, and no healing is applied.
            hurt.DamageTaken = 50;
            hud.SendMessage("OnHealingPotionClicked");
            hud.Slots[2].SendMessage("BubbleHit");
            Assert.NotNull(Object.FindObjectOfType<ConfirmPurchasePopupBehavior>());
            Assert.Equal(50, hurt.DamageTaken);
        }
    }

    [Fact]
    public void BanditRoadIsWalkedNodeToNodeThroughItsFightAndChestToItsEnd()
    {
        // Booted without the Boot helper, so no current map is seeded and the player starts in
        // town.
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Tap(game, "TownScene/TownElements/WorldMapButton");
            Tap(game, "WorldMapScene/MapRoot/e_map_world_1_1");
            Tap(game, "DungeonDetailsPopup/EnterButton");
            game.RunUntil(() => GameObject.Find("DungeonExplorerScene/MapRoot/Node0_0/PartyMarker") != null);
            // Node2_0 is two steps away from the start, so tapping it leaves the marker on
            // Node0_0.
            Tap(game, "DungeonExplorerScene/MapRoot/Node2_0");
            Assert.NotNull(GameObject.Find("DungeonExplorerScene/MapRoot/Node0_0/PartyMarker"));

            Tap(game, "DungeonExplorerScene/MapRoot/Node1_0");
            // Result waits until the fight popup's title is filled in.
            Assert.Equal("Victory!", Result(game));
            Tap(game, "OKPopup/OkButton");
            game.RunUntil(() => GameObject.Find("DungeonExplorerScene/MapRoot/Node1_0/PartyMarker") != null);
            // A won encounter node shows the "map_node_beat" sprite.
            Assert.Equal("map_node_beat", GameObject.Find("DungeonExplorerScene/MapRoot/Node1_0").GetComponent<tk2dSprite>().SpriteName);

            Tap(game, "DungeonExplorerScene/MapRoot/Node2_0");
            // The chest on Node2_0 opens an instant treasure popup, and its reward raises potions
            // to 2 on the client and later on the server.
            game.RunUntil(() => GameObject.Find("InstantTreasureOpenPopup/ItemNameText") != null);
            GameObject.Find("InstantTreasureOpenPopup").SendMessage("OnNextClicked");
            Assert.Equal("2", DungeonExplorerScene.Instance.HUD.HealingPotionCount.text);
            game.RunUntil(() => Held(game, "e_consumable_healing_potion") == 2);

            // Reaching Node3_0 ends the map and returns the player to the world map, where the
            // next map node can be tapped.
            Tap(game, "DungeonExplorerScene/MapRoot/Node3_0");
            Tap(game, "WorldMapScene/MapRoot/e_map_world_1_2");
            Dictionary<string, object> player = game.Server.Store.FindByScreenName(GameState.Authentication.ScreenName).GetSubtree("player");
            // The completed map's state is removed from the server, and its completion counter
            // reads 1.
            game.RunUntil(() => player.GetSubtree("currentMap") == null);
            Assert.Equal(1, player.GetSubtree("counters").SafeGetInt("e_map_world_1_1_complete", 0));
        }
    }

    [Fact]
    public void ALostMapBattleClearsTheMapForTheWorldMap()
    {
        // The seeded map has only a start node and an encounter node. Boot still merges in a
        // mapName for the same currentMap.
        using (GameHarness game = Boot("{\"player\": {\"currentMap\": {\"nodes\": [{\"x\": 0, \"y\": 0, \"type\": \"start\"}, " +
            "{\"x\": 1, \"y\": 0, \"type\": \"encounter\", \"data\": {\"EncounterTemplateId\": \"e_encounter_test_ogre\"}}]}}}"))
        {
            EnterMap(game);
            // The ogre encounter is expected to beat the starter squad, so the fight ends in
            // "Defeat".
            Tap(game, "DungeonExplorerScene/MapRoot/Node1_0");
            Assert.Equal("Defeat", Result(game));
            Tap(game, "OKPopup/OkButton");
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "WorldMapScene");
            // A lost fight clears the map on the client at once, and on the server after a round
            // trip.
            Assert.Null(GameState.Player.CurrentMap);
            game.RunUntil(() => game.Server.Store.FindByScreenName(GameState.Authentication.ScreenName).GetSubtree("player").GetSubtree("currentMap") == null);
        }
    }

    /// <summary>
    /// Boots a new account made from the seed's plus the given account data (JSON), on a map.
    /// </summary>
    private static GameHarness Boot(string accountJson)
    {
        // The account data is merged into the server's "newAccount" section before Boot, because
        // Boot creates the account from that section. A currentMap is merged after the caller's
        // data, so every account made here starts on that map.
        GameHarness game = new GameHarness();
        GameServer.Store.Merge(game.Server.Store.Section("newAccount"), (Dictionary<string, object>)Json.Deserialize(accountJson));
        GameServer.Store.Merge(game.Server.Store.Section("newAccount"), (Dictionary<string, object>)Json.Deserialize("{\"player\": {\"currentMap\": {\"mapName\": \"e_map_world_1_1\"}}}"));
        game.Boot();
        return game;
    }

    /// <summary>
    /// Starts a horde run whose first wave is one weak foe and waits for its rest area.
    /// </summary>
    private static HordeRestAreaPopup WinFirstWave(GameHarness game)
    {
        // Wave 0 of "e_events_horde1" is overwritten in the server store before StartRun, so the
        // run uses the single level-1 foe.
        Dictionary<string, object> firstWave = (Dictionary<string, object>)((List<object>)game.Server.Store.Section("hordes").GetSubtree("e_events_horde1")["waves"])[0];
        firstWave["encounter"] = Json.Deserialize("{\"Foes\": [{\"Name\": \"e_9000_havenhuman_rog_c1_1\", \"Level\": 1}]}");
        HordeState.StartRun("e_events_horde1", null);
        // The wait is on a bonus item rather than the popup itself, so the returned rest area
        // already has its boxes. 300 is passed to RunUntil for the length of the fight.
        game.RunUntil(() => Object.FindObjectOfType<HordeBonusItem>() != null, 300);
        return Object.FindObjectOfType<HordeRestAreaPopup>();
    }

    private static BattleScene Battle()
    {
        // The as cast returns null whenever the active scene is not a BattleScene.
        return ServiceLocator.SceneManager.getActiveScene() as BattleScene;
    }

    private static T FindOpponent<T>(GameHarness game, string fightType) where T : MonoBehaviour
    {
        // The search result is not returned. The screen of type T appearing marks that an opponent
        // was found.
        ServiceLocator.PvpManager.FindOpponent(fightType);
        game.RunUntil(() => Object.FindObjectOfType<T>() != null);
        return Object.FindObjectOfType<T>();
    }

    private static void Tap(GameHarness game, string path)
    {
        // Tap waits for the object to exist but not for anything after the tap, so callers must
        // wait for the effects themselves.
        game.RunUntil(() => GameObject.Find(path) != null);
        GameObject.Find(path).GetComponent<tk2dButton>().Tap();
    }

    /// <summary>
    /// The fight's result, once its popup shows it.
    /// </summary>
    private static string Result(GameHarness game)
    {
        // The popup can exist before its title is set, so the wait also requires non-empty text,
        // with 120 passed to RunUntil.
        game.RunUntil(() => GameObject.Find("OKPopup/TitleText") != null && Text(GameObject.Find("OKPopup/TitleText")).Length > 0, 120);
        return Text(GameObject.Find("OKPopup/TitleText"));
    }

    private static BattleInboxEntry OpenInbox(GameHarness game)
    {
        InboxPopup inbox = InboxPopup.Open();
        // Entries are filled after the popup opens, and only a battle entry at index 0 is
        // accepted.
        game.RunUntil(() => inbox.Entries.Count > 0 && inbox.Entries[0] is BattleInboxEntry);
        return (BattleInboxEntry)inbox.Entries[0];
    }

    private static DungeonExplorerScene EnterMap(GameHarness game)
    {
        ServiceLocator.SceneManager.showMapScene();
        game.RunUntil(() => DungeonExplorerScene.Instance != null);
        return DungeonExplorerScene.Instance;
    }

    private static List<object> Inbox(Dictionary<string, object> account)
    {
        // An account without an inbox subtree yields a new empty list, so counting it gives 0.
        return account.GetSubtree("inbox") != null ? (List<object>)account.GetSubtree("inbox")["messages"] : new List<object>();
    }

    private static string Text(GameObject go)
    {
        return go.GetComponent<tk2dTextMesh>().text;
    }

    /// <summary>
    /// What the server holds of a resource for the signed-in player.
    /// </summary>
    private static double Held(GameHarness game, string resource)
    {
        Dictionary<string, object> account = game.Server.Store.FindByScreenName(GameState.Authentication.ScreenName);
        // SafeGetDouble returns 0 for a resource the server never stored, so "not held" and "0"
        // read the same.
        return account.GetSubtree("player").GetSubtree("resources").SafeGetDouble(resource, 0);
    }
}
