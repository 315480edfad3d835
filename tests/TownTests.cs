/*
 * Drives the town and its popups end to end. Each test seeds the fake server's new-account player
 * data before Boot, then taps buttons by scene path and reads text meshes. It advances the engine
 * with Frames, or waits with RunUntil for server replies. Account reads the booted user's stored
 * record, so tests can compare the client's view with what the server saved. Tap and Press each
 * run a tenth of a second of frames afterwards, so whatever they open exists before the next
 * lookup. Requirement rules are checked through Passes without any UI.
 */
using System;
using System.Collections.Generic;
using GameServer;
using UnityEngine;
using Xunit;

public class TownTests
{
    [Fact]
    public void TheHudShowsTheCurrenciesAndTheEnergyCountdownAndTheGemsOpenTheShop()
    {
        using (GameHarness game = new GameHarness())
        {
            Dictionary<string, object> player = NewPlayer(game);
            // Energy 7 with its ticker started at the current time keeps the HUD value and the
            // countdown text fixed for the assertions below.
            PlayerState.Section(player, "resources")["e_resource_energy"] = 7.0;
            PlayerState.Section(PlayerState.Section(player, "tickers"), "e_resource_energy")["start"] = (double)PlayerState.NowMs();
            game.Boot();
            Frames(1);

            // Only energy was seeded, so 1,000 gold, the 5,000 cap and 50 gems are the new
            // account's own values; later tests count from them.
            Assert.Equal("1,000", Text("HUD/Gold/TextMesh"));
            Assert.Equal("/5,000", Text("HUD/Goldcap/CapText"));
            Assert.Equal("50", Text("HUD/PremiumCurrency/TextMesh"));
            Assert.Equal("7", Text("HUD/Energy/TextMesh"));
            Assert.StartsWith("More in 4:", Text("HUD/Energy/MoreEnergyInTextMesh"));
            Tap("HUD/PremiumCurrency");
            Assert.Equal("Treasures", Text("ShopPopup/TitleText"));
        }
    }

    [Fact]
    public void TheNewsListsTheLiveEntriesNewestFirstAndReadingOneMarksItSeen()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Tap("TownScene/TownElements/NewsButton");

