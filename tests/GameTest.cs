using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// A test of a job starts from the world the example builds: a fresh engine, the main menu, Play, the
/// hosted world with the host's player. Saves go to a folder of the test's own.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    protected GameObject player;

    protected GameTest()
    {
        Application.persistentDataPath = dataFolder;
    }

    protected GameObject StartWorld() => player = World.StartHostedWorld();

    protected static void Run(float seconds) => Host.Run(seconds);
    protected static void Frame() => Host.Frame(0.02f);

    /// <summary>The script errors logged so far, one line each.</summary>
    protected static string Errors() => string.Join("\n", Host.Errors.Select(e => e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0]).Distinct());

    public void Dispose()
    {
        if (NetworkServer.active) NetworkManager.singleton?.StopHost();
        Host.Reset();
        if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
    }
}
