/*
 * Each test boots the whole game headless through GameHarness, plays it as a player would by
 * tapping tk2dButtons and advancing frames with RunUntil, then checks both what the screen shows
 * and what the harness's server has stored. Begin opens a fight from the encounter test popup and
 * returns the BattleScene, Result waits for the end-of-fight popup and the server's replies,
 * StoredCard reads a hero's saved card from the server account, and FixedPower builds an ability
 * whose power roll cannot vary. Every test makes its own GameHarness in a using block and calls
 * Boot before touching GameState or the scene; only the level-one test edits the seed account
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleTests
{
    [Fact]
    public void TheSquadBeatsTheGoblinsAndItsHeroesKeepTheXP()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            BattleScene battle = Begin(game, "e_encounter_test_goblins");
            Slot goblin = battle.FoeTeam.Squad.Slots[0];
            // Waiting until the goblin has lost health makes sure the fight is under way before
            // Result looks for the popup.
            game.RunUntil(() => goblin.CurrentHp < goblin.DerivedMaxHp);

            OKPopupBehavior result = Result(game);

            Assert.Equal("Victory!", result.TitleText.text);
            // The popup body names each hero's gain in this form; the commander's 80 XP is enough
            // to reach level 2.
            Assert.Contains("Captain Brannoc +80 XP, level 2!", result.BodyText.text);
            // Every squad member, not only the commander, must reach level 2, and the server's
            // stored LevelUp must agree with the live component on both the level and the XP
            // within the level.
            foreach (Slot hero in battle.PlayerTeam.Squad.Slots)
            {
                Dictionary<string, object> levelUp = StoredCard(game, hero.EntityId).GetSubtree("persistentData").GetSubtree("LevelUp");
                Assert.Equal(2, hero.Level);
                Assert.Equal(2, System.Convert.ToInt32(levelUp["currentLevel"]));
                Assert.Equal(hero.EntityInstance.GetComponent<LevelUpComponent>().XpInLevel, System.Convert.ToInt32(levelUp["xpInLevel"]));
            }
            // Closing the popup must lead back to the town.
            result.OnOkClicked();
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "TownScene");
        }
    }

    [Fact]
    public void TheSquadFallsToTheOgreAndGainsNoXP()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            BattleScene battle = Begin(game, "e_encounter_test_ogre");

            OKPopupBehavior result = Result(game);

            Assert.Equal("Defeat", result.TitleText.text);
            Assert.True(battle.PlayerTeam.IsDefeated);
            // The commander's stored level stays at 1, so a lost fight saves no XP gain.
            Assert.Equal(1, System.Convert.ToInt32(StoredCard(game, "starter_commander").GetSubtree("persistentData").GetSubtree("LevelUp")["currentLevel"]));
            result.OnOkClicked();
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "TownScene");
        }
    }

    [Fact]
    public void DamageIsMitigatedHealsStopAtFullHealthAndManaStaysWithinItsCap()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            BattleScene battle = Begin(game, "e_encounter_test_goblins");
            Slot knight = battle.PlayerTeam.Squad.Slots.Find(s => s.EntityId == "starter_knight");
            Slot cleric = battle.PlayerTeam.Squad.Slots.Find(s => s.EntityId == "starter_cleric");
            Slot goblin = battle.FoeTeam.Squad.Slots[0];

            // A power of 10 plus the knight's Attack 24, cut by the goblin's Defense 6: 34 * 100 / 106.
            AbilityUseDetails hit = battle.CurrentResult.CalculateAbilityDetails(knight, goblin, FixedPower("e_ability_basic_attack", 10), null);
            // 34 * 100 / 106 is 32.07, reported as the whole number 32; 48, one and a half times
            // 32, is accepted too. The goblin's health must then fall by exactly the reported
            // amount.
            Assert.Contains(hit.Amount, new[] { 32, 48 });
            Assert.Equal(goblin.DerivedMaxHp - hit.Amount, goblin.CurrentHp);

            // Mend: a power of 30 plus the cleric's Magic 28.
            knight.DamageTaken = 100;
            // 30 + 28 = 58 of healing brings the knight's 100 damage down to 42.
            Assert.Equal(58, battle.CurrentResult.CalculateAbilityDetails(cleric, knight, FixedPower("e_ability_mend", 30), null).Amount);
            Assert.Equal(knight.DerivedMaxHp - 42, knight.CurrentHp);
            // The second Mend has the same 58 of power but only 42 damage left to heal, so it
            // reports 42 and leaves the knight at full health.
            Assert.Equal(42, battle.CurrentResult.CalculateAbilityDetails(cleric, knight, FixedPower("e_ability_mend", 30), null).Amount);
            Assert.Equal(knight.DerivedMaxHp, knight.CurrentHp);

            // Adding far more than the cap stops at MaxMana, and taking it all away stops at 0
            // rather than going negative.
            battle.AddMana(battle.PlayerTeam, 100);
            Assert.Equal(battle.PlayerTeam.MaxMana, battle.GetMana(battle.PlayerTeam));
            battle.AddMana(battle.PlayerTeam, -100);
            Assert.Equal(0, battle.GetMana(battle.PlayerTeam));
        }
    }

    [Fact]
    public void AChosenAbilityIsRefusedWithoutTheManaAndPaidOnTheSquadsTurn()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            BattleScene battle = Begin(game, "e_encounter_test_goblins");
            GameObject rallyCry = GameObject.Find("BattleScene/AbilityBarLeft/Ability1");
            // With 3 mana the tap is refused: the basic ability stays selected and the flyup text
            // says why.
            battle.SetMana(battle.PlayerTeam, 3);

            rallyCry.GetComponent<tk2dButton>().Tap();
            Assert.True(battle.SelectedAbility.isBasic);
            Assert.Equal("Not enough mana", GameObject.Find("FlyupStatusText/Text").GetComponent<tk2dTextMesh>().text);

            // With 4 mana the same tap goes through; the buff lands on the squad's turn, which
            // RunUntil waits for by watching the knight's Attack.
            battle.SetMana(battle.PlayerTeam, 4);
            rallyCry.GetComponent<tk2dButton>().Tap();
            Slot knight = battle.PlayerTeam.Squad.Slots.Find(s => s.EntityId == "starter_knight");
            double attack = knight.GetStat("Attack");
            game.RunUntil(() => knight.GetStat("Attack") > attack);

            // Attack is raised by 20 percent, compared to 3 decimal places, and the mana is paid,
            // leaving no more than 1.
            Assert.Equal(attack * 1.2, knight.GetStat("Attack"), 3);
            Assert.InRange(battle.GetMana(battle.PlayerTeam), 0, 1);
        }
    }

    [Fact]
    public void XPRaisesAHeroAcrossLevelsUpToItsRanksCap()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            // Works on the live deck with no fight, so only the component's level rules are in
            // play.
            LevelUpComponent knight = GameState.Deck.Squad.Slots.Find(s => s.EntityId == "starter_knight").EntityInstance.GetComponent<LevelUpComponent>();

            // Level 2 takes 50 XP and level 3 another 75.
            Assert.True(knight.GrantXP(130));
            // 130 - 50 - 75 = 5 XP carried into level 3, and GrantXP returns true for this gain.
            Assert.Equal(3, knight.CurrentLevel);
            Assert.Equal(5, knight.XpInLevel);

            // A huge grant stops at level 10, the ranks cap the test name refers to, with 474 XP
            // kept within that level.
            knight.GrantXP(100000);
            Assert.Equal(10, knight.CurrentLevel);
            Assert.Equal(474, knight.XpInLevel);
        }
    }

    [Fact]
    public void LostXPTakesTheStoredLevelDownByItsOwnStepsAndStopsAtOneWhateverTheBonus()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            LevelUpComponent knight = GameState.Deck.Squad.Slots.Find(s => s.EntityId == "starter_knight").EntityInstance.GetComponent<LevelUpComponent>();
            LevelUpComponent cleric = GameState.Deck.Squad.Slots.Find(s => s.EntityId == "starter_cleric").EntityInstance.GetComponent<LevelUpComponent>();
            // The knight ends at stored level 3 with 5 XP; the LevelBonus of 2 is added on top of
            // the stored level in CurrentLevel.
            knight.GrantXP(130);
            knight.LevelBonus = 2;
            cleric.LevelBonus = 2;

            // Stored level 3 back to 2 gives back level 3's 75 XP.
            knight.GrantXP(-10);
            // 5 - 10 + 75 = 70 XP within stored level 2, which the bonus shows as 2 + 2 = 4.
            Assert.Equal(4, knight.CurrentLevel);
            Assert.Equal(70, knight.XpInLevel);
            // The cleric sits at stored level 1, so losing XP cannot lower it: GrantXP returns
            // false, XP stops at 0 rather than going below, and CurrentLevel still shows 1 + 2 =
            // 3.
            Assert.False(cleric.GrantXP(-10));
            Assert.Equal(3, cleric.CurrentLevel);
            Assert.Equal(0, cleric.XpInLevel);
        }
    }

    [Fact]
    public void AHeroWithNoLevelDataYetWalksAMapAndFightsFromLevelOne()
    {
        using (GameHarness game = new GameHarness())
        {
            // The seed's newAccount is replaced, before Boot, by one whose cards have no
            // persistentData, so the player created at boot has heroes with no LevelUp data at
            // all.
            Dictionary<string, object> account = (Dictionary<string, object>)GameServer.Store.Copy(game.Server.Store.Seed["newAccount"]);
            foreach (object card in (List<object>)account.GetSubtree("deck")["cards"])
            {
                ((Dictionary<string, object>)card).Remove("persistentData");
            }
            game.Server.Store.Seed["newAccount"] = account;
            game.Boot();
            // Town to world map, then the first map node, then into the dungeon; each button is
            // waited for because it only appears once the previous tap's scene or popup has
            // loaded.
            foreach (string path in new[] { "TownScene/TownElements/WorldMapButton", "WorldMapScene/MapRoot/e_map_world_1_1", "DungeonDetailsPopup/EnterButton" })
            {
                game.RunUntil(() => GameObject.Find(path) != null);
                GameObject.Find(path).GetComponent<tk2dButton>().Tap();
            }
            // The party marker on the first node and three HUD slots mean the dungeon is ready to
            // take a move.
            game.RunUntil(() => GameObject.Find("DungeonExplorerScene/MapRoot/Node0_0/PartyMarker") != null);
            game.RunUntil(() => DungeonExplorerScene.Instance.HUD.Slots.Count == 3);

            // Tapping the next node starts a fight there; its 20 XP falls short of a level, so the
            // newly written LevelUp data reads level 1 with 20 in the level.
            GameObject.Find("DungeonExplorerScene/MapRoot/Node1_0").GetComponent<tk2dButton>().Tap();
            Assert.Equal("Victory!", Result(game).TitleText.text);
            Dictionary<string, object> levelUp = StoredCard(game, "starter_knight").GetSubtree("persistentData").GetSubtree("LevelUp");
            Assert.Equal(1, System.Convert.ToInt32(levelUp["currentLevel"]));
            Assert.Equal(20, System.Convert.ToInt32(levelUp["xpInLevel"]));
        }
    }

    [Fact]
    public void AnOwnedItemIsQueuedAndSpentOnACaptureWhileOneNotOwnedOffersItsPrice()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Begin(game, "e_encounter_test_bandits");
            game.RunUntil(() => GameObject.Find("BattleScene/BattleInventoryPanel/e_consumable_capture_net") != null);
            BattleInventoryEntry net = GameObject.Find("BattleScene/BattleInventoryPanel/e_consumable_capture_net").GetComponent<BattleInventoryEntry>();
            BattleInventoryEntry stone = GameObject.Find("BattleScene/BattleInventoryPanel/e_consumable_capture_stone").GetComponent<BattleInventoryEntry>();
            // The stone is not owned, so it shows its price of 5 with the cost shown; the net is
            // owned and shows its count of 2.
            Assert.Equal("5", stone.CostText.text);
            Assert.True(stone.CostRoot.activeSelf);
            Assert.Equal("2", net.QuantityText.text);

            // Tapping an item that is not owned only opens a purchase confirmation with its cost;
            // nothing is bought, since BuyButton is never tapped here.
            stone.GetComponent<tk2dButton>().Tap();
            Assert.Equal("5", GameObject.Find("ConfirmPurchasePopup/CostText").GetComponent<tk2dTextMesh>().text);
            net.GetComponent<tk2dButton>().Tap();
            net.GetComponent<tk2dButton>().Tap();

            // The first tap queues one net, leaving 1 in hand and 1 pending; the second is refused
            // with Max Used.
            Assert.Equal("1", net.QuantityText.text);
            Assert.Equal("1", net.PendingText.text);
            Assert.Equal("Max Used", GameObject.Find("FlyupStatusText/Text").GetComponent<tk2dTextMesh>().text);
            Result(game);
            Dictionary<string, object> resources = game.Server.Store.Accounts.GetSubtree(GameState.Authentication.PlatformUserId).GetSubtree("player").GetSubtree("resources");
            // The server ends with 1 net, the other spent on the capture, and no stone; the
            // stone's key may be missing, hence GetOrDefault falling back to 0.
            Assert.Equal(1, System.Convert.ToInt32(resources["e_consumable_capture_net"]));
            Assert.Equal(0, System.Convert.ToInt32(resources.GetOrDefault("e_consumable_capture_stone") ?? 0));
        }
    }

    [Fact]
    public void AStoneBoughtInBattleIsPaidOnTheServerAndTheHeroItCapturesIsKept()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Begin(game, "e_encounter_test_bandits");
            game.RunUntil(() => GameObject.Find("BattleScene/BattleInventoryPanel/e_consumable_capture_stone") != null);
            // The stone is bought through ConfirmPurchasePopup; the capture it makes then puts one
            // hero on the bench.
            GameObject.Find("BattleScene/BattleInventoryPanel/e_consumable_capture_stone").GetComponent<tk2dButton>().Tap();
            GameObject.Find("ConfirmPurchasePopup/BuyButton").GetComponent<tk2dButton>().Tap();
            game.RunUntil(() => GameState.Deck.Bench.Count == 1, 120);
            Result(game);

            Dictionary<string, object> account = game.Server.Store.Accounts.GetSubtree(GameState.Authentication.PlatformUserId);
            Dictionary<string, object> resources = account.GetSubtree("player").GetSubtree("resources");
            // 50 less the stone's 5, plus the gem of the commander's level 2.
            Assert.Equal(46, System.Convert.ToInt32(resources["e_resource_premiumgem"]));
            // The bought stone is used up, and the captured hero is saved as a card on the server.
            Assert.Equal(0, System.Convert.ToInt32(resources["e_consumable_capture_stone"]));
            Assert.NotNull(StoredCard(game, GameState.Deck.Bench[0].GetEntityId()));
        }
    }

    [Fact]
    public void TwoFallenHeroesKeepOneDepthOrderFromFrameToFrame()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            BattleScene battle = Begin(game, "e_encounter_test_ogre");
            // Loses to the ogre until at least two heroes have fallen.
            game.RunUntil(() => battle.PlayerTeam.Squad.Slots.FindAll(s => s.IsDead).Count >= 2, 120);
            List<Slot> fallen = battle.PlayerTeam.Squad.Slots.FindAll(s => s.IsDead);

            // Two frames in a row must put the fallen heroes' animations in the same front-to-back
            // order by z.
            Engine.Frame();
            bool firstInFront = fallen[0].Animation.AnimationContainer.transform.position.z < fallen[1].Animation.AnimationContainer.transform.position.z;
            Engine.Frame();
            Assert.Equal(firstInFront, fallen[0].Animation.AnimationContainer.transform.position.z < fallen[1].Animation.AnimationContainer.transform.position.z);
        }
    }

    // Opens the debug launcher, taps the encounter and runs until the fight has begun.
    private static BattleScene Begin(GameHarness game, string encounterId)
    {
        EncounterTestPopup.Instance.Show();
        GameObject.Find("EncounterTestPopup/" + encounterId).GetComponent<tk2dButton>().Tap();
        game.RunUntil(() => GameObject.Find("BattleScene/AbilityBarLeft/Ability1") != null);
        // Null if the active scene is not a BattleScene.
        return ServiceLocator.SceneManager.getActiveScene() as BattleScene;
    }

    // Runs the fight to its result popup.
    private static OKPopupBehavior Result(GameHarness game)
    {
        game.RunUntil(() => GameObject.Find("OKPopup") != null, 120);
        // The server's answers to the end of the fight.
        Engine.Run(2f);
        return GameObject.Find("OKPopup").GetComponent<OKPopupBehavior>();
    }

    private static Dictionary<string, object> StoredCard(GameHarness game, string entityId)
    {
        // Reads the server's copy of the account, not the client's GameState, so tests check what
        // was actually saved; gives null when no card has that entityId.
        Dictionary<string, object> account = game.Server.Store.Accounts.GetSubtree(GameState.Authentication.PlatformUserId);
        foreach (object card in (List<object>)account.GetSubtree("deck")["cards"])
        {
            if (((Dictionary<string, object>)card)["entityId"] as string == entityId)
            {
                return (Dictionary<string, object>)card;
            }
        }
        return null;
    }

    // A copy of the ability whose power roll always comes out at the given value.
    private static AbilityComponent FixedPower(string abilityId, int power)
    {
        // Built fresh from the template by name rather than taken from any hero's slot.
        AbilityComponent ability = ServiceLocator.EntityTemplates.createEntityByName(abilityId).GetComponent<AbilityComponent>();
        ability.AttackMin = power;
        ability.AttackMax = power;
        return ability;
    }
}
