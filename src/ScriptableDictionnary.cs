using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Permet de charger au lancement toutes les scriptable objects depuis un fichier (dans Resources)
/// </summary>
public class ScriptableDictionnary : MonoBehaviour
{
    public Dictionary<string, Item> itemDictionnary;
    private Item[] items;
    private static ScriptableDictionnary instance;

    /// <summary>
    /// AddComponent runs Awake at once, so the dictionary is already filled when this getter
    /// returns.
    /// </summary>
    public static ScriptableDictionnary Instance
    {
        get
        {
            if(instance == null)
            {
                GameObject managerObj = new GameObject("ScriptableDictionnary");
                instance = managerObj.AddComponent<ScriptableDictionnary>();
                DontDestroyOnLoad(managerObj);
            }
            return instance;
        }
    }

    void Awake()
    {
        // si il y a deja une instance dans le jeu, on detruit cette instance
        if (instance != null)
        {
            // Destroy takes effect at the end of the frame, so the rest of Awake still runs for
            // this copy.
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        itemDictionnary = new Dictionary<string, Item>();
        scriptableLoaderFromFile("ResourceHarvestable");
        scriptableLoaderFromFile("Tools");
        scriptableLoaderFromFile("Gear");
        scriptableLoaderFromFile("Seed");
        scriptableLoaderFromFile("Food");
        scriptableLoaderFromFile("Building");
    }


    /// <summary>
    /// si le fichier specifié a des scriptables, les ajoute au dictionnaire.
    /// </summary>
    /// <param name="fileNameInResource"></param>
    private void scriptableLoaderFromFile(string fileNameInResource)
    {
        // The path is relative to a Resources folder, under ScriptableObjects/ followed by the
        // folder name.
        items = Resources.LoadAll<Item>("ScriptableObjects/" + fileNameInResource);

        foreach (Item item in items)
        {
            // Keys are asset names, not itemName. Add throws if two loaded assets share a name,
            // even across folders.
            itemDictionnary.Add(item.name, item);
        }
    }

    /// <summary>
    /// lit les scriptable object qui sont dans le fichier et les mets dans une liste
    /// </summary>
    /// <param name="_fileNameInResource"></param>
    /// <returns></returns>
    public Item[] ScriptableLoaderToList(string _fileNameInResource)
    {
        // This also overwrites the items field with the array it returns.
        return items = Resources.LoadAll<Item>("ScriptableObjects/" + _fileNameInResource);
    }
}
