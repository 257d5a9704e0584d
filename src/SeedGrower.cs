/*
 * Grows a planted seed through three visible stages. On the server, Start stores the object's
 * children in a synced list and runs a timer that sends two RPCs to clients, each after the seed's
 * timeBetweenPhase. The first RPC swaps child 0 for child 1, and the second swaps child 1 for
 * child 2 and enables pickup.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SeedGrower : NetworkBehaviour
{
    public Seed currentSeed;
    /// <summary>
    /// A SyncList, so clients receive the child objects the server added and can index them in
    /// RpcchangeState.
    /// </summary>
    public readonly SyncList<GameObject> seedPhase = new SyncList<GameObject>();
    public bool isInteractable;
    private void Start()
    {
        isInteractable = false;
        // Clients still clear isInteractable, but only the server fills the list and runs the
        // timer.
        if (!isServer)
            return;
        AddPhase();
        StartCoroutine(PlantsEvolution());
    }


    [Server]
    private void AddPhase()
    {
        // Child order defines the stages, and at least three children are needed because the RPC
        // indexes 0, 1 and 2.
        foreach (Transform _child in transform)
        {
            seedPhase.Add(_child.gameObject);
        }
    }

    private IEnumerator PlantsEvolution()
    {
        // For example, with timeBetweenPhase 5 the sprout stage appears at 5 seconds and the
        // harvestable stage at 10.
        yield return new WaitForSeconds(currentSeed.timeBetweenPhase);

        RpcchangeState(Seed.seedPhase.sprout);
        yield return new WaitForSeconds(currentSeed.timeBetweenPhase);

        RpcchangeState(Seed.seedPhase.harvestable);
    }


    [ClientRpc]
    void RpcchangeState(Seed.seedPhase _phase)
    {
        switch (_phase)
        {
            case Seed.seedPhase.seed:

                break;
            case Seed.seedPhase.sprout:
                seedPhase[0].SetActive(false);
                seedPhase[1].SetActive(true);
                break;
            case Seed.seedPhase.harvestable:
                seedPhase[1].SetActive(false);
                seedPhase[2].SetActive(true);
                GetComponent<ItemObject>().enabled = true;
                GetComponent<CapsuleCollider>().enabled = true;
                break;
        }
    }
}
