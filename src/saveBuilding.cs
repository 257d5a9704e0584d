using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System.IO;
using System.Linq;

public class saveBuilding : NetworkBehaviour
{
    private string saveSeparator = "\n";
    private List<GameObject> prefabList = new List<GameObject>();

    public override void OnStopClient()
    {
        // Only save data on the server
        if (!isServer) { return; }

        string networkAddress = null;
        if (GameObject.FindGameObjectWithTag("NetworkManagerSteam")) // Vérifier si vous utilisez steam
        {
            networkAddress = FindObjectOfType<NetworkManager>().GetComponent<SteamLobby>().hostAddress2; // Récupérer le networkAddress du détenteur du lobby steam
        }
        if (GameObject.Find("@NetworkManager 2")) // Vérifier si vous utilisez une transport telepathy
        {
            networkAddress = GameObject.Find("@NetworkManager 2").GetComponent<NetworkManager>().networkAddress; // Récupérer le networkAddress de la partie
        }

        int maxValueLimitBuilding = transform.childCount;
        string[] positionBuildingchildX = new string[maxValueLimitBuilding];
        string[] positionBuildingchildY = new string[maxValueLimitBuilding];
        string[] positionBuildingchildZ = new string[maxValueLimitBuilding];

        string[] rotationBuildingchildX = new string[maxValueLimitBuilding];
        string[] rotationBuildingchildY = new string[maxValueLimitBuilding];
        string[] rotationBuildingchildZ = new string[maxValueLimitBuilding];
        string[] rotationBuildingchildW = new string[maxValueLimitBuilding];

        string[] assetID = new string[maxValueLimitBuilding];
        string[] saveLines = new string[maxValueLimitBuilding];

        string[] numberOfBuilding = new string[maxValueLimitBuilding];

        for (int i = 1; i < transform.childCount; i++)
        {
            switch (transform.GetChild(i).transform.name)
            {
                case "FBX_Sol(Clone)":
                    assetID[i] = "0"; // ID du building
                    break;
                case "FBX_Mur_Fenetre(Clone)":
                    assetID[i] = "1"; // ID du building
                    break;
                case "FBX_Mur_Porte(Clone)":
                    assetID[i] = "2"; // ID du building
                    break;
                case "FBX_Toit_Village_paille (2)(Clone)":
                    assetID[i] = "3"; // ID du building
                    break; // Ajouter plus de building si besoin en respectant les ID (ces id serviront au system de chargement)
                case "FBX_Fondation(Clone)":
                    assetID[i] = "4"; // ID du building
                    break;
                case "FBX_Mur(Clone)":
                    assetID[i] = "5"; // ID du building
                    break;
                case "FBX_Porte(Clone)":
                    assetID[i] = "6"; // ID du building
                    break;
                case "FBX_Fenetre(Clone)":
                    assetID[i] = "7"; // ID du building
                    break;
                case "FBX_Coffre(Clone)":
                    assetID[i] = "8"; // ID du building
                    break;
                case "FBX_Etabli(Clone)":
                    assetID[i] = "9"; // ID du building
                    break;
                case "FBX_Lit(Clone)":
                    assetID[i] = "10"; // ID du building
                    break;
                default:
                    continue; // Pas une pièce posée (aperçu du marteau, plante) : non sauvegardée
            }

            numberOfBuilding[i] = transform.GetChild(i).GetComponent<buildingComponent>().buildingComponentName; // Numéro du building

            positionBuildingchildX[i] = transform.GetChild(i).transform.position.x.ToString(); // Position du building
            positionBuildingchildY[i] = transform.GetChild(i).transform.position.y.ToString();
            positionBuildingchildZ[i] = transform.GetChild(i).transform.position.z.ToString();

            rotationBuildingchildX[i] = transform.GetChild(i).transform.rotation.x.ToString(); // Rotation du building
            rotationBuildingchildY[i] = transform.GetChild(i).transform.rotation.y.ToString();
            rotationBuildingchildZ[i] = transform.GetChild(i).transform.rotation.z.ToString();
            rotationBuildingchildW[i] = transform.GetChild(i).transform.rotation.w.ToString();
            // Il est important de conserver cet ordre qui servira à l'ordre de chargement c'est-à-dire, Building Name ; ID ; X ; Y ; Z ; X(Rotation) ; Y(Rotation) ; Z(Rotation) ; W(Rotation)

            saveLines[i] = numberOfBuilding[i] + saveSeparator + assetID[i] + saveSeparator + positionBuildingchildX[i] + saveSeparator + positionBuildingchildY[i] + saveSeparator + positionBuildingchildZ[i] + saveSeparator +
            rotationBuildingchildX[i] + saveSeparator + rotationBuildingchildY[i] + saveSeparator + rotationBuildingchildZ[i] + saveSeparator + rotationBuildingchildW[i];
        }

        string saveString = string.Join(saveSeparator, saveLines.Where((line, index) => index == 0 || line != null)); // Conversion en string ou plutôt assemblage

        Directory.CreateDirectory(Application.persistentDataPath + "/" + networkAddress); // Création du dossier s'il n'existe pas
        File.WriteAllText(Application.persistentDataPath + "/" + networkAddress + "/" + "WorldData_Building" + ".txt", saveString); // Sauvegarde des données dans un fichier texte
    }

