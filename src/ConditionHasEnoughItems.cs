/*
 * Condition that finds a loaded Item asset whose name equals parameters[0] and checks the local
 * player's bigInventory holds at least parameters[1] of it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mirror;

public class ConditionHasEnoughItems
{
    public static bool Condition(List<string> parameters)
    {
        Item item = Resources.FindObjectsOfTypeAll<Item>().Where(x => x.name == parameters[0]).FirstOrDefault();
        if (item == null)
            return false;
        return NetworkClient.localPlayer.GetComponent<PlayerInventory>().bigInventory.GetAmoutOfItemInInventory(item) >= int.Parse(parameters[1]);
    }
}
