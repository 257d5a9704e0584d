/*
 * Condition true when the local player's username equals the given name exactly, case-sensitively.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class ExampleCondition
{
    //parameters: [0] = player name
    public static bool Condition(List<string> parameters)
    {
        return parameters[0] == NetworkClient.localPlayer.GetComponent<PlayerController>().username;
    }
}