    public void LoadBuilding()
    {
        Debug.Log("loadbuilding");
        CmdLoadBuilding();
    }

    private void CmdLoadBuilding()
    {
        if (!isServer) { return; } // Only execute the following code on the server
        prefabList = GameObject.FindGameObjectWithTag("Player").GetComponent<Builder>().prefabList; // Récupération de la liste des prefabs

        string networkAddress; // Déclaration des variables
        string[] load;

        int i;

        float x, y, z, rotX, rotY, rotZ, rotW;

        if (GameObject.Find("@NetworkManager 2")) // Vérifier si vous utilisez une transport telepathy
        {
            networkAddress = GameObject.Find("@NetworkManager 2").GetComponent<NetworkManager>().networkAddress; // Récupérer le networkAddress de la partie
            if (!File.Exists(Application.persistentDataPath + "/" + networkAddress + "/" + "WorldData_Building" + ".txt")) { return; } // Vérifier si le fichier existe

            load = File.ReadAllText(Application.persistentDataPath + "/" + networkAddress + "/" + "WorldData_Building" + ".txt").Split(saveSeparator); // Split permet de séparer les données (avec saveSeparator qui est un slash n) (lecture des données) / File.ReadAllText() lit le fichier texte et retourne une string

            Debug.Log(load.Length);
            for (i = 1; i < load.Length; i += 9)
            {
                if (load[i] == "") { return; } // Si la ligne est vide, on arrête
                x = float.Parse(load[i + 2]); // Parse permet de convertir un string en float
                y = float.Parse(load[i + 3]);
                z = float.Parse(load[i + 4]);
                rotX = float.Parse(load[i + 5]);
                rotY = float.Parse(load[i + 6]);
                rotZ = float.Parse(load[i + 7]);
                rotW = float.Parse(load[i + 8]);

                GameObject[] player = GameObject.FindGameObjectsWithTag("Player");
                Debug.Log(player[0]);
                Debug.Log("cmdloadbuilding");
                player[0].GetComponent<Builder>().LoadBuildingCMD(x, y, z, load[i], rotX, rotY, rotZ, rotW); // Appel de la fonction LoadBuildingCMD qui créer le prefab
                //Inutile de spawn le prefab, il est automatiquement spawn par le player qui le crée
            }
        }
        else // Sinon, utilisation de steam
        {
            networkAddress = MainMenuManager.instance.saveNameLobby; // Récupérer le networkAddress du détenteur du lobby steam
            if (!File.Exists(Application.persistentDataPath + "/" + networkAddress + "/" + "WorldData_Building" + ".txt")) { return; } // Vérifier si le fichier existe

            string data = File.ReadAllText(Application.persistentDataPath + "/" + networkAddress + "/" + "WorldData_Building" + ".txt"); // lit tout les données du fichier texte
            string[] lines = data.Split(saveSeparator); // Split permet de séparer les données (avec saveSeparator qui est un slash n) (lecture des données) / File.ReadAllText() lit le fichier texte et retourne une string

            for (int lineIndex = 1; lineIndex < lines.Length; lineIndex += 9)
            {
                if (lines[lineIndex] == "") { return; } // Si le fichier est vide, on ne fait rien
                float positionX = float.Parse(lines[lineIndex + 2]); // Parse permet de convertir un string en float
                float positionY = float.Parse(lines[lineIndex + 3]);
                float positionZ = float.Parse(lines[lineIndex + 4]);
                float rotationX = float.Parse(lines[lineIndex + 5]);
                float rotationY = float.Parse(lines[lineIndex + 6]);
                float rotationZ = float.Parse(lines[lineIndex + 7]);
                float rotationW = float.Parse(lines[lineIndex + 8]);
                int assetID = int.Parse(lines[lineIndex + 1]);

                GameObject[] player = GameObject.FindGameObjectsWithTag("Player");
                Debug.Log(player[0]);
                player[0].GetComponent<Builder>().LoadBuildingCMD(positionX, positionY, positionZ, lines[lineIndex], rotationX, rotationY, rotationZ, rotationW); // Appel de la fonction LoadBuildingCMD qui créer le prefab
                //Inutile de spawn le prefab, il est automatiquement spawn par le player qui le crée
            }
        }
    }
}
