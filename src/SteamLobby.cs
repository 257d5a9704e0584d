using Mirror;
using UnityEngine;

/// <summary>
/// Hosts or joins a session through the NetworkManager beside it. hostAddress2 names the world's save
/// folder, nameUser the local player, nbPlayer counts the players in the session.
/// </summary>
public class SteamLobby : MonoBehaviour
{
    public static SteamLobby instance;

    public string hostAddress2;
    public string nameUser = "Player";
    public int nbPlayer;

    private NetworkManager networkManager;

    /// <summary>
    /// The menu scene's copy of the manager destroys itself when one is kept from an earlier session: the
    /// kept one stays the one used.
    /// </summary>
    void Awake()
    {
        if (instance) return;
        instance = this;
        networkManager = GetComponent<NetworkManager>();
    }

    /// <summary>
    /// A new lobby gets a new world folder; otherwise the save selected in the main menu is loaded.
    /// </summary>
    public void CreateNewLobby(bool _newLobby)
    {
        hostAddress2 = _newLobby || string.IsNullOrEmpty(MainMenuManager.instance.saveNameLobby)
            ? nameUser + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss")
            : MainMenuManager.instance.saveNameLobby;
        networkManager.StartHost();
    }

    public void JoinLobby(string _lobbyID)
    {
        hostAddress2 = _lobbyID;
        networkManager.networkAddress = _lobbyID;
        networkManager.StartClient();
    }
}
