using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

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

        // The player says hello, gives itself wood through the chat and walks forward for a second.
        Chat chat = UnityEngine.Object.FindObjectOfType<Chat>();
        var input = (UnityEngine.UI.InputField)chat.Get("chatInput");
        input.text = "hello";
        chat.OnSubmit();
        input.text = "/give Host Wood 5";
        chat.OnSubmit();
        Vector3 start = player.transform.position;
        player.GetComponent<PlayerController>().InputMove(new InputAction.CallbackContext(null, InputActionPhase.Performed, new Vector2(0, 1)));
        Host.Run(1f);
        player.GetComponent<PlayerController>().InputMove(new InputAction.CallbackContext(null, InputActionPhase.Performed, Vector2.zero));
        Console.WriteLine($"Walked {Vector3.Distance(start, player.transform.position):F1} m");
        World.Print(player);
        foreach (var e in Host.Errors.GroupBy(e => e.GetType().Name + ": " + e.Message + string.Join(" | ", (e.StackTrace ?? "").Split('\n').Take(4))))
            Console.WriteLine($"Script error x{e.Count()}: {e.Key}");
    }
}
