/*
 * Xunit tests for signing in and for the transaction layer, each run against a fresh GameHarness.
 * The login tests fill the EmailLoginPopup fields or send its Facebook message, then wait for the
 * OK alert through AwaitAlert. The transaction tests install handlers and fault settings on the
 * harness server, then count the calls that get served, the failures recorded in the stats, or the
 * batches that are sent.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void TheLoginFormShowsItsErrorsAndAWrongPasswordGetsTheLoginError()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            EmailLoginPopup popup = EmailLoginPopup.Open();
            Engine.Frame();

            // An empty form shows both "enter" errors.
            Assert.Equal(new[] { "Please enter your email.", "Please enter your password." }, TryLogin(popup, "", ""));
            // "bob@nowhere" fails the email check, and "abc" is 3 characters, one short of the
            // minimum of 4.
            Assert.Equal(new[] { "That email address is not valid.", "Your password needs at least 4 characters." }, TryLogin(popup, "bob@nowhere", "abc"));
            // Input that passes both field checks shows no field errors; the wrong password is
            // reported only in the alert afterwards.
            Assert.Equal(new string[] { null, null }, TryLogin(popup, "town@example.com", "wrong1"));

            Assert.Equal("That email and password do not match an account.", AwaitAlert(game).BodyText.text);
            Assert.NotEqual("utown", GameState.Authentication.PlatformUserId);
        }
    }

    [Fact]
    public void ASeededEmailAndPasswordLoadThatAccountAndTheRestartBootsIntoIt()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            MainGame firstSession = ServiceLocator.MainGame;
            EmailLoginPopup popup = EmailLoginPopup.Open();
            Engine.Frame();
            popup.EmailTextField.Text = "town@example.com";
            popup.PasswordTextField.Text = "secret1";
            // KeyboardDone submits the form without a login click.
            tk2dUIManager.Instance.KeyboardDone();

            OKPopupBehavior alert = AwaitAlert(game);
            Assert.Equal("Welcome Back", alert.TitleText.text);
            Assert.Equal("TownTester", GameState.Authentication.ScreenName);
            // Confirming the welcome alert restarts the game, so ServiceLocator.MainGame becomes a
            // new instance.
            alert.SendMessage("OnOkClicked");
            Engine.Frame();
            game.RunUntil(() => Object.FindObjectOfType<ChatView>() != null);
            Engine.Run(1);

            Assert.NotSame(firstSession, ServiceLocator.MainGame);
            Assert.Equal("utown", GameState.Authentication.PlatformUserId);
            // Only one ChatView may be left after the restart.
            Assert.Single(Object.FindObjectsOfType<ChatView>());
        }
    }

    [Fact]
    public void FacebookWithoutASessionEndsInOneErrorAlertATap()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            EmailLoginPopup popup = EmailLoginPopup.Open();
            Engine.Frame();
            // With no Facebook session open, the first tap shows an error alert; the test
            // dismisses it and taps again.
            popup.SendMessage("OnFbClicked");
            AwaitAlert(game).SendMessage("OnOkClicked");
            Engine.Frame();
            popup.SendMessage("OnFbClicked");
            Engine.Frame();

            // After the second tap exactly one OK alert exists, and it carries the connect error.
            OKPopupBehavior[] alerts = Object.FindObjectsOfType<OKPopupBehavior>();
            Assert.Single(alerts);
            Assert.Equal("Could not connect to Facebook.", alerts[0].BodyText.text);
        }
    }

    [Fact]
    public void GameSettingsInRepliesChangeTheLiveValuesFromSignInOn()
    {
        using (GameHarness game = new GameHarness())
        {
            // Settings are placed on the server before the boot, and GameState.Player is cleared
            // so the boot builds a new player.
            game.Server.GameSettings["RATE_APP_INCENTIVE_ENABLED"] = false;
            game.Server.GameSettings["GLOBAL_MONSTER_XP_MOD"] = 2.5;
            game.Server.GameSettings["PVP_WEEKLY_SEASON"] = 7;
            game.Server.GameSettings["FRIENDS_DIRTY_BIT"] = true;
            GameState.Player = null;
            game.Boot();
            game.Server.Handlers["test.echo"] = call => new Dictionary<string, object>();
            // A round trip through a dummy "test.echo" call carries the game settings in the
            // server's reply.
            game.Send(new BaseTransaction("test", "echo"));

            Assert.Equal("Would you rate the game in the store?", RateAppPopup.Open(null, null).BodyText.text);
            Assert.Equal(2.5, GameConstants.GLOBAL_MONSTER_XP_MOD);
            Assert.Equal(7, ServiceLocator.PvpManager.weeklySeason);
            Assert.True(GameState.Player.HasNewFriends);
            // FriendsDirtyBit is static game state, so it is reset here so it does not carry into
            // other tests.
            GameState.FriendsDirtyBit = false;
        }
    }

    [Fact]
    public void ABadHashOrAnErrorCodeIsRetriedAndCountedAndAppDownShowsTheMaintenanceMessage()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            int served = 0;
            game.Server.Handlers["test.echo"] = call => { served++; return new Dictionary<string, object>(); };

            // One bad-hash reply makes the client send the call again, so the handler runs twice.
            game.Server.BadHashReplies = 1;
            game.Send(new BaseTransaction("test", "echo"));
            Assert.Equal(2, served);

            // With error code 5 the handler runs once more, taking the count to 3, and a single
            // "Call refused" failure is counted for test.echo.
            game.Server.ErrorCodes["test.echo"] = 5;
            game.Send(new BaseTransaction("test", "echo"));
            Assert.Equal(3, served);
            Assert.Equal(1, ServiceLocator.Stats.Counts["SYSTEM.TransactionFailed.test.echo.Call refused"]);

            game.Server.AppDownReplies = 1;
            // This transaction is only queued, and the app-down reply then shows the maintenance
            // alert.
            new BaseTransaction("test", "echo").queue();
            Assert.Equal("Server Maintenance", AwaitAlert(game).TitleText.text);
        }
    }

    [Fact]
    public void AFacebookIdWithNoAccountSaysSoAndKeepsTheDevicesAccount()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            string userId = GameState.Authentication.PlatformUserId;
            EmailLoginPopup popup = EmailLoginPopup.Open();
            Engine.Frame();
            FacebookManager.OpenSession();
            Facebook.instance.Me = new FacebookMeResult { id = "fb_nobody" };
            // The Facebook session and the Me result are static, so the finally block clears them
            // even when an assertion fails.
            try
            {
                popup.SendMessage("OnFbClicked");

                Assert.Equal("No Account", AwaitAlert(game).TitleText.text);
                Assert.Equal(userId, GameState.Authentication.PlatformUserId);
                // The device's account stays in place, and no Facebook mapping is stored in
                // PlayerPrefs.
                Assert.NotEqual("fb", PlayerPrefs.GetString("UserMappingType"));
            }
            finally
            {
                FacebookManager.IsSessionOpen = false;
                Facebook.instance.Me = null;
            }
        }
    }

    [Fact]
    public void ALongQueueGoesOutInBatchesOfAtMostTheMaximumSize()
    {
        using (GameHarness game = new GameHarness())
        {
            game.Boot();
            Dictionary<string, int> batches = new Dictionary<string, int>();
            game.Server.Handlers["test.echo"] = call =>
            {
                string id = call.Batch["batchId"].ToString();
                // GetValueOrDefault gives 0 for a batch id seen for the first time, so each
                // batch's count starts at 1.
                batches[id] = batches.GetValueOrDefault(id) + 1;
                return new Dictionary<string, object>();
            };
            // The maximum number of transactions is queued, plus one more sent, so a maximum-size
            // batch and then a batch of 1 are expected.
            for (int i = 0; i < GameConstants.TRANSACTION_MAX_BATCH_SIZE; i++)
            {
                new BaseTransaction("test", "echo").queue();
            }
            game.Send(new BaseTransaction("test", "echo"));

            Assert.Equal(new[] { GameConstants.TRANSACTION_MAX_BATCH_SIZE, 1 }, new List<int>(batches.Values));
        }
    }

    /// <summary>
    /// Returns the text of the email and password error labels, with null for any label that is
    /// hidden.
    /// </summary>
    private static string[] TryLogin(EmailLoginPopup popup, string email, string password)
    {
        popup.EmailTextField.Text = email;
        popup.PasswordTextField.Text = password;
        popup.SendMessage("OnLoginClicked");
        return new[] { Shown(popup.EmailErrorGO), Shown(popup.PasswordErrorGO) };
    }

    private static string Shown(GameObject error)
    {
        return error.activeSelf ? error.GetComponent<tk2dTextMesh>().text : null;
    }

    private static OKPopupBehavior AwaitAlert(GameHarness game)
    {
        // Waits for an OK alert to appear, then runs one more frame before returning it.
        game.RunUntil(() => Object.FindObjectOfType<OKPopupBehavior>() != null);
        Engine.Frame();
        return Object.FindObjectOfType<OKPopupBehavior>();
    }
}
