/*
 * Tracks how much of each resource a harvestable networked object still holds and hands harvested
 * items to players. The server seeds syncAmountHarvestedResources once from the inspector amounts,
 * polled from Update until it succeeds. A harvesting client calls SetHarvestRecoltAmount, which
 * picks the first non-empty slot, sends a command to lower that slot on the server, and adds the
 * items to the player's backpack. When every slot reads zero, it requests a destruction effect and
 * asks the parent Spawner to despawn the object by netId. Index i in harvestedResources,
 * amountHarvestedResources and the sync list all describe the same resource.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class ResourceCorpse : NetworkBehaviour
{
    [SerializeField]
    public Item[] toolRequired;
    [SerializeField]
    public bool isMainResource;

    ItemPopUpList itemPopUpList;

    [SerializeField] public List<Item> harvestedResources;
    [SerializeField]
    public List<int> amountHarvestedResources;

    /// <summary>
    /// Set once the sync list has been seeded; together with the empty-list check, it keeps the
    /// inspector amounts from being added twice.
    /// </summary>
    public bool isSync;

    private GameObject vfxDestruction;

    /// <summary>
    /// Remaining amount per resource slot, written on the server and replicated to clients by
    /// Mirror.
    /// </summary>
    public readonly SyncList<int> syncAmountHarvestedResources = new SyncList<int>();

    private void Start()
    {
        // Loaded on every instance, but only read by CmdSpawnVFXDestruction on the server, so the
        // server's Start must have run before that command arrives.
        vfxDestruction = Resources.Load("VFX/Props/POP_VFX", typeof(GameObject)) as GameObject;
    }

    [Server]
    public void InitList()
    {
        if (NetworkServer.active == false)
        {
            Debug.LogWarning("[Server] function 'System.Void ResourceCorpse::InitList()' called when server was not active");
            return;
        }

        // Inspector amounts {3, 5} become the sync list [3, 5] once; later calls find the list
        // non-empty or the flag set and do nothing.
        if (syncAmountHarvestedResources.Count == 0 && !this.isSync)
        {
            foreach (int i in amountHarvestedResources)
            {
                Debug.Log("Amount :" + i.ToString());
                syncAmountHarvestedResources.Add(i);
            }
            this.isSync = true;
        }

    }

    private void Update()
    {
        // Only the server may write the SyncList, so seeding is polled here rather than done in
        // Start.
        if (isServer)
        {
            if (syncAmountHarvestedResources.Count == 0 && !this.isSync)
            {
                InitList();
            }

        }

    }

    /// <summary>
    /// Returns true when no slot is above zero, which includes an empty list.
    /// </summary>
    private bool isRecourceEmpty()
    {
        bool isEmpty = true;
        foreach (int resource in syncAmountHarvestedResources)
        {
            if (resource > 0)
            {
                isEmpty = false;
            }
        }
        return isEmpty;
    }


 

    public Item[] GetToolRequired()
    {
        return toolRequired;
    }


    [Command(requiresAuthority = false)]
    public void CmdRemoveAmount(int idHarvestedResource, int _amountToRemove)
    {
        // Any client may call this, so bad indices and negative amounts are dropped; the result is
        // clamped at zero, e.g. 3 minus 5 stores 0.
        if (idHarvestedResource < 0 || idHarvestedResource >= syncAmountHarvestedResources.Count || _amountToRemove < 0)
        {
            return;
        }
        syncAmountHarvestedResources[idHarvestedResource] = Mathf.Max(0, syncAmountHarvestedResources[idHarvestedResource] - _amountToRemove);
    }
    [Command(requiresAuthority = false)]
    public void CmdSetAmount(int idHarvestedResource, int _newAmount)
    {
        if (idHarvestedResource < 0 || idHarvestedResource >= syncAmountHarvestedResources.Count || _newAmount < 0)
        {
            return;
        }
        syncAmountHarvestedResources[idHarvestedResource] = _newAmount;
    }

    


        /// <summary>
        /// With slots [0, 4] and a request of 6, slot 1 is chosen, the quantity is clamped to 4,
        /// the slot is set to 0 and the backpack receives 4. If no slot is positive, slot 0 is used
        /// with its amount.
        /// </summary>
        public void SetHarvestRecoltAmount(PlayerInventory _playerInventory, int _quantiyToRecolt)
    {
            Debug.Log("on recolte des ressources");
        int availableAmount = syncAmountHarvestedResources[0];
       
        int resourceIndex = 0;
        for (int index = 0; index < syncAmountHarvestedResources.Count; index++)
        {
            if (syncAmountHarvestedResources[index] > 0)
            {
                availableAmount = syncAmountHarvestedResources[index];
                resourceIndex = index;
                break;
            }

        }

        if (_quantiyToRecolt > availableAmount)
        {
            _quantiyToRecolt = availableAmount;
            CmdSetAmount(resourceIndex, 0);
        }
        else
        {
            CmdRemoveAmount(resourceIndex, _quantiyToRecolt);
        }

        // With no inventory, the amount is still taken from the resource, but nothing is given.
        if (_playerInventory == null)
        {
            return;
        }
        if (_playerInventory.AddItemToBackPack(harvestedResources[resourceIndex], _quantiyToRecolt))
        {
            itemPopUpList = UIManager._instance.playerUI.GetComponent<ItemPopUpList>();
            itemPopUpList.AddToMainList(harvestedResources[resourceIndex].itemName, harvestedResources[resourceIndex].icon, _quantiyToRecolt);
        }
        // Emptiness is read from this peer's copy of the sync list.
        if (isRecourceEmpty())
        {
            CmdSpawnVFXDestruction();
            GetComponentInParent<Spawner>().DespawnMobOnDeath(this.GetComponent<NetworkIdentity>().netId);
            
        }
    }


    [Command(requiresAuthority = false)]
    public void CmdSpawnVFXDestruction()
    {
        Vector3 position = transform.position;
        // The effect sits at a fixed height of 1 and at half its prefab scale.
        position.y = 1;
        GameObject effect = Instantiate(vfxDestruction, position, Quaternion.identity);
        scaleVFX(effect, .5f);
        NetworkServer.Spawn(effect);
    }

    /// <summary>
    /// Multiplies all three axes by the same factor, e.g. (2, 2, 2) times 0.5 gives (1, 1, 1).
    /// </summary>
    private void scaleVFX(GameObject _go, float _resourceScale)
    {
        Vector3 scale = _go.transform.localScale;
        scale *= _resourceScale;
        _go.transform.localScale = scale;
    }
}
