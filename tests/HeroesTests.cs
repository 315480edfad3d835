/*
 * Xunit tests that drive the hero screens end to end against the in-process game server. Each test
 * gets its own GameHarness, boots a device, taps popups and buttons, waits on the harness until
 * the client and server settle, and then asserts on both the client view and the server's stored
 * account. Most tests boot as a copy of the seeded "uheroes" account through BootAsHeroKeeper, so
 * their numbers start from the same deck of four cards and the same capacity, gold and gems.
 */
using System.Collections.Generic;
using GameServer;
using UnityEngine;
using Xunit;

public class HeroesTests
{
    /// <summary>
    /// Shop entry name of the single bounty pack; the triple pack's entry is this name with
    /// "_multi" added.
    /// </summary>
    const string Pack = "e_card_pack_expansion_bountyhunters";

    // Boots a new device whose account is a copy of the seeded HeroKeeper (1200 gold, 60 gems,
    // capacity 8, a commander and three heroes), with the given gold.
    static Dictionary<string, object> BootAsHeroKeeper(GameHarness game, int gold)
    {
        // The seeded account is copied, so the edits below go to the new device's account;
        // anything changed on Accounts["uheroes"] before this call still carries over, as the gem
        // test further down relies on.
        Dictionary<string, object> account = (Dictionary<string, object>)Store.Copy(game.Server.Store.Accounts["uheroes"]);
        // The copy keeps none of the seeded account's "mappings" entry.
        account.Remove("mappings");
        account.GetSubtree("player").GetSubtree("resources")["e_resource_coin"] = gold;
        // Seed["newAccount"] has to be set before Boot, because the boot is what creates the
        // device's account.
        game.Server.Store.Seed["newAccount"] = account;
        game.Boot();
        // Returns the server's stored dictionary for the booted user, so tests can read server
        // state directly after each call.
        return game.Server.Store.Accounts[GameState.Authentication.PlatformUserId] as Dictionary<string, object>;
    }

    /// <summary>
    /// Returns the popup of type T that ServiceLocator.Popups reports as shown; tests assert Null
    /// on it when no such popup should be open.
    /// </summary>
    static T Shown<T>() where T : PopupBehavior
    {
        return ServiceLocator.Popups.GetShownPopup<T>();
    }

    /// <summary>
    /// The server-side card list of the account's deck; it starts with the four seeded cards.
    /// </summary>
    static List<object> ServerCards(Dictionary<string, object> account)
    {
        return account.GetSubtree("deck")["cards"] as List<object>;
    }

    [Fact]
    public void ABountyPackTakesItsCostAndRevealsTheServersCardWhichThenIsInTheLibrary()
    {
        using (GameHarness game = new GameHarness())
        {
            Dictionary<string, object> account = BootAsHeroKeeper(game, 1200);

            // One bounty pack costs 500 gold, so the 1200 seeded here leave 700, as asserted
            // below.
            BountyEventPopup.Open().OnCardPackClick();
            HeroRevealPopup reveal = Shown<HeroRevealPopup>();
            // The rolled card arrives from the server asynchronously, so the test waits until the
            // reveal holds at least one card entity.
            game.RunUntil(() => reveal.CardEntities.Count > 0);

            // Index 4 is the fifth card, the first one after the four seeded cards, which is the
            // card this pack added.
            Dictionary<string, object> rolled = (Dictionary<string, object>)ServerCards(account)[4];
            GameObject card = reveal.CardEntity;
            Assert.Equal(rolled["entityId"], card.GetEntityId());
            Assert.Equal(card.GetCardName(), reveal.CharacterName.text);
            Assert.Equal(700, GameState.Player.GetResourceValue("e_resource_coin"));
            Assert.Equal(700.0, System.Convert.ToDouble(account.GetSubtree("player").GetSubtree("resources")["e_resource_coin"]));
            LibraryPopup library = LibraryPopup.Open();
            library.SetupSquadLib();
            Assert.NotNull(library.GetChicletByCard(card));
            // Four seeded cards plus the new one against the seeded capacity of 8.
            Assert.Equal("5/8", library.CapacityText.text);
        }
    }

