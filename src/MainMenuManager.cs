using System.IO;
using Mirror;
using UnityEngine;

/// <summary>
/// The main menu's choices for the session: the network manager that runs it, a new world or the save
/// selected, and the lobby to join. The play panel lists a save slot per world saved in the data folder.
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    public static MainMenuManager instance;

    public NetworkManager networkManagerSteam;
    public string saveNameLobby;
    public bool newLobby;
    public string lobbyIDToJoin;

    [SerializeField] private SavePrefabScript savePrefab; // The slot of one save
    [SerializeField] private Transform saveList; // The play panel's list of saves

    void Awake()
    {
        instance = this;
        // A manager kept from an earlier session is the one used, and it hosts or joins once more.
        networkManagerSteam = SteamLobby.instance ? SteamLobby.instance.GetComponent<NetworkManager>() : GameObject.FindGameObjectWithTag("NetworkManagerSteam").GetComponent<NetworkManager>();
        networkManagerSteam.GetComponent<PlayerSelectInfo>().isPlayerSpawned = false;
    }

    /// <summary>
    /// One slot per world folder in the data folder, named after it.
    /// </summary>
    void Start()
    {
        if (!Directory.Exists(Application.persistentDataPath)) return;
        foreach (string folder in Directory.GetDirectories(Application.persistentDataPath))
        {
            SavePrefabScript save = Instantiate(savePrefab, saveList);
            save.textName = Path.GetFileName(folder);
            save.setName();
        }
    }
}
