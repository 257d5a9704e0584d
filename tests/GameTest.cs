using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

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

    /// <summary>Play, then the slot of a saved world, in the main menu.</summary>
    protected static void SelectSave(string world)
    {
        Transform canvas = GameObject.Find("MainMenuCanvas").transform;
        canvas.Find("MainMenu/PlayButton").GetComponent<Button>().Click();
        Slot(world).GetComponent<Button>().Click();
    }

    /// <summary>The play panel's slot of a saved world, if it lists one.</summary>
    protected static SavePrefabScript Slot(string world) =>
        GameObject.Find("MainMenuCanvas").transform.Find("PlayMenu/Saves").GetComponentsInChildren<SavePrefabScript>(true).FirstOrDefault(s => s.textName == world);

    /// <summary>Worlds saved before the game starts, so that the menu lists them.</summary>
    protected void Saved(params string[] worlds)
    {
        foreach (string world in worlds) Directory.CreateDirectory(Path.Combine(dataFolder, world));
    }

    /// <summary>A left click on a slot (a modifier key held if given): the mouse goes there, presses, releases.</summary>
    protected static void Click(InventorySlotUI slot, Key modifier = Key.None)
    {
        if (modifier != Key.None) Keyboard.current.Press(modifier);
        Mouse.current.Move(slot.transform.position);
        Mouse.current.leftButton.Press();
        Frame();
        Mouse.current.leftButton.Release();
        slot.GetComponent<Button>().Click();
        if (modifier != Key.None) Keyboard.current.Release(modifier);
    }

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