    [Fact]
    public void WithTooLittleGoldTheShopOffersMoreGoldAndTheServerRefusesAPackOpenedAnyway()
    {
        using (GameHarness game = new GameHarness())
        {
            // With 200 gold the 500-gold pack is short by 300, which is the AmountRequired checked
            // below.
            Dictionary<string, object> account = BootAsHeroKeeper(game, 200);
            ShopPopup shop = ShopPopup.Open("Heroes");

            // Buying through the shop checks the price on the client first, so no reveal opens and
            // nothing reaches the server.
            shop.Entries.Find(e => e.name == Pack).GetComponent<ShopCardPackEntry>().OnBuyClicked();
            Assert.Equal("e_resource_coin", Shown<OutOfResourcePopupBehavior>().ResourceRequired);
            Assert.Equal(300, Shown<OutOfResourcePopupBehavior>().AmountRequired);
            Assert.Null(Shown<HeroRevealPopup>());

            // The bounty popup sends the purchase anyway; the server refuses it and answers with
            // an OK alert.
            BountyEventPopup.Open().OnCardPackClick();
            game.RunUntil(() => Shown<OKPopupBehavior>() != null);
            // The reveal popup is open but has no cards, and the server's deck still holds only
            // the four seeded cards.
            Assert.Empty(Shown<HeroRevealPopup>().CardEntities);
            Assert.Equal(4, ServerCards(account).Count);
            Assert.Equal(200, GameState.Player.GetResourceValue("e_resource_coin"));
        }
    }

    [Fact]
    public void ATriplePackDealsOneChicletPerCardInRarityOrderAndAChicletOpensItsHero()
    {
        using (GameHarness game = new GameHarness())
        {
            Dictionary<string, object> account = BootAsHeroKeeper(game, 1200);
            ShopPopup shop = ShopPopup.Open("Heroes");

            shop.Entries.Find(e => e.name == Pack + "_multi").GetComponent<ShopCardPackEntry>().OnBuyClicked();
            HeroRevealPopup reveal = Shown<HeroRevealPopup>();
            // The wait ends once the third chiclet exists and is named "2", which means all three
            // cards have been dealt.
            game.RunUntil(() => reveal.CardChiclets.Count == 3 && reveal.CardChiclets[2].name == "2");

            // Four seeded cards plus three from the triple pack.
            Assert.Equal(7, ServerCards(account).Count);
            // The triple pack costs 40 gems, taking the seeded 60 down to 20.
            Assert.Equal(20, GameState.Player.GetResourceValue("e_resource_premiumgem"));
            // Compares each neighbouring pair, so the cards must come in non-decreasing rarity.
            for (int i = 1; i < 3; i++)
            {
                Assert.True(reveal.CardEntities[i - 1].GetStats().Rarity <= reveal.CardEntities[i].GetStats().Rarity);
            }
            reveal.OnChicletClicked(reveal.CardChiclets[2].GetComponent<tk2dButton>());
            Assert.Equal(reveal.CardEntities[2].GetCardName(), reveal.CharacterName.text);
        }
    }

    [Fact]
    public void ExpandingTheLibraryWithGemsRaisesItsCapacityAndWithoutGemsOffersMore()
    {
        using (GameHarness game = new GameHarness())
        {
            Dictionary<string, object> account = BootAsHeroKeeper(game, 1200);
            LibraryPopup library = LibraryPopup.Open();
            library.SetupSquadLib();

            // The first expansion is bought with gems and lifts the capacity from 8 to 18, shown
            // as "4/18".
            library.OnExpandClicked();
            Shown<ImpulseBuyPopup>().OnBuyClicked();
            Dictionary<string, object> resources = account.GetSubtree("player").GetSubtree("resources");
            // The test waits on the server's stored capacity rather than the client, because the
            // purchase completes asynchronously.
            game.RunUntil(() => System.Convert.ToDouble(resources["e_resource_library_capacity"]) == 18);

            Assert.Equal("4/18", library.CapacityText.text);
            // A second expansion costs more gems than are left; the shortfall is shown as 40 and
            // the capacity text stays the same.
            library.OnExpandClicked();
            Shown<ImpulseBuyPopup>().OnBuyClicked();
            Assert.Equal(40, Shown<OutOfResourcePopupBehavior>().AmountRequired);
            Assert.Equal("4/18", library.CapacityText.text);
        }
    }

