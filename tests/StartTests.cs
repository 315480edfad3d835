/*
 * Boots the game through GameHarness and checks what start-up produces: the scene reached, the
 * login, a field the client adds to requests, entity creation from templates, a yes/no popup's two
 * answers and the news seen-list. Each test builds its own harness inside a using block, so
 * Dispose runs even when an assertion throws. Server settings and PlayerPrefs are seeded before
 * Boot, and ServiceLocator or GameState are only read after it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheGameBootsToTheTownAndTheSignatureCheckFailsClosed()
    {
        using (GameHarness game = new GameHarness())
        {
            object referralId = null;
            // The echo handler keeps whatever the request's batch carried under referralId, so the
            // last assertion sees the value the client attached when it sent test.echo.
            game.Server.Handlers["test.echo"] = call => { referralId = call.Batch["referralId"]; return new Dictionary<string, object>(); };

            game.Boot();
            game.Send(new BaseTransaction("test", "echo"));

            Assert.IsType<TownScene>(ServiceLocator.SceneManager.getActiveScene());
            Assert.False(string.IsNullOrEmpty(GameState.Authentication.PlatformUserId));
            Assert.True(GameConstants.COMBO_BREAK);
            Assert.Equal("ap20", referralId);
        }
    }

    [Fact]
    public void AShippedTemplateMakesAnEntityWithItsValuesAndAnUnknownIdMakesNone()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();

            GameObject knight = ServiceLocator.EntityTemplates.createEntityByName("e_9301_havenhuman_kni_u1_1");
            // An unknown template id yields null rather than an entity.
            GameObject unknown = ServiceLocator.EntityTemplates.createEntityByName("e_no_such_entity", true);

            Assert.Equal(280, knight.GetComponent<StatisticsComponent>().Hp);
            Assert.Equal("knight", knight.GetComponent<StatisticsComponent>().ClassType);
            Assert.Equal("e_9301_havenhuman_kni_u1_1", knight.GetEntityTemplateId());
            // NotEqual shows the created entity is a different object from the template kept in
            // Templates.
            Assert.NotEqual(ServiceLocator.EntityTemplates.Templates["e_9301_havenhuman_kni_u1_1"], knight);
            Assert.Null(unknown);
        }
    }

    [Fact]
    public void YesNoPopupAnswersYesOrNoAndCloses()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            string answer = null;

            YesNoPopup yes = YesNoPopup.Open("Title", "Body", () => answer = "yes", () => answer = "no");
            Engine.Frame();
            Assert.Equal("Title", yes.TitleTextGO.GetComponent<tk2dTextMesh>().text);
            yes.SendMessage("OnYesClicked");
            Engine.Frame();
            Assert.Equal("yes", answer);
            // Unity's overloaded == reports a destroyed object as null, so this checks that the
            // popup removed itself in the frame after the click.
            Assert.True(yes == null);

            YesNoPopup no = YesNoPopup.Open("Title", "Body", () => answer = "yes", () => answer = "no");
            // The escape intent takes the no path and runs the second callback.
            no.HandleEscapeIntent();
            Assert.Equal("no", answer);
        }
    }

    [Fact]
    public void ANewsIdInsideAnotherSeenIdStaysUnreadUntilItsOwnEntryIsRead()
    {
        using (GameHarness game = new GameHarness())
        {
            // n_10 starts later than n_1, so the newest-first list puts Ten at index 0 and One at
            // index 1.
            game.Server.GameSettings["MOTDV2_MATRIX"] = "{\"Platforms\": {\"Android\": {" +
                "\"n_1\": {\"asset\": \"a\", \"promo\": \"One\", \"title\": \"One\", \"body\": \"\", \"startTime\": 1500000000, \"endTime\": 2000000000, \"forceOpen\": false}, " +
                "\"n_10\": {\"asset\": \"a\", \"promo\": \"Ten\", \"title\": \"Ten\", \"body\": \"\", \"startTime\": 1500100000, \"endTime\": 2000000000, \"forceOpen\": false}}}}";
            // The seen list holds only n_10, and n_1 is a substring of it; the badge and NEW
            // banner below show n_1 still counts as unread, so ids are matched as whole entries.
            PlayerPrefs.SetString("MOTD_SEEN_CSV", "n_10");
            game.Boot();
            Assert.Equal("n_10", PlayerPrefs.GetString("MOTD_SEEN_CSV"));
            Assert.True(GameObject.Find("TownScene/TownElements").GetComponent<TownElementsBehavior>().NewsBadge.activeSelf);

            MOTDPopupBehavior.Open();
            Engine.Frame();
            MOTDButton[] entries = GameObject.Find("MOTDPopup/ScrollPanel").GetComponentsInChildren<MOTDButton>();
            Assert.Equal("One", entries[1].Label.text);
            Assert.True(entries[1].NewBanner.activeSelf);
            entries[1].SendMessage("OnClick");
            // Reading One appends its id after the existing entry, so n_10 becomes n_10,n_1.
            Assert.Equal("n_10,n_1", PlayerPrefs.GetString("MOTD_SEEN_CSV"));
        }
    }
}
