using Mirror;
using System.IO;
using UnityEngine;

public class SaveterrainScript : NetworkBehaviour
{
    #region FILE

    private string saveSeparator = "\n";

    #endregion

    #region R1

    public GameObject R1;

    #endregion

    // Start is called before the first frame update
    void Start()
    {
        var bambooTreesParent = transform.GetChild(2).gameObject; // get the bamboo tree parent
    }

    public override void OnStopClient() // Save the bamboo tree when the host close the game
    {
        SaveTerrain_();
    }

    public void SaveTerrain_() // Save the bamboo tree when the host close the game
    {
        SaveTerrain("R1", "Bambou"); // Save the bamboo tree when the host close the game
            
    }

    private void SaveTerrain(string map, string Type)
    {
        if (!isServer) { return; } // Only allow the host to save the bamboo tree

            GameObject go = null;
            
        if (map == "R1")
            {
                switch (Type)
                {
                    case "Bambou":
                    go = R1.transform.GetChild(0).gameObject; // Save the bamboo tree
                    break;
                    case "Tree":
                    go = R1.transform.GetChild(2).gameObject; // Save the tree
                    break;
                    case "Rock":
                    go = R1.transform.GetChild(7).gameObject; // Save the rock
                    break;
                }
            }


            string networkAddress = null;
            if (GameObject.FindGameObjectWithTag("NetworkManagerSteam"))
            {
                networkAddress = FindObjectOfType<NetworkManager>().GetComponent<SteamLobby>().hostAddress2; // Get the host id to create a new file
            }
            if (GameObject.Find("@NetworkManager 2"))
            {
                networkAddress = GameObject.Find("@NetworkManager 2").GetComponent<NetworkManager>().networkAddress; // Get the host id to create a new file
            }






            // Save des données
            int maxValueLimit = 100000;
            string[] numberOfBambou = new string[maxValueLimit];
            string[] positionXBambou = new string[maxValueLimit];
            string[] positionYBambou = new string[maxValueLimit];
            string[] positionZBambou = new string[maxValueLimit];

            string[] rotationXBambou = new string[maxValueLimit];
            string[] rotationYBambou = new string[maxValueLimit];
            string[] rotationZBambou = new string[maxValueLimit];
            string[] rotationWBambou = new string[maxValueLimit];

            string[] toolRequired = new string[maxValueLimit];
            string[] toolRequirements = new string[maxValueLimit];
            string[] toolRequirementsDrop = new string[maxValueLimit];
            string[] toolRequirementsDropMax = new string[maxValueLimit];
            string[] toolRequirementsDropMin = new string[maxValueLimit];
            string[] isMainResource = new string[maxValueLimit];
            string[] saveLines = new string[maxValueLimit];
            Debug.Log(go.transform.childCount);
            for (int i = 0; i < go.transform.childCount; i++)
            {
                
                numberOfBambou[i] = go.transform.GetChild(i).name;
                positionXBambou[i] = go.transform.GetChild(i).position.x.ToString();
                positionYBambou[i] = go.transform.GetChild(i).position.y.ToString();
                positionZBambou[i] = go.transform.GetChild(i).position.z.ToString();

                rotationXBambou[i] = go.transform.GetChild(i).rotation.x.ToString();
                rotationYBambou[i] = go.transform.GetChild(i).rotation.y.ToString();
                rotationZBambou[i] = go.transform.GetChild(i).rotation.z.ToString();
                rotationWBambou[i] = go.transform.GetChild(i).rotation.w.ToString();

                // toolRequirements
                Item[] itemRequired = go.transform.GetChild(i).GetComponent<Resource>().toolRequired; // Permet de récupérer les outils requis pour la ressource
                for (int j = 0; j < itemRequired.Length; j++)
                {
                    toolRequirementsDropMin[i] = itemRequired[j].ToString(); // Permet de récupérer les outils requis pour la ressource
                }
                isMainResource[i] = go.transform.GetChild(i).GetComponent<Resource>().isMainResource.ToString(); // Permet de récupérer si la ressource est une ressource principale ou pas
                saveLines[i] = numberOfBambou[i] + saveSeparator + positionXBambou[i] + saveSeparator + positionYBambou[i] + saveSeparator + positionZBambou[i] + saveSeparator +
                    rotationXBambou[i] + saveSeparator + rotationYBambou[i] + saveSeparator + rotationZBambou[i] + saveSeparator + rotationWBambou[i] + saveSeparator
                    + toolRequired[i] + saveSeparator + toolRequirements[i] + saveSeparator + toolRequirementsDrop[i] + saveSeparator + toolRequirementsDropMax[i] + saveSeparator  + toolRequirementsDropMin[i] + saveSeparator  + isMainResource[i] ;

                            }
            string saveString = string.Join(saveSeparator, saveLines);

            Directory.CreateDirectory(Application.persistentDataPath + "/" + networkAddress);
            File.WriteAllText(Application.persistentDataPath + "/" + networkAddress + "/" + "WorldData_Ressources" + Type + ".txt", saveString);
    }
}
