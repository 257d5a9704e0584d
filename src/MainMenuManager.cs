using Mirror;
using UnityEngine;

/// <summary>
/// The main menu's choices for the session: the network manager that runs it, a new world or the save
/// selected, and the lobby to join.
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    public static MainMenuManager instance;

    public NetworkManager networkManagerSteam;
    public string saveNameLobby;
    public bool newLobby;
    public string lobbyIDToJoin;

    void Awake()
    {
        instance = this;
        networkManagerSteam = GameObject.FindGameObjectWithTag("NetworkManagerSteam").GetComponent<NetworkManager>();
    }
}
