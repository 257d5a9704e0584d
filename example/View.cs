using System;
using System.Linq;
using TMPro;
using UnityEngine;

public static partial class World
{
    /// <summary>What a player would see: name, life, stamina, hotbar and messages.</summary>
    public static void Print(GameObject player)
    {
        PlayerHability hability = player.GetComponent<PlayerHability>();
        PlayerInventory inventory = player.GetComponent<PlayerInventory>();
        Console.WriteLine($"Player {player.GetComponent<PlayerController>().username}: life {hability.GetLife()}, stamina {hability.GetStaminaPlayer()}");
        Console.WriteLine("Hotbar: " + string.Join(", ", inventory.InventorySystem.InventorySlots.Select(s => s.ItemData == null ? "-" : s.ItemData.itemName + " x" + s.StackSize)));
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.isActiveAndEnabled && t.text != ""))
            Console.WriteLine($"  {text.transform.parent?.name}/{text.name}: {text.text}");
        foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.isActiveAndEnabled && t.text != ""))
            Console.WriteLine($"  {text.name}: {text.text.Replace("\n", " | ")}");
    }
}