    [Fact]
    public void AShopPackThatWouldOverfillTheLibraryOffersTheExpansionAndSpendsNothing()
    {
        using (GameHarness game = new GameHarness())
        {
            BootAsHeroKeeper(game, 1200);
            ShopPopup shop = ShopPopup.Open("Heroes");
            // Two single packs bought with gold take the deck from 4 to 5 and then 6 cards, and
            // each reveal is closed before the next purchase.
            foreach (int cards in new[] { 5, 6 })
            {
                shop.Entries.Find(e => e.name == Pack).GetComponent<ShopCardPackEntry>().BuyButton.Tap();
                game.RunUntil(() => GameState.Deck.CardCount() == cards && Shown<HeroRevealPopup>() != null);
                Shown<HeroRevealPopup>().OnCloseButtonClicked();
            }

            // Six cards plus three would make 9 against a capacity of 8, so the shop offers the
            // library expansion instead of the pack.
            shop.Entries.Find(e => e.name == Pack + "_multi").GetComponent<ShopCardPackEntry>().BuyButton.Tap();
            Assert.Equal("Expand Library", Shown<ImpulseBuyPopup>().TitleTextObject.GetComponent<tk2dTextMesh>().text);
            // The singles were paid in gold, so the gems are still the seeded 60, which shows the
            // triple pack charged nothing.
            Assert.Equal(60, GameState.Player.GetResourceValue("e_resource_premiumgem"));
            Assert.Null(Shown<HeroRevealPopup>());
        }
    }

    [Fact]
    public void TheSquadTakesABenchHeroAndSavesItButItsCommanderSlotRefusesAnyoneElse()
    {
        using (GameHarness game = new GameHarness())
        {
            Dictionary<string, object> account = BootAsHeroKeeper(game, 1200);
            SquadManagementPopup.Instance.Show();
            Transform popup = SquadManagementPopup.Instance.transform;
            // slot0 is the squad's commander slot, and slot1 holds a regular hero.
            SquadDragElement commanderSlot = popup.Find("slot0").GetComponent<SquadDragElement>();
            SquadDragElement slot = popup.Find("slot1").GetComponent<SquadDragElement>();
            // The first bench card is the archer, "hk_arc", as the saved slot keys below show.
            SquadDragElement archer = SquadManagementPopup.Instance.ScrollingCardContainerPrefab.GetComponent<ScrollingCardContainer>().CardList[0];
            GameObject archerCard = archer.Card;

            // Selecting the commander slot and then the archer must leave the commander slot as it
            // was; the next two taps move on to slot1.
            commanderSlot.OnSDEClick();
            archer.OnSDEClick();
            commanderSlot.OnSDEClick();
            slot.OnSDEClick();
            // Neither slot has changed yet: the commander slot still holds hk_cmd and slot1 still
            // holds hk_war.
            Assert.Equal("hk_cmd", commanderSlot.Card.GetEntityId());
            Assert.Equal("hk_war", slot.Card.GetEntityId());
            // Selecting slot1 and then the archer puts the archer into slot1, and Okay saves the
            // squad to the server.
            slot.OnSDEClick();
            archer.OnSDEClick();
            SquadManagementPopup.Instance.OnOkayClicked();
            game.RunUntil(() => account.GetSubtree("deck").GetSubtree("squad").GetSubtree("slots").ContainsKey("hk_arc"));

            Assert.Equal(archerCard, slot.Card);
            Assert.Contains(archerCard, GameState.Deck.Squad.Cards);
            Assert.DoesNotContain(archerCard, GameState.Deck.Bench);
            // The keys are put in a SortedSet so the comparison does not depend on the
            // dictionary's key order.
            Assert.Equal(new[] { "hk_arc", "hk_cmd" }, new SortedSet<string>(account.GetSubtree("deck").GetSubtree("squad").GetSubtree("slots").Keys));
        }
    }

