using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as play does, against its own server stand-in on a free port, with a fresh
/// device (PlayerPrefs folder) and a freshly seeded store for each test.
/// </summary>
public class GameHarness : IDisposable
{
    public Server Server;

    public GameHarness()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "environment.json"),
            "{\"ENVIRONMENT\": \"test\", \"BUILD_VARIANT\": \"GooglePlay\", \"PLATFORM\": \"Android\", " +
            "\"BASE_SERVER_URL\": \"http://127.0.0.1:" + port + "/\", \"BASE_STATIC_URL\": \"http://127.0.0.1:" + port + "/static/\"}");
        Server = new Server(port);
        Server.Start();
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
        BaseUpdateable.ClearAll();
        GameState.CrossSceneState = new CrossSceneState();
        Engine.Reset();
        Program.SetUpEngine();
    }

    /// <summary>
    /// Starts the game at the preloader and runs it until the town is shown.
    /// </summary>
    public void Boot()
    {
        Engine.LoadScene("Preloader");
        RunUntil(() => ServiceLocator.SceneManager != null && ServiceLocator.SceneManager.ActiveScene == "TownScene");
    }

    public void RunUntil(Func<bool> condition, float maxSeconds = 60)
    {
        for (float t = 0; t < maxSeconds; t += Engine.FrameTime)
        {
            if (condition())
            {
                return;
            }
            Engine.Frame();
        }
        Assert.True(condition(), "the game did not get there in " + maxSeconds + " s of game time; scene " + (ServiceLocator.SceneManager != null ? ServiceLocator.SceneManager.ActiveScene : "none") + ", popups " + (ServiceLocator.Popups != null ? ServiceLocator.Popups.PopupsOpened : 0));
    }

    /// <summary>
    /// Queues a transaction and runs the game until its reply has been handled.
    /// </summary>
    public T Send<T>(T transaction) where T : BaseTransaction
    {
        bool answered = false;
        TransactionSuccessHandler previous = transaction.SuccessCallback;
        transaction.SuccessCallback = t => { answered = true; if (previous != null) previous(t); };
        transaction.queue();
        RunUntil(() => answered);
        return transaction;
    }

    public void Dispose()
    {
        Engine.Reset();
        Server.Stop();
    }
}
