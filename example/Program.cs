using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: does Unity's part. Boots into the main menu, presses Play, lets the world load and the host
/// start, then plays a little and prints what the player sees.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-example-save");
        World.Register();
        World.Boot();
        Console.WriteLine("Main menu: " + GameObject.Find("MainMenuCanvas").name);
        GameObject player = World.Play();
        Console.WriteLine("World loaded: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        World.Print(player);
        Console.WriteLine("Players: " + GameObject.FindGameObjectsWithTag("Player").Length + " UI: " + UnityEngine.Object.FindObjectsOfType<UIManager>().Length);
        Host.Run(2f);
        World.Print(player);
        foreach (var e in Host.Errors.GroupBy(e => e.GetType().Name + ": " + e.Message + string.Join(" | ", (e.StackTrace ?? "").Split('\n').Take(4))))
            Console.WriteLine($"Script error x{e.Count()}: {e.Key}");
    }
}
