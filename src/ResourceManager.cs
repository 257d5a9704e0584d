/*
 * Acts as a scene-wide hub for harvestable resources. Each Resource registers and receives its
 * list index as its id. Because ids are list positions, the same id names the same resource on
 * server and clients only when each registers in the same order. A harvest goes from a client
 * command to a ClientRpc, so every client runs Recolt on its own copy. The server also keeps a
 * SyncList of amount snapshots that joining clients apply through CommandSendHarvestedResources
 * and RpcSendHarvestedResources. It also spawns networked destruction and impact effects.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class ResourceManager : NetworkBehaviour
{
    /// <summary>
    /// Assigned in Awake; if several instances exist, the last to wake is kept.
    /// </summary>
    public static ResourceManager instance;

    private List<Resource> resources;

    [SerializeField] private GameObject vfxDestruction;
    [SerializeField] private GameObject vfxImpactWood;
    [SerializeField] private GameObject vfxImpactRock;

    /// <summary>
    /// Snapshot of one resource; amount2 is read only for resources with exactly two amounts.
    /// </summary>
    public struct ResourcesAmout
    {
        public int id;
        public int amount1;
        public int amount2;
    }

    public readonly SyncList<ResourcesAmout> harvestedResources = new SyncList<ResourcesAmout>();
    public int HarvestedResourcesId;
    ResourcesAmout currentResources;

    public EventReference StonePickaxe;
    public EventReference WoodAxe;
    public EventReference StoneDestroy;
    public EventReference WoodDestroy;


    private void Awake()
    {
        instance = this;
        resources = new List<Resource>();


    }

    /// <summary>
    /// The RPC reaches all clients, so a joining client makes every client reapply the snapshot
    /// list.
    /// </summary>
    public override void OnStartClient()
    {
        CommandSendHarvestedResources();
    }

    public int Register(Resource _resource)
    {
        resources.Add(_resource);
        // The id is the list position, e.g. the third registration returns 2.
        return resources.Count - 1;
    }

    [Command(requiresAuthority = false)]
    public void CmdHarvestRecolt(int _id, int _quantiyToRecolt)
    {
        if (_id < 0 || _id >= resources.Count || _quantiyToRecolt < 0)
        {
            return;
        }
        // The server only checks and relays; each client applies the harvest itself.
        HarvestRecoltRPC(_id, _quantiyToRecolt);
    }

    [ClientRpc]
    public void HarvestRecoltRPC(int _id, int _quantiyToRecolt)
    {
        resources[_id].Recolt(_quantiyToRecolt);
    }

    [Command(requiresAuthority = false)]
    public void CmdSyncListHarvestedResource(int _id)
    {
        if (_id < 0 || _id >= resources.Count)
        {
            return;
        }

        // At most one entry per id is kept: an existing entry is overwritten, otherwise one is
        // appended.
        for (int i = 0; i < harvestedResources.Count; i++)
        {
            if (harvestedResources[i].id == _id)
            {
                currentResources.id = _id;
                currentResources.amount1 = resources[_id].amountHarvestedResources[0];
                if (resources[_id].amountHarvestedResources.Count == 2)
                {
                    currentResources.amount2 = resources[_id].amountHarvestedResources[1];
                }

                // The SyncList indexer returns a struct copy, so the whole element must be
                // assigned back for the change to be stored and replicated.
                harvestedResources[i] = currentResources;
                return;
            }
        }

        currentResources.id = _id;
        currentResources.amount1 = resources[_id].amountHarvestedResources[0];
        if (resources[_id].amountHarvestedResources.Count == 2)
        {
            currentResources.amount2 = resources[_id].amountHarvestedResources[1];
        }


        harvestedResources.Add(currentResources);
    }


    [Command(requiresAuthority = false)]
    public void CommandSendHarvestedResources()
    {
        RpcSendHarvestedResources();
    }

    [ClientRpc]
    public void RpcSendHarvestedResources()
    {
        if (harvestedResources != null)
        {
            for (int i = 0; i < harvestedResources.Count; i++)
            {
                // Overwrites each listed resource's local amounts with the server snapshot.
                resources[harvestedResources[i].id].amountHarvestedResources[0] = harvestedResources[i].amount1;
                if (resources[harvestedResources[i].id].amountHarvestedResources.Count == 2)
                {
                    resources[harvestedResources[i].id].amountHarvestedResources[1] = harvestedResources[i].amount2;
                }
            }
        }

    }

    [Command(requiresAuthority = false)]
    public void CmdSpawnVFXDestruction(Vector3 _position, float _resourceScale)
    {
        Vector3 spawnPosition = _position;
        // Height is randomized between 0.8 and 1.5, and size is scaled by the resource's scale.
        spawnPosition.y = Random.Range(0.8f, 1.5f);
        GameObject vfx = Instantiate(vfxDestruction, spawnPosition, Quaternion.identity);
        scaleVFX(vfx, _resourceScale);
        NetworkServer.Spawn(vfx);
    }

    [Command(requiresAuthority = false)]
    public void CmdSpawnVFXImpactWood(Vector3 _position)
    {
        // Impact effects keep their prefab scale and the given position.
        NetworkServer.Spawn(Instantiate(vfxImpactWood, _position, Quaternion.identity));
    }

    [Command(requiresAuthority = false)]
    public void CmdSpawnVFXImpactRock(Vector3 _position)
    {
        NetworkServer.Spawn(Instantiate(vfxImpactRock, _position, Quaternion.identity));
    }

    private void scaleVFX(GameObject _go, float _resourceScale)
    {
        Vector3 scale = _go.transform.localScale;
        scale *= _resourceScale;
        _go.transform.localScale = scale;
    }
}