    [Fact]
    public void ALockedRitualAsksForItsResearchAResearchedOneOpensAndHomeUncoversTheTown()
    {
        using (GameHarness game = new GameHarness())
        {
            BootAsHeroKeeper(game, 1200);
            ServiceLocator.SceneManager.showScene("HeroManagementScene");
            game.RunUntil(() => HeroManagementSceneElements.Instance.gameObject.activeSelf);
            HeroManagementSceneElements elements = HeroManagementSceneElements.Instance;

            // The evolve ritual is locked and asks for the research e_research_cmd_ritual_2.
            elements.OnEvolveButtonClicked();
            Assert.Equal("e_research_cmd_ritual_2", Shown<ResearchRequiredPopup>().ResearchId);
            Shown<ResearchRequiredPopup>().OnOkClicked();
            // Once the research popup is dismissed, retiring opens its own popup, and the library
            // popup stays active underneath.
            elements.OnRetireButtonClicked();
            Assert.NotNull(Shown<RetireHeroPopup>());
            Assert.Null(Shown<ResearchRequiredPopup>());
            Assert.True(elements.LibraryPopup.gameObject.activeSelf);

            elements.OnHomeButtonClicked();
            // Leaving for the town is checked by the scene name and by the loading screen having
            // closed.
            game.RunUntil(() => ServiceLocator.SceneManager.ActiveScene == "TownScene");
            Assert.False(ServiceLocator.LoadingScreen.IsShowing);
        }
    }

    [Fact]
    public void AGearRowGreysOutForAHeroBelowItsEquipLevel()
    {
        using (GameHarness game = new GameHarness())
        {
            BootAsHeroKeeper(game, 1200);
            // The same gear row is checked for two different heroes.
            foreach (string heroId in new[] { "hk_war", "hk_arc" })
            {
                Slot actor = new Slot();
                // The hero is looked up on the bench first and then in the squad, since after boot
                // it may be in either.
                actor.EntityInstance = GameState.Deck.Bench.Find(c => c.GetEntityId() == heroId)
                    ?? GameState.Deck.Squad.Cards.Find(c => c.GetEntityId() == heroId);
                EquipGearPopup gear = EquipGearPopup.Open(actor);

                string sprite = gear.ScrollPanel.contentContainer.transform.Find("e_gear_sword_of_valor").GetComponent<tk2dSprite>().SpriteName;
                // The sword row's sprite is "Item_Indent" for hk_war and empty for hk_arc.
                Assert.Equal(heroId == "hk_war" ? "Item_Indent" : "", sprite);
                gear.OnCloseClicked();
            }
        }
    }

    [Fact]
    public void TappingAGearRowSelectsItAndASecondTapClearsIt()
    {
        using (GameHarness game = new GameHarness())
        {
            BootAsHeroKeeper(game, 1200);
            Slot actor = new Slot();
            actor.EntityInstance = GameState.Deck.Squad.Cards[0];
            EquipGearPopup gear = EquipGearPopup.Open(actor);
            InventoryButtonItem row = gear.ScrollPanel.contentContainer.transform.Find("e_gear_sword_of_valor").GetComponent<InventoryButtonItem>();

            // Each tap on the row's button toggles its selected highlight.
            row.GetComponent<tk2dButton>().Tap();
            Assert.True(row.SelectedHighlight.activeSelf);
            row.GetComponent<tk2dButton>().Tap();
            Assert.False(row.SelectedHighlight.activeSelf);
        }
    }

    // Rituals, reveal and chiclet mends.