            MOTDButton[] entries = GameObject.Find("MOTDPopup/ScrollPanel").GetComponentsInChildren<MOTDButton>();
            // Three live entries come back newest first, and opening the list already marks the
            // newest one, news_gems, as seen.
            Assert.Equal(new[] { "Gem Sale", "Academy", "Welcome" }, Array.ConvertAll(entries, e => e.Label.text));
            Assert.Equal("news_gems", PlayerPrefs.GetString("MOTD_SEEN_CSV"));
            // entries[2] is Welcome, the oldest; reading it shows its two-line body and appends
            // news_welcome after news_gems.
            entries[2].SendMessage("OnClick");
            Assert.Equal("Gather your heroes and explore the realm.\nNew quests await in the tavern.", Text("MOTDPopup/BodyText"));
            Assert.Equal("news_gems,news_welcome", PlayerPrefs.GetString("MOTD_SEEN_CSV"));
        }
    }

    [Fact]
    public void TheGoldMineFillsOverTimeCollectAddsItsGoldAndAFullStoreSaysSo()
    {
        using (GameHarness game = new GameHarness())
        {
            // The mine holds 600, but 4,500 gold sits only 500 below the 5,000 cap, so collecting
            // ends with the balance at exactly 5,000.
            PlayerState.Section(NewPlayer(game), "resources")["e_resource_coin"] = 4500.0;
            game.Boot();

            Tap("TownScene/TownElements/GoldMineButton");
            Assert.Equal("600", Text("HarvestPopup/TotalHarvestableText"));
            Tap("HarvestPopup/ActionButton");
            // RunUntil waits for the server's reply to reach the client's resource, and the stored
            // account is then checked to agree.
            game.RunUntil(() => GameState.Player.GetResourceValue("e_resource_coin") == 5000);
            Assert.Equal(5000, PlayerState.Resource(Account(game), "e_resource_coin"));

            Tap("TownScene/TownElements/GoldMineButton");
            // The collect emptied the mine's store, so it starts again from 0.
            Assert.Equal("0", Text("HarvestPopup/TotalHarvestableText"));
            Frames(60);
            Assert.Equal("10", Text("HarvestPopup/TotalHarvestableText"));
            // After 60 seconds the mine holds 10; against the 600 it showed before, that is 10 /
            // 600 = 1.67%, shown as 1.7%.
            Assert.Equal("1.7% full", Text("HarvestPopup/FillPercent"));
            // With gold already at its cap, collecting shows the full-storage popup instead.
            Tap("HarvestPopup/ActionButton");
            Assert.Equal("Gold Storage Full", Text("OKPopup/TitleText"));
        }
    }

    [Fact]
    public void ACapturedMinesFightLeadsToItsMapWhoseEndFreesTheMine()
    {
        using (GameHarness game = new GameHarness())
        {
            // The captured flag turns the mine's popup into a fight: its action button opens the
            // mine's map instead of collecting.
            PlayerState.Section(NewPlayer(game), "flags")["goldmine_captured"] = 1.0;
            game.Boot();

            Tap("TownScene/TownElements/GoldMineButton");
            Assert.Equal("Recommended level 3-5", Text("HarvestPopup/RecommendedLevelText"));
            Tap("HarvestPopup/ActionButton");
            Assert.Equal("Old Gold Mine", Text("DungeonDetailsPopup/TitleText"));
            Tap("DungeonDetailsPopup/EnterButton");
            game.RunUntil(() => GameObject.Find("DungeonExplorerScene/MapRoot/Node1_0") != null);
            Tap("DungeonExplorerScene/MapRoot/Node1_0");
            game.RunUntil(() => GameObject.Find("OKPopup/TitleText") != null && Text("OKPopup/TitleText") == "Victory!", 120);
            Tap("OKPopup/OkButton");
            // The second node is awaited only after the victory popup has been closed.
            game.RunUntil(() => GameObject.Find("DungeonExplorerScene/MapRoot/Node2_0") != null);
            Tap("DungeonExplorerScene/MapRoot/Node2_0");
            // Entering the second node clears the flag on the client at once; the server's copy
            // turns to 0 later, so the test waits for it.
            Assert.Equal(0, GameState.Player.GetFlagValue("goldmine_captured"));
            game.RunUntil(() => PlayerState.Part(Account(game), "flags")["goldmine_captured"].Equals(0));
        }
    }

    [Fact]
    public void AQuestFromTheBoardStartsWithItsHeroAndIsClaimedForItsRewardsOnceItsTimeHasPassed()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Tap("TownScene/TownElements/TavernButton");
            Tap("QuestTavernPopup/BoardButton");

            AvailableQuestEntry[] quests = GameObject.Find("AvailableQuestsPopup").GetComponentsInChildren<AvailableQuestEntry>();
            Assert.Equal(new[] { "Patrol the Vale", "Hunt the Wolves" }, Array.ConvertAll(quests, q => q.QuestNameText.text));
            // Clicking an entry's background opens that quest's popup, and the short wait lets it
            // appear before Start is tapped.
            quests[0].SendMessage("OnBackgroundClicked");
            Frames(0.1f);
            Tap("QuestPopup/StartButton");
            // Start with an empty hero slot is refused with a status message; a hero is then
            // picked and Start is tapped again.
            Assert.Equal("Choose a hero for every slot.", Text("QuestPopup/StatusText"));
            Tap("QuestPopup/HeroSlotAnchor/QuestCharacterSelector/SelectButton");
            Tap("QuestPopup/StartButton");
            // active is the live dictionary in the server store, so RunUntil sees the quest key as
            // soon as the server records it.
            Dictionary<string, object> active = PlayerState.Section(PlayerState.Section(Account(game), "quests"), "active");
            game.RunUntil(() => active.ContainsKey("e_quest_greenvale_patrol"));
            // Starting the quest took 50 of the seeded 1,000 gold, leaving 950.
            Assert.Equal(950, PlayerState.Resource(Account(game), "e_resource_coin"));
            Assert.Equal(8, PlayerState.Resource(Account(game), "e_resource_energy"));
            Assert.Null(GameObject.Find("QuestPopup/HeroSlotAnchor/QuestCharacterSelector/SelectButton"));

            // A minute passes on the server's clock and on the game's.
            active.GetSubtree("e_quest_greenvale_patrol")["endTime"] = (double)PlayerState.NowMs();
            // Running one second past the minute leaves the quest due on the client before Claim
            // is tapped.
            Frames(61);
            Tap("QuestPopup/ClaimButton");
            game.RunUntil(() => GameObject.Find("OKPopup") != null);
            Assert.Equal("Your heroes return with 150 Gold, 5 Embers, 1 Greenvale Renown.", Text("OKPopup/BodyText"));
            // 950 plus the 150 gold reward gives 1,100, and the renown resource reads 1.
            Assert.Equal(1100, PlayerState.Resource(Account(game), "e_resource_coin"));
            Assert.Equal(1, PlayerState.Resource(Account(game), "e_resource_renown_greenvale"));
        }
    }

    [Fact]
    public void ResearchRushesWithEnoughGemsAsksForGemsWithTooFewCollectsItsGrantAndToastsWhenNearlyDone()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Tap("TownScene/TownElements/AcademyButton");

            // The first rush costs 36 gems, so the seeded 50 drop to 14 and the gold cap rises
            // from 5,000 to 6,000 once Continue is tapped.
            StartResearch(game, "Researcher0", "e_research_cmd_goldcap_1");
            Assert.Equal("36", Text("ResearchManagementPopup/SubPopup/BuyButton/BuyButtonCostText"));
            Tap("ResearchManagementPopup/SubPopup/BuyButton");
            Frames(1.1f);
            Tap("ResearchManagementPopup/SubPopup/ContinueButton");
            game.RunUntil(() => GameState.Player.GetResourceValue("e_resource_coin_capacity") == 6000);
            Assert.Equal(6000, PlayerState.Resource(Account(game), "e_resource_coin_capacity"));
            Assert.Equal(14, PlayerState.Resource(Account(game), "e_resource_premiumgem"));

            StartResearch(game, "Researcher0", "e_research_cmd_goldcap_2");
            Tap("ResearchManagementPopup/SubPopup/BuyButton");
            // With 14 gems left, a rush costing 144 reports the 130 that are missing (144 − 14).
            Assert.Equal("You need 130 more gems.", Text("OutOfCurrencyPopup/BodyText"));
            Tap("OutOfCurrencyPopup/CloseButton");

            // A second researcher runs Ember Harvesting; after the popup closes, a toaster reports
            // that this research is nearly finished.
            StartResearch(game, "Researcher1", "e_research_cmd_emberrate_1");
            Tap("ResearchManagementPopup/CloseButton");
            game.RunUntil(() => GameObject.Find("AchievementToaster") != null, 4);
            Assert.Equal("Ember Harvesting finishes in under 5 minutes.", Text("AchievementToaster/BodyText"));
        }
    }

    [Fact]
    public void AToasterAtTheLeftEdgeSlidesInFromOffScreenOntoIt()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            TestToaster toaster = TestToaster.Create();
            // Anchored at the middle left, the toaster starts off screen with a negative x offset
            // and after 1.2 seconds rests at x 50.
            toaster.Position = tk2dCameraAnchor.Anchor.MiddleLeft;
            toaster.EnqueueSelf();
            Engine.Frame();
            Assert.True(toaster.GetComponent<tk2dCameraAnchor>().offset.x < 0);
            Frames(1.2f);
            Assert.Equal(new Vector2(50, 0), toaster.GetComponent<tk2dCameraAnchor>().offset);
        }
    }

    [Fact]
    public void TheIntroCutscenePlaysItsPanelsInTurnAndCloses()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            GenericCutscenePopup.Open("e_cutscene_intro");
            Frames(0.1f);

            Assert.Equal("Long ago, the realm knew peace.", Text("CutscenePopup/Panel0/Caption0"));
            // Tapping the overlay jumps to the next panel and removes the first; the later panels
            // advance by themselves until the popup closes.
            Tap("CutscenePopup/AlphaOverlay");
            Assert.Null(GameObject.Find("CutscenePopup/Panel0"));
            Assert.Equal("Only one commander stood against it.", Text("CutscenePopup/Panel1/Caption1"));
            game.RunUntil(() => GameObject.Find("CutscenePopup/Panel2") != null, 10);
            game.RunUntil(() => GameObject.Find("CutscenePopup") == null, 20);
        }
    }

    [Fact]
    public void ATownTriggerRunsOnceItsRequirementPassesAndNotAgain()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            // With the pending flag unset, half a second in town shows no narrative.
            Frames(0.5f);
            Assert.Null(GameObject.Find("NarrativeContainerPopup"));

            // Setting the flag and showing the town again lets the trigger's requirement pass.
            GameState.Player.setFlag("ftue_intro_pending", 1);
            ShowTown(game);
            game.RunUntil(() => GameObject.Find("NarrativeContainerPopup") != null);
            Assert.Equal("Welcome to the town, Commander.", Text("NarrativeContainerPopup/NarrativeText"));
            // Two Next taps finish the narrative, which is then followed by the intro cutscene.
            Tap("NarrativeContainerPopup/NextButton");
            Tap("NarrativeContainerPopup/NextButton");
            game.RunUntil(() => GameObject.Find("CutscenePopup/Panel0") != null);
            Assert.Equal("Long ago, the realm knew peace.", Text("CutscenePopup/Panel0/Caption0"));
            Tap("CutscenePopup/SkipText");
            // The test waits until the completion flag reaches the server before it shows the town
            // a second time.
            game.RunUntil(() => PlayerState.Part(Account(game), "flags").GetOrDefault("ftue_intro_narrative_done") != null);

            ShowTown(game);
            Assert.Null(GameObject.Find("NarrativeContainerPopup"));
        }
    }

    [Fact]
    public void EachRequirementTypePassesAndFailsOnItsRule()
    {
        using (GameHarness game = new GameHarness())
        {
            // A peak spend of 4.99 passes > 4.98 and fails >= 5.
            NewPlayer(game)["highestSpend"] = 4.99;
            game.Boot();

            Assert.True(Passes("PeakSpendRequirement", ">", 4.98, null));
            Assert.False(Passes("PeakSpendRequirement", ">=", 5, null));
            // Having no guild fails; any Guild object, even one built from empty data, passes.
            Assert.False(Passes("UserHasGuildRequirement", null, 0, null));
            GameState.Player.Guild = new Guild(new Dictionary<string, object>());
            Assert.True(Passes("UserHasGuildRequirement", null, 0, null));

            // The flash sale is on for two hours from its first showing; then it is over.
            Assert.True(Passes("MatrixTimeRequirement", null, 0, "e_lto_flashsale"));
            // Dividing gameTime by 1000 gives the seconds the flag holds; moving the start back
            // 7,300 seconds puts it 100 seconds past the two hours (7,200 s), and the manager is
            // checked again before the requirement is tested.
            GameState.Player.setFlag("e_lto_flashsale_surface_start", (int)(ServiceLocator.time.gameTime / 1000) - 7300);
            ServiceLocator.LtoManager.CheckForSurfacedLtos();
            Assert.False(Passes("MatrixTimeRequirement", null, 0, "e_lto_flashsale"));
        }
    }

    [Fact]
    public void AMapTileClickShowsItsMapsDetails()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Tap("TownScene/TownElements/WorldMapButton");
            game.RunUntil(() => GameObject.Find("WorldMapScene/MapRoot/e_map_world_1_1") != null);

            // Tapping a map tile opens its details popup directly.
            Tap("WorldMapScene/MapRoot/e_map_world_1_1");
            Assert.Equal("Bandit Road", Text("DungeonDetailsPopup/TitleText"));
        }
    }

    [Fact]
    public void TheBackKeyOnTheWorldMapGoesToTheTown()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Tap("TownScene/TownElements/WorldMapButton");
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "WorldMapScene");

            Press(KeyCode.Escape);
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "TownScene");
        }
    }

    [Fact]
    public void TheDifficultyTipShowsOnTheWorldMapOnce()
    {
        using (GameHarness game = new GameHarness())
        {
            // With the flag at 1, the tip shows on the first world-map visit; Got It sets the flag
            // to 0 on the server, and the later visit shows no tip.
            PlayerState.Section(NewPlayer(game), "flags")["showHavingDifficultyPopupOnWorldMap"] = 1.0;
            game.Boot();
            Tap("TownScene/TownElements/WorldMapButton");
            game.RunUntil(() => GameObject.Find("HavingDifficultyPopup") != null);

            Assert.Equal("Having Difficulty?", Text("HavingDifficultyPopup/PopupTitleText"));
            Tap("HavingDifficultyPopup/GotItButtonText");
            // Convert.ToInt32 compares whatever numeric type the store holds, the seeded 1.0 or
            // the 0 written back.
            game.RunUntil(() => Convert.ToInt32(PlayerState.Part(Account(game), "flags")["showHavingDifficultyPopupOnWorldMap"]) == 0);
            ShowTown(game);
            Tap("TownScene/TownElements/WorldMapButton");
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "WorldMapScene");
            Frames(1);
            Assert.Null(GameObject.Find("HavingDifficultyPopup"));
        }
    }

    [Fact]
    public void RateAppPopupCallsEachAnswersCallbackAndRatingEarnsTheReward()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            string answer = null;

            // Not now runs the second callback and Let's go the first; only rating raises the gems
            // from the seeded 50 to 60.
            RateAppPopup.Open(() => answer = "rate", () => answer = "later").SendMessage("OnNotNowButtonClicked");
            Assert.Equal("later", answer);
            RateAppPopup.Open(() => answer = "rate", () => answer = "later").SendMessage("OnLetsGoButtonClicked");
            Assert.Equal("rate", answer);
            game.RunUntil(() => PlayerState.Resource(Account(game), "e_resource_premiumgem") == 60);
        }
    }

    [Fact]
    public void TextFaderLightRayAndBouncerDoWhatTheirSummariesSay()
    {
        using (GameHarness game = new GameHarness())
        {
            GameObject text = new GameObject("Text");
            tk2dTextMesh mesh = text.AddComponent<tk2dTextMesh>();
            // The fader's alpha is below 0.2 after 0.1 s; the waits below expect full alpha and
            // then a destroyed object, which Unity's == reports as null.
            TextFader.Attach(text, 1f, 0.5f);
            Frames(0.1f);
            Assert.True(mesh.color.a < 0.2f);
            game.RunUntil(() => mesh.color.a == 1f, 1.1f);
            game.RunUntil(() => text == null, 1.7f);

            GameObject ray = new GameObject("Ray");
            tk2dSprite sprite = ray.AddComponent<tk2dSprite>();
            ray.AddComponent<LightRay>();
            Frames(0.1f);
            // The ray starts fully transparent and fades in to full alpha.
            Assert.Equal(0f, sprite.color.a);
            game.RunUntil(() => sprite.color.a == 1f, 9);

            GameObject ball = new GameObject("Ball");
            ball.transform.position = new Vector3(100, 200, 0);
            ball.AddComponent<Bouncer>();
            // From (100, 200) the ball rises to about 215 while drifting to x 101, then comes back
            // down to 200.
            game.RunUntil(() => Math.Abs(ball.transform.position.y - 215) < 0.5f && Math.Abs(ball.transform.position.x - 101) < 0.1f, 0.8f);
            game.RunUntil(() => Math.Abs(ball.transform.position.y - 200) < 0.5f, 0.8f);
        }
    }

    [Fact]
    public void TheBackKeyGoesToTheTopPopupOnScreenAndWithNoneToTheScene()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Tap("TownScene/TownElements/GoldMineButton");
            // With the harvest popup on top, Escape closes it and the scene stays in place.
            Press(KeyCode.Escape);
            Assert.Null(GameObject.Find("HarvestPopup"));
            Assert.Equal("TownScene", ServiceLocator.SceneManager.ActiveScene);

            // The rituals keep their hero library open but hidden: the key passes it over.
            Tap("TownScene/TownElements/RitualsButton");
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "HeroManagementScene" && !ServiceLocator.LoadingScreen.IsShowing);
            Assert.Equal(1, ServiceLocator.Popups.PopupsOpened);
            Press(KeyCode.Escape);
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "TownScene");
        }
    }

    private static Dictionary<string, object> NewPlayer(GameHarness game)
    {
        // Edits made here before Boot appear in the booted player, which the seeding tests rely
        // on.
        return PlayerState.Section(game.Server.Store.Section("newAccount"), "player");
    }

    private static Dictionary<string, object> Account(GameHarness game)
    {
        // Accounts is keyed by the booted user's platform id, so this only works after Boot; the
        // cast throws if the stored entry is not a dictionary.
        return (Dictionary<string, object>)game.Server.Store.Accounts[GameState.Authentication.PlatformUserId];
    }

    private static bool Passes(string type, string checkType, double value, string entity)
    {
        // One requirement with all four keys, null ones included, is put in a list under
        // Requirements and checked by that same key.
        Dictionary<string, object> requirement = new Dictionary<string, object>();
        requirement["Type"] = type;
        requirement["CheckType"] = checkType;
        requirement["Value"] = value;
        requirement["EntityTemplateId"] = entity;
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["Requirements"] = new List<object> { requirement };
        RequirementCollection requirements = new RequirementCollection();
        requirements.Initialize(data);
        return requirements.Check("Requirements").Success;
    }

    private static void StartResearch(GameHarness game, string researcher, string research)
    {
        Tap("ResearchManagementPopup/ResearchersRow/" + researcher);
        Tap("ResearchManagementPopup/ResearchList/" + research);
        // After the sub-popup appears, 1.1 s more lets it settle before its buttons are tapped.
        game.RunUntil(() => GameObject.Find("ResearchManagementPopup/SubPopup") != null);
        Frames(1.1f);
    }

    private static void ShowTown(GameHarness game)
    {
        ServiceLocator.SceneManager.showScene("TownScene");
        // The half-second pads around the wait let town popups and triggers appear before the test
        // looks for them.
        Frames(0.5f);
        game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "TownScene");
        Frames(0.5f);
    }

    private static void Tap(string path)
    {
        // GameObject.Find returns null for a missing path, so a wrong path fails here with a null
        // reference.
        GameObject.Find(path).GetComponent<tk2dButton>().Tap();
        Frames(0.1f);
    }

    private static void Press(KeyCode key)
    {
        // Like Tap, a key press is followed by 0.1 s of frames.
        Input.PressKey(key);
        Frames(0.1f);
    }

    private static string Text(string path)
    {
        return GameObject.Find(path).GetComponent<tk2dTextMesh>().text;
    }

    private static void Frames(float seconds)
    {
        // Runs about seconds / FrameTime frames, rounded up: zero seconds runs none, and any
        // positive time runs at least one; float accumulation can add one extra frame.
        for (float t = 0; t < seconds; t += Engine.FrameTime)
        {
            Engine.Frame();
        }
    }
}
