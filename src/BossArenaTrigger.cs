/*
 * Reports players entering and leaving this arena collider to the parent BossSpawner by network
 * id. Boss reads the resulting count and id list to decide whether to fight or return to spawn.
 */
using Mirror;
using UnityEngine;

public class BossArenaTrigger : MonoBehaviour
{
    public BossSpawner bossSpawner;

    void Start()
    {
        bossSpawner = GetComponentInParent<BossSpawner>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent<PlayerHability>(out PlayerHability player))
        {
            uint netId = player.GetComponent<NetworkIdentity>().netId;
            bossSpawner.CmdAddPlayer(netId);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.TryGetComponent<PlayerHability>(out PlayerHability player))
        {
            uint netId = player.GetComponent<NetworkIdentity>().netId;
            bossSpawner.CmdRemovePlayer(netId);
        }
    }
}
