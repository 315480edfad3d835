/*
 * Checks purchases, offers and the shop screens against platform stores whose payments end unpaid
 * unless GoogleIAB.Paid is set. Each test boots its own harness. Where needed, it waits for a
 * store's Init callback or product list before buying. Buy fires several purchases back to back
 * and gathers their results through callbacks, which shows how a store treats one purchase still
 * running. Static switches (GoogleIAB.Paid, GameConstants.CAN_BUY_PREMIUMGEMS) are reset in
 * finally blocks so later tests see their defaults. Gems are expected to stay at 50 after every
 * purchase that ends unpaid.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Stands in as the object a popup notifies by message name. OnPaid is only reached through
    /// SendMessage.
    /// </summary>
    private class Receiver : MonoBehaviour
    {
        public bool Paid;

        void OnPaid()
        {
            Paid = true;
        }
    }

    private static T Template<T>(string id) where T : Component
    {
        // Reads a component from the entity template registered under the id, not from an object
        // in the scene.
        return ServiceLocator.EntityTemplates.getEntityTemplateByName(id).GetComponent<T>();
    }

    private static T Popup<T>(string name) where T : Component
    {
        GameObject go = GameObject.Find(name);
        // Returns null when no object has the name, so callers can wait on it with RunUntil.
        return go == null ? null : go.GetComponent<T>();
    }

    private static double Gems()
    {
        return GameState.Player.GetResourceValue("e_resource_premiumgem");
    }

    private static List<IAPResult> Buy(GameHarness game, IIAPManager store, InAppPurchaseComponent iap, int times)
    {
        List<IAPResult> results = new List<IAPResult>();
        // All purchases are started before any can finish. The results list fills in callback
        // order, so the first result is whichever store call reports back first.
        for (int i = 0; i < times; i++)
        {
            store.BeginPurchase(iap, results.Add, null);
        }
        game.RunUntil(() => results.Count == times);
        return results;
    }

    private static IIAPManager Ready(GameHarness game, IIAPManager store)
    {
        bool ready = false;
        // Init reports readiness through its callback. Product lists are read only after that.
        store.Init(delegate { ready = true; });
        game.RunUntil(() => ready);
        return store;
    }

    [Fact]
    public void EachStoreListsItsGemPacksAndEndsAPurchaseUnpaidRefusingASecondWhileOneRuns()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            IIAPManager google = ServiceLocator.IAP;
            // The boot-time store has loaded once its first product has a formatted price.
            game.RunUntil(() => google.GetAvailablePurchases().Count > 0 && google.GetAvailablePurchases()[0].FormattedPrice != null);
            IIAPManager kindle = Ready(game, new KindleIAPManager());
            IIAPManager editor = Ready(game, new EditorIAPManager());

            Assert.Equal("gems_100", google.GetAvailablePurchases()[0].SkuName);
            Assert.Equal("100 Gems", google.GetAvailablePurchases()[0].ItemName);
            Assert.Equal("$0.99", kindle.GetAvailablePurchases()[0].FormattedPrice);
            Assert.Equal(new[] { "ios.gems_100", "ios.gems_550" }, editor.GetAvailablePurchases().ConvertAll(i => i.SkuName));
            // An iOS manager that was never initialised lists no purchases.
            Assert.Empty(new IOSIAPManager().GetAvailablePurchases());

            InAppPurchaseComponent pack = google.GetAvailablePurchases()[0];
            foreach (IIAPManager store in new IIAPManager[] { google, kindle })
            {
                // The second purchase is refused at once while the first is running, so its
                // refusal is results[0]. The first then ends unsuccessful because nothing is paid.
                List<IAPResult> results = Buy(game, store, pack, 2);
                Assert.Equal("Purchase already in progress", results[0].Message);
                Assert.False(results[1].Successful);
            }
            // Each of these stores ends a single purchase unsuccessfully, even the editor store
            // with its own product.
            foreach (IIAPManager store in new IIAPManager[] { new IOSIAPManager(), new WebIAPManager(), editor })
            {
                Assert.False(Buy(game, store, editor.GetAvailablePurchases()[0], 1)[0].Successful);
            }
            // 50 gems is what a new account holds in these tests, so no purchase above granted
            // any.
            Assert.Equal(50, Gems());
        }
    }

    [Fact]
    public void APurchaseWithoutACallbackLeavesEachStoreFreeForTheNext()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            game.RunUntil(() => ServiceLocator.IAP.GetAvailablePurchases().Count > 0);
            IIAPManager kindle = Ready(game, new KindleIAPManager());
            InAppPurchaseComponent pack = ServiceLocator.IAP.GetAvailablePurchases()[0];

            // GoogleIAB.Paid is static. It is reset in finally so a failed assertion cannot leave
            // later tests paying.
            GoogleIAB.Paid = true;
            try
            {
                // With no callback, the purchase still has to end and take down the waiting
                // screen.
                ServiceLocator.IAP.BeginPurchase(pack, null, null);
                game.RunUntil(() => GameObject.Find("WaitingScreen") == null);
            }
            finally
            {
                GoogleIAB.Paid = false;
            }
            kindle.BeginPurchase(pack, null, null);
            game.RunUntil(() => GameObject.Find("WaitingScreen") == null);

            // A new purchase on each store is not refused as already running, so the callback-less
            // purchase released the store's busy state.
            foreach (IIAPManager store in new IIAPManager[] { ServiceLocator.IAP, kindle })
            {
                List<IAPResult> results = Buy(game, store, pack, 1);
                Assert.NotEqual("Purchase already in progress", results[0].Message);
            }
        }
    }

    [Fact]
    public void ANewsEntryWithoutAShopPageOpensTheShopFrontAfterOneWithAPage()
    {
        using (GameHarness game = new GameHarness())
        {
            // Two Android news entries: "gems" names the "Treasures" page in actionParam, while
            // "shop" has no actionParam.
            game.Server.GameSettings["MOTDV2_MATRIX"] = "{\"Platforms\": {\"Android\": {" +
                "\"gems\": {\"asset\": \"a\", \"promo\": \"Gems\", \"title\": \"Gems\", \"body\": \"\", \"startTime\": 1500100000, \"endTime\": 2000000000, \"forceOpen\": false, \"action\": \"OpenShopPage\", \"actionParam\": \"Treasures\"}, " +
                "\"shop\": {\"asset\": \"a\", \"promo\": \"Shop\", \"title\": \"Shop\", \"body\": \"\", \"startTime\": 1500000000, \"endTime\": 2000000000, \"forceOpen\": false, \"action\": \"OpenShopPage\"}}}}";
            game.Boot();
            MOTDPopupBehavior news = MOTDPopupBehavior.Open();
            Engine.Frame();
            MOTDButton[] entries = GameObject.Find("MOTDPopup/ScrollPanel").GetComponentsInChildren<MOTDButton>();
            // Both entries are clicked in turn before the popup's OpenShopPage runs. The expected
            // "StoreFront" shows that the last choice, an entry with no page, wins over the
            // earlier page.
            entries[0].SendMessage("OnClick");
            entries[1].SendMessage("OnClick");
            news.SendMessage("OpenShopPage");
            game.RunUntil(() => Popup<ShopPopup>("ShopPopup") != null);

            Assert.Equal("StoreFront", Popup<ShopPopup>("ShopPopup").CurrentTab);
        }
    }

    [Fact]
    public void APaidGooglePurchaseIsRecordedAndSentForConfirmationButGrantsNoGemsItself()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            List<Dictionary<string, object>> confirms = new List<Dictionary<string, object>>();
            GameServer.CallHandler refuse = game.Server.Handlers["iap.confirmAndroid"];
            // The original handler is still called after the arguments are recorded, so the
            // confirmation is refused as before.
            game.Server.Handlers["iap.confirmAndroid"] = call => { confirms.Add(call.Args); return refuse(call); };
            game.RunUntil(() => ServiceLocator.IAP.GetAvailablePurchases().Count > 0);

            GoogleIAB.Paid = true;
            try
            {
                IAPResult result = Buy(game, ServiceLocator.IAP, ServiceLocator.IAP.GetAvailablePurchases()[0], 1)[0];
                // A no-op echo call is sent before the assertions. The confirmation request must
                // have reached the handler by then, because confirms[0] is read.
                game.Server.Handlers["test.echo"] = call => new Dictionary<string, object>();
                game.Send(new BaseTransaction("test", "echo"));

                Assert.True(result.Successful);
                // The purchase order is recorded under the signature sent for confirmation and
                // keeps the "gems_100" sku.
                Assert.Equal("gems_100", GameState.Player.GetPurchaseOrderById((string)confirms[0]["signature"]).Sku);
                // A paid store purchase alone grants nothing. Gems stay at 50 because the
                // confirmation was refused.
                Assert.Equal(50, Gems());
            }
            finally
            {
                GoogleIAB.Paid = false;
            }
        }
    }

    [Fact]
    public void AnOffersBadgeAndSaleWindowShowItAndBuyingItEndsUnpaid()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            LtoTownBadge badge = Popup<LtoTownBadge>("TownScene/TownElements/LtoBadge");
            // The badge fills its text on a later frame.
            Engine.Frame();
            Assert.Equal("Starter!", badge.BadgeText.text);
            Assert.Equal("2d 23h", badge.ExpiryText.text);

            badge.OnBadgeClicked();
            Engine.Frame();
            LtoPopup popup = Popup<LtoPopup>("LtoPopup");
            Assert.Equal("80% OFF", popup.DiscountPercentageText.text);
            Assert.Equal("Usually 24.99", popup.OldPrice.text);
            Assert.Equal("$4.99", popup.PurchaseValueText.text);
            Assert.Equal(new[] { "300", "5,000x", "10x" }, popup.BundleAmounts.GetRange(0, 3).ConvertAll(b => b.GetComponent<tk2dTextMesh>().text));
            Assert.Equal("<black>Ends in 2d 23h", popup.ExpiryText.text);

            // Buying the offer ends unpaid: no gems are added and the purchase counter for
            // "e_lto_starter_purchased" stays 0.
            popup.OnPurchaseClicked();
            game.RunUntil(() => GameObject.Find("WaitingScreen") == null);
            Assert.Equal(50, Gems());
            Assert.Equal(0, GameState.Player.GetCounterValue("e_lto_starter_purchased"));

            // Buying the offer from the shop's first Treasures entry also ends unpaid, and no
            // flyup status text appears.
            ShopPopup.Open("Treasures").Entries[0].GetComponent<LtoTreasureItemEntry>().OnBuyButtonClicked();
            game.RunUntil(() => GameObject.Find("WaitingScreen") == null);
            Assert.Null(GameObject.Find("FlyupStatusText"));
            Assert.Equal(50, Gems());
        }
    }

    [Fact]
    public void AnOffersUsualPriceUndoesTheDiscountOnTheStorePriceAndIsEmptyWithoutOne()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            // The usual price is worked out from the store's loaded price, so the product list
            // must be ready first.
            game.RunUntil(() => ServiceLocator.IAP.GetAvailablePurchases().Count > 0);
            LimitedTimeOfferComponent flashsale = Template<LimitedTimeOfferComponent>("e_lto_flashsale");

            Assert.Equal("9.99", flashsale.GetOfferUsualPrice());
            // The iOS gem product is not among this store's loaded products, so it has no price to
            // undo and the result is empty.
            Assert.Equal("", flashsale.GetOfferUsualPrice(Template<InAppPurchaseComponent>("e_iap_ios_gems_100")));
        }
    }

    [Fact]
    public void PremiumSpendSendsSuccessWithEnoughGemsElseOpensTheShopOrTheOutOfResourcePopup()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            // 30 gems is within the starting 50, so confirming succeeds and the target receives
            // the success message.
            PremiumSpendPopup spend = PremiumSpendPopup.Open("e_resource_premiumgem", 30);
            // The popup tells OnCloseTarget of a successful spend with the message named in
            // OnClosePurchaseSuccessfulMessageName.
            spend.OnCloseTarget = new GameObject("Caller").AddComponent<Receiver>().gameObject;
            spend.OnClosePurchaseSuccessfulMessageName = "OnPaid";
            Engine.Frame();
            spend.SendMessage("OnOkayClicked");
            Assert.True(spend.OnCloseTarget.GetComponent<Receiver>().Paid);

            // 80 is more than the 50 held, so confirming opens the shop on its Treasures tab.
            PremiumSpendPopup.Open("e_resource_premiumgem", 80);
            Engine.Frame();
            Popup<PremiumSpendPopup>("PremiumSpendPopup").SendMessage("OnOkayClicked");
            Assert.Equal("Treasures", Popup<ShopPopup>("ShopPopup").CurrentTab);

            // When gems cannot be bought, the same shortfall opens the out-of-currency popup for
            // the full 80. The static flag is restored in finally.
            GameConstants.CAN_BUY_PREMIUMGEMS = false;
            try
            {
                PremiumSpendPopup.Open("e_resource_premiumgem", 80);
                Engine.Frame();
                Popup<PremiumSpendPopup>("PremiumSpendPopup").SendMessage("OnOkayClicked");
                Assert.Equal(80, Popup<OutOfResourcePopupBehavior>("OutOfCurrencyPopup").AmountRequired);
            }
            finally
            {
                GameConstants.CAN_BUY_PREMIUMGEMS = true;
            }
        }
    }

    [Fact]
    public void TheDevStoreSaysPurchasesAreDisabledAndGrantsNothing()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            // The dev store's third pack reports that purchases are disabled and leaves gems at
            // 50.
            PremiumCurrencyStorePopupBehavior.Open().SendMessage("OnPackOption3Clicked");
            Engine.Frame();

            Assert.Equal("IAP Disabled", Popup<OKPopupBehavior>("OKPopup").TitleText.text);
            Assert.Equal(50, Gems());
        }
    }

    [Fact]
    public void AQuickBuyTakesTheCostAndGivesTheItemElseOpensTheOutOfResourcePopupForTheShortfall()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            // The server's resource map for this account is read once and watched for the purchase
            // to arrive.
            Dictionary<string, object> stored = game.Server.Store.Accounts.GetSubtree(GameState.Authentication.PlatformUserId).GetSubtree("player").GetSubtree("resources");

            // The quick buy costs all 50 gems and raises library capacity to 40 on both client and
            // server. The server stores it as a double.
            ImpulseBuyPopup.Open("e_consumable_library_capacity_10", null, null).OnBuyClicked();
            game.RunUntil(() => System.Convert.ToDouble(stored["e_resource_premiumgem"]) == 0);
            Assert.Equal(0, Gems());
            Assert.Equal(40, GameState.Player.GetResourceValue("e_resource_library_capacity"));
            Assert.Equal(40.0, stored["e_resource_library_capacity"]);

            // With 0 gems, the second buy asks for its whole 50 gem cost in the out-of-currency
            // popup.
            ImpulseBuyPopup.Open("e_consumable_library_capacity_10", null, null).OnBuyClicked();
            OutOfResourcePopupBehavior oor = Popup<OutOfResourcePopupBehavior>("OutOfCurrencyPopup");
            Assert.Equal(50, oor.AmountRequired);
            Assert.Equal("e_resource_premiumgem", oor.ResourceRequired);
        }
    }

    [Fact]
    public void TheShopOpensOnATabShowingThatShelfWithTheLiveEventsCardPack()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            game.RunUntil(() => ServiceLocator.IAP.GetAvailablePurchases().Count > 0);

            ShopPopup shop = ShopPopup.Open("Heroes");
            // The Heroes shelf lists the capacity item and then the bounty hunter card packs, one
            // multi pack and one single.
            Assert.Equal(new[] { "e_consumable_library_capacity_10", "e_card_pack_expansion_bountyhunters_multi", "e_card_pack_expansion_bountyhunters" }, shop.Entries.ConvertAll(e => e.name));
            shop.ShowTab("Treasures");
            // The Treasures shelf puts the flash sale first, then only the Android gem packs that
            // match the booted store.
            Assert.Equal(new[] { "e_lto_flashsale", "e_iap_android_gems_100", "e_iap_android_gems_550", "e_iap_android_gems_1200" }, shop.Entries.ConvertAll(e => e.name));
            // An unknown tab name falls back to "StoreFront".
            shop.ShowTab("NoSuchTab");
            Assert.Equal("StoreFront", shop.CurrentTab);
        }
    }
}
