/*
 * Mirror network manager whose server-start override has an empty body.
 */
using Mirror;
using UnityEngine;

public class CustomNetworkManager : NetworkManager
{

    public override void OnStartServer()
    {
    }
}
