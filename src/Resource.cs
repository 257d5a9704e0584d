/*
 * A harvestable world object that stores how much of each item is left, gives it out to players
 * and destroys itself once every amount is used up. Each frame until it has a positive id, it
 * registers with ResourceManager and creates the shared FMOD sound instances.
 * SetHarvestRecoltAmount limits a request to the first non-empty stack, sends it to
 * ResourceManager by id and adds it to the player's backpack. Recolt subtracts from that same
 * first stack, asks for a list sync and, when everything is empty, destroys the object with a VFX
 * and a sound. harvestedResources and amountHarvestedResources are parallel lists matched by
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class Resource : MonoBehaviour
{
    /// <summary>
    /// A value of -1 marks the resource as unregistered; Update keeps trying to register while id
    /// is zero or below.
    /// </summary>
    public int id = -1;

    [SerializeField] public Item[] toolRequired;

    [SerializeField] public bool isMainResource;

    private ItemPopUpList itemPopUpList;


    [SerializeField] public List<Item> harvestedResources;


    [SerializeField] public List<int> amountHarvestedResources;

    /// <summary>
    /// These are static, so every Resource shares them, and each new registration passes the old
    /// instance back into InstanceSound.
    /// </summary>
    private static FMOD.Studio.EventInstance fmodWoodAxeInstance;
    private static FMOD.Studio.EventInstance fmodWoodDestroyInstance;
    private static FMOD.Studio.EventInstance fmodStonePickaxeInstance;
    private static FMOD.Studio.EventInstance fmodStoneDestroyInstance;


    private void Start()
    {

    }

    private void Awake()
    {
        // Resetting here means a value set in the inspector never skips registration in Update.
        id = -1;
    }

    private void Update()
    {
        //We Create this resource in the list of resources and give him an id
        if ((id <= 0) && ResourceManager.instance != null)
        {
            id = ResourceManager.instance.Register(this);
            fmodStonePickaxeInstance = SoundManager.Instance.InstanceSound(fmodStonePickaxeInstance, ResourceManager.instance.StonePickaxe);
            fmodWoodAxeInstance = SoundManager.Instance.InstanceSound(fmodWoodAxeInstance, ResourceManager.instance.WoodAxe);
            fmodStoneDestroyInstance = SoundManager.Instance.InstanceSound(fmodStoneDestroyInstance, ResourceManager.instance.StoneDestroy);
            fmodWoodDestroyInstance = SoundManager.Instance.InstanceSound(fmodWoodDestroyInstance, ResourceManager.instance.WoodDestroy);
        }

        // A resource with an empty amount list also counts as empty and is destroyed.
        if (isResourceEmpty() == true)
        {
            Destroy(gameObject);
        }
    }

    public Item[] GetToolRequired()
    {
        return toolRequired;
    }

    public void SetHarvestRecoltAmount(PlayerInventory _playerInventory, int _quantiyToRecolt)
    {
        int qteHarvestable = 0;
        int resourceIndexToHarvest = 0;

        // Only the first positive stack is harvested; if none is positive, the quantity stays 0 at
        // index 0.
        for (int i = 0; i < amountHarvestedResources.Count; i++)
        {
            if (amountHarvestedResources[i] > 0)
            {
                qteHarvestable = amountHarvestedResources[i];
                resourceIndexToHarvest = i;
                break;
            }
        }

        //in order to recolt only the amount in the resource
        if (_quantiyToRecolt > qteHarvestable)
        {
            // Example: amounts [0, 3] and a request of 5 give index 1 and a quantity of 3.
            _quantiyToRecolt = qteHarvestable;
        }

        // This is sent before the inventory check, so the stock shrinks even with no player
        // inventory.
        ResourceManager.instance.CmdHarvestRecolt(id, _quantiyToRecolt);

        if (_playerInventory == null)
        {
            return;
        }

        // The pop-up appears only when the backpack accepted the items.
        if (_playerInventory.AddItemToBackPack(harvestedResources[resourceIndexToHarvest], _quantiyToRecolt) == true)
        {
            itemPopUpList = UIManager._instance.playerUI.GetComponent<ItemPopUpList>();
            itemPopUpList.AddToMainList(harvestedResources[resourceIndexToHarvest].itemName, harvestedResources[resourceIndexToHarvest].icon, _quantiyToRecolt);
        }
    }

    public void Recolt(int _quantiyToRecolt)
    {
        int resourceIndexToRemove = 0;
        for (int i = 0; i < amountHarvestedResources.Count; i++)
        {
            if (amountHarvestedResources[i] > 0)
            {
                resourceIndexToRemove = i;
                break;
            }
        }

        // Example: amounts [0, 3] and Recolt(2) leave [0, 1].
        amountHarvestedResources[resourceIndexToRemove] -= _quantiyToRecolt;

        ResourceManager.instance.CmdSyncListHarvestedResource(id);

        if (isResourceEmpty() == true)
        {
            // Unity delays Destroy until the end of the frame, so gameObject can still be read
            // below.
            Vector3 position = gameObject.transform.position;
            position.y += 0.8f;
            Destroy(gameObject);
            ResourceManager.instance.CmdSpawnVFXDestruction(position, gameObject.transform.localScale.y);
            // Wood is checked first, so a resource that yields both items plays only the wood
            // sound.
            if (harvestedResources.Contains(ScriptableDictionnary.Instance.itemDictionnary["Wood"]))
            {
                fmodWoodDestroyInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
                fmodWoodDestroyInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
                fmodWoodDestroyInstance.start();
            }
            else if (harvestedResources.Contains(ScriptableDictionnary.Instance.itemDictionnary["Stone"]))
            {
                fmodStoneDestroyInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
                fmodStoneDestroyInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
                fmodStoneDestroyInstance.start();
            }
            
        }
    }

    private bool isResourceEmpty()
    {
        bool isEmpty = true;
        foreach (int i in amountHarvestedResources)
        {
            if (i > 0)
            {
                isEmpty = false;
            }
        }
        return isEmpty;
    }

    public void PlaySoundPickaxeStone()
    {
        // The shared instance is moved to this object and uses the current sound-effect volume on
        // every play.
        fmodStonePickaxeInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        fmodStonePickaxeInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodStonePickaxeInstance.start();
    } 
    
    public void PlaySoundAxeWood()
    {
        fmodWoodAxeInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        fmodWoodAxeInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodWoodAxeInstance.start();
    }
}
