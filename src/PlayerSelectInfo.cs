using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerSelectInfo : MonoBehaviour
{
    public bool isPlayerSpawned;

    private int playerSkin;
    private MainMenuManager mainMenuManager;

    public bool isHosting, isLocal , saveLobby, savePlayer;
    public float sensiMouse;
    public int nbPlayer ;



    // Start is called before the first frame update
    void Start()
    {
        // "MainMenuCanvas" must exist when Start runs.
        mainMenuManager = GameObject.Find("MainMenuCanvas").GetComponent<MainMenuManager>();
        
    }


    // Update is called once per frame
    void Update()
    {
        // Polled every frame. After the active scene becomes "DemoScene", the player creates or
        // joins a lobby once.
        if (SceneManager.GetActiveScene() == SceneManager.GetSceneByName("DemoScene"))
        {
            if (isPlayerSpawned == false)
            {
                // Créer le lobby

                if (isHosting)
                {
                    //create lobby
                    SteamLobby.instance.CreateNewLobby(mainMenuManager.newLobby);

                }
                else
                {
                    //Joindre le lobby

                    SteamLobby.instance.JoinLobby(mainMenuManager.lobbyIDToJoin);
                }

                // This flag stops the lobby call from running again on later frames.
                isPlayerSpawned = true;
            }
            
        }
    }
}