    [Fact]
    public void TheRitualsOpenWhenEveryEventIsOver()
    {
        using (GameHarness game = new GameHarness())
        {
            Dictionary<string, object> schedule = game.Server.Store.Section("eventSchedule");
            // The keys are copied into a list first, because removing from a Dictionary while
            // enumerating its Keys throws.
            foreach (string eventId in new List<string>(schedule.Keys))
            {
                // Every scheduled event except e_events_pvp0 is removed before the boot.
                if (eventId != "e_events_pvp0")
                    schedule.Remove(eventId);
            }
            game.Boot();

            ServiceLocator.SceneManager.showScene("HeroManagementScene");
            // The test has no assertion; it relies on this wait reaching the scene shown with the
            // loading screen closed.
            game.RunUntil(() => HeroManagementSceneElements.Instance.gameObject.activeSelf && !ServiceLocator.LoadingScreen.IsShowing);
        }
    }

    [Fact]
    public void ASingleHerosDescriptionEndsTheIntroInItsPlace()
    {
        using (GameHarness game = new GameHarness())
        {
            BootAsHeroKeeper(game, 1200);
            BountyEventPopup.Open().OnCardPackClick();
            HeroRevealPopup reveal = Shown<HeroRevealPopup>();
            game.RunUntil(() => reveal.CardEntities.Count > 0);
            // The back button becomes active after the introduction, and the extra second of
            // engine time gives the description time to settle.
            game.RunUntil(() => reveal.BackButton.gameObject.activeSelf);
            Engine.Run(1f);

            Assert.Equal(0f, reveal.CharacterDescription.transform.localPosition.x);
        }
    }

    [Fact]
    public void ClosingTheLibraryExpansionUnboughtBuysNoMorePacksThanTheLibraryHolds()
    {
        using (GameHarness game = new GameHarness())
        {
            ((Dictionary<string, object>)game.Server.Store.Accounts["uheroes"]).GetSubtree("player").GetSubtree("resources")["e_resource_premiumgem"] = 100;
            // The seeded 100 gems carry into the copy, and the triple pack takes them down to 60.
            BootAsHeroKeeper(game, 1200);
            ShopPopup.Open("Heroes").Entries.Find(e => e.name == Pack + "_multi").GetComponent<ShopCardPackEntry>().OnBuyClicked();
            HeroRevealPopup reveal = Shown<HeroRevealPopup>();
            // Four seeded cards plus three make 7 of the 8 slots.
            game.RunUntil(() => GameState.Deck.CardCount() == 7 && reveal.BackButton.gameObject.activeSelf);

            // Another triple pack would overflow the library, so the expansion offer opens;
            // exiting it must buy nothing, and the deck, the gems and the reveal popup all stay as
            // they were.
            reveal.OnBuyMoreClicked();
            Shown<ImpulseBuyPopup>().onExitClicked();
            Engine.Run(2f);
            Assert.Equal(7, GameState.Deck.CardCount());
            Assert.Equal(60, GameState.Player.GetResourceValue("e_resource_premiumgem"));
            Assert.Equal(reveal, Shown<HeroRevealPopup>());
        }
    }

    [Fact]
    public void TheMapPvpCommanderChicletsStandUprightMineAndTurnedAboutTheirs()
    {
        using (GameHarness game = new GameHarness())
        {
            // This test uses the harness's default boot and not the HeroKeeper account.
            game.Boot();
            ServiceLocator.PvpManager.FindOpponent(PvpManager.FIGHT_MAP);
            game.RunUntil(() => Object.FindObjectOfType<PreMapPvpCombatSceneElementsBehavior>() != null);
            PreMapPvpCombatSceneElementsBehavior screen = Object.FindObjectOfType<PreMapPvpCombatSceneElementsBehavior>();
            HeroChickletButton mine = screen.PlayerContainer.transform.GetChild(0).GetComponent<HeroChickletButton>();
            HeroChickletButton theirs = screen.OpponentContainer.transform.GetChild(0).GetComponent<HeroChickletButton>();
            // The chiclets are created after the screen appears, so the test waits for both before
            // reading their rotations.
            game.RunUntil(() => mine.Chiclet != null && theirs.Chiclet != null);

            // A quaternion with w of 1 is no rotation, and one with y of 1 is a half turn about
            // the Y axis; both are compared to 4 decimal places.
            Assert.Equal(1f, mine.Chiclet.transform.localRotation.w, 4);
            Assert.Equal(1f, theirs.Chiclet.transform.localRotation.y, 4);
        }
    }
}
