/*
 * Keeps up to nbMaxMobs mobs around this networked spawner while any Player-tagged object is
 * within spawnTriggerRadius. Update tracks the player count, copies the mob list for that count,
 * and on each spawnTimer tick calls SpawnMob, which rolls a list entry's chance and issues
 * CmdSpawner. The server places the mob on the NavMesh, parents it here and records its netId in
 * syncSpawnedMobs, while the RPCs raise or lower nbMobsSpawn, which gates further spawns. When no
 * player is in trigger range the server removes mobs far from every player; DespawnMobOnDeath
 * removes a single mob by netId.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;


[ExecuteInEditMode]
public class Spawner : NetworkBehaviour
{
    [Header("Paramètre des mobs")] [SerializeField]
    public int nbExistingPlayer;
    [Header("Paramètre rayons spawn")]
    [SerializeField] [Range(1, 600)] [Min(1)]
    public int spawnRadius = 50;
    [SerializeField] [Range(1, 600)] [Min(1)]
    public int spawnTriggerRadius = 100;
    [Header("Paramètre spawn mobs")]
    [SerializeField] [Min(0)]
    private int nbMaxMobs = 1;
    [SerializeField] [Min(0)]
    private int nbMobsPerSpawn = 1;
    [SerializeField] [Min(0)]
    private float spawnTimer = 3;
    [SerializeField] [Min(1)]
    public int despawnDistance = 100;
    
    /// <summary>
    /// Active list that SpawnMob indexes; it is replaced by one of the four per-count lists, and
    /// for player counts above 4 no case matches, so its current contents stay.
    /// </summary>
    public List<Mobs> spawnableMobs = new List<Mobs>();
    
    /// <summary>
    /// NetIds of the mobs this spawner created; both despawn paths search it and remove entries
    /// from it.
    /// </summary>
    [SerializeField] public readonly SyncList<uint> syncSpawnedMobs = new SyncList<uint>();
    
    public List<Mobs> spawnableMobsFor1p;
    public List<Mobs> spawnableMobsFor2p;
    public List<Mobs> spawnableMobsFor3p;
    public List<Mobs> spawnableMobsFor4p;

    /// <summary>
    /// Counts down only while under the cap with a player in range; it is not reset when players
    /// leave, so leftover time carries over.
    /// </summary>
    [SyncVar] private float timer;
    /// <summary>
    /// Live mob count, changed only through RpcSpawner and RpcDespawn and compared with nbMaxMobs.
    /// </summary>
    [SyncVar] public int nbMobsSpawn;

    /// <summary>
    /// Cached size of spawnableMobs, used as the exclusive upper bound of SpawnMob's index; it has
    /// to be refreshed whenever the list is replaced.
    /// </summary>
    private int nbMobsList;
    private bool playerInRange;

    private GameObject[] players;

    private bool spawnerSynced;
    private GameObject tempAI;
    /// <summary>
    /// While false, the next Update copies the list matching nbExistingPlayer.
    /// </summary>
    private bool mobListPicked;

    private void Start()
    {
        // The first spawn waits a full spawnTimer.
        timer = spawnTimer;
        nbMobsList = spawnableMobs.Count;
        mobListPicked = false;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Red wire sphere shows the trigger and leash radius; the translucent blue sphere shows
        // the area mobs spawn in.
        Gizmos.DrawWireSphere(transform.position, spawnTriggerRadius);
        
        Gizmos.color = new Color(0, 0, 1, 0.2f);
        Gizmos.DrawSphere(transform.position, spawnRadius);
    }

    [Command(requiresAuthority = false)]
    public void DespawnMobOnDeath(uint _mobNetId)
    {
        // Unknown or already-removed netIds are ignored; a netId not in this spawner's list also
        // changes nothing.
        if (!NetworkServer.spawned.TryGetValue(_mobNetId, out NetworkIdentity spawnedIdentity) || spawnedIdentity == null)
        {
            return;
        }

        GameObject spawnedMob = spawnedIdentity.gameObject;
        // Walks backwards and stops at the first match, so one call removes at most one mob and
        // lowers the count once.
        for (int i = syncSpawnedMobs.Count - 1; i > -1; i--)
        {
            if (_mobNetId == syncSpawnedMobs[i])
            {
                NetworkServer.UnSpawn(spawnedMob);
                syncSpawnedMobs.Remove(syncSpawnedMobs[i]);
                Destroy(spawnedMob);
                RpcDespawn();
                break;
            }
        }
    }
    
    public override void OnStartClient()
    {
        // The players array is only assigned when the stored count differs from the live one; if
        // they already match, players stays unset until Update sees a change.
        if (nbExistingPlayer < (GameObject.FindGameObjectsWithTag("Player")).Length)
        {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;
        }
        else if (nbExistingPlayer > (GameObject.FindGameObjectsWithTag("Player")).Length)
        {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;
        }
        
        Debug.Log("OnStartClient spawner");
        
        // Only counts 1 to 4 set mobListPicked here; any other count leaves both the list and the
        // flag as they were.
        switch (nbExistingPlayer)
        {
            case 1:
                Debug.Log(10);
                spawnableMobs.Clear();
                for (int i = 0; i < spawnableMobsFor1p.Count; i++)
                {
                    spawnableMobs.Add(spawnableMobsFor1p[i]);
                }
                mobListPicked = true;
                break;
            case 2:
                spawnableMobs.Clear();
                Debug.Log(20);
                for (int i = 0; i < spawnableMobsFor2p.Count; i++)
                {
                    spawnableMobs.Add(spawnableMobsFor2p[i]);
                }
                mobListPicked = true;
                break;
            case 3:
                Debug.Log(30);
                spawnableMobs.Clear();
                for (int i = 0; i < spawnableMobsFor3p.Count; i++)
                {
                    spawnableMobs.Add(spawnableMobsFor3p[i]);
                }
                mobListPicked = true;
                break;
            case 4:
                Debug.Log(40);
                spawnableMobs.Clear();
                for (int i = 0; i < spawnableMobsFor4p.Count; i++)
                {
                    spawnableMobs.Add(spawnableMobsFor4p[i]);
                }
                mobListPicked = true;
                break;
            default:
                break;
        }

        // Refreshed after the swap so SpawnMob's index stays within the new list.
        nbMobsList = spawnableMobs.Count;
    }
    
    public void SpawnMob()
    {
        // Picks an entry uniformly, then keeps it only if the roll is at most its spawnChance;
        // with chance 30 and a roll of 45.2, nothing spawns for this attempt. The list must be
        // non-empty for the index to be valid.
        int index = UnityEngine.Random.Range(0, nbMobsList);
        float chance = spawnableMobs[index].spawnChance;
        float rnd = UnityEngine.Random.Range(0f, 100f);

        if (chance >= rnd)
        {
            // Only a host, being both client and server, issues the command from here.
            if (isClient && isServer)
            {
                CmdSpawner(index);
            }
        }
    }
    
    [Command(requiresAuthority = false)]
    public void CmdSpawner(int indexList)
    {
        if (indexList < 0 || indexList >= spawnableMobs.Count || spawnableMobs[indexList] == null || spawnableMobs[indexList].mob == null)
        {
            return;
        }

        // Random point within spawnRadius on the XZ plane at the spawner's height, then snapped
        // onto the NavMesh.
        Vector2 randomPos = UnityEngine.Random.insideUnitCircle * spawnRadius;
        Vector3 randomPoint = new Vector3(transform.position.x + randomPos.x, transform.position.y, transform.position.z + randomPos.y);

        NavMeshHit point = SearchBetterPos(randomPoint);

        GameObject mobPrefab = spawnableMobs[indexList].mob;
        point = SearchBetterPos(randomPoint);
        // Parenting to the spawner is what lets Monster find its Spawner through transform.parent.
        GameObject spawnedMob = Instantiate(mobPrefab, point.position, Quaternion.identity, transform);
        // Only the first matching component, checked in this order, receives this spawner's netId.
        if (spawnedMob.GetComponent<CreatureX>())
        {
            spawnedMob.GetComponent<CreatureX>().SpawnerIdNet = netId;
        }

        else if (spawnedMob.GetComponent<Wolf>())
        {
            spawnedMob.GetComponent<Wolf>().SpawnerIdNet = netId;
        }
        
        else if (spawnedMob.GetComponent<Fox>())
        {
            spawnedMob.GetComponent<Fox>().SpawnerIdNet = netId;
        }
        
        else if (spawnedMob.GetComponent<Goat>())
        {
            spawnedMob.GetComponent<Goat>().SpawnerIdNet = netId;
        }
        
        NetworkServer.Spawn(spawnedMob);
        if (isServer)
        {
            // The netId assigned by NetworkServer.Spawn is recorded so both despawn paths can find
            // this mob later.
            syncSpawnedMobs.Add(spawnedMob.GetComponent<NetworkIdentity>().netId);
        }
        // Each client, the host included, increments its own count.
        RpcSpawner();
    }

    [ClientRpc]
    void RpcSpawner()
    {
        nbMobsSpawn += 1;
    }

    [ClientRpc]
    void RpcDespawn()
    {
        nbMobsSpawn -= 1;
    }

    /// <summary>
    /// Tries radius 1, 2 and so on up to 50 until SamplePosition finds NavMesh; if radius 50 still
    /// fails, the loop stops and the last, unsuccessful sample is returned.
    /// </summary>
    NavMeshHit SearchBetterPos(Vector3 _newPos)
    {
        NavMeshHit point;
        float newRayon = 1;
        while (!NavMesh.SamplePosition(_newPos, out point, newRayon, NavMesh.AllAreas))
        {
            newRayon++;
            if (newRayon > 50)
            {
                break;
            }
        }
        return point;
    }

    private void Update()
    {
        // Counts above 4 match no case, so the list keeps its contents while mobListPicked still
        // becomes true.
        if (mobListPicked == false && nbExistingPlayer > 0)
        {
            switch (nbExistingPlayer)
            {
                case 1 :
                    Debug.Log(10);
                    spawnableMobs.Clear();
                    for (int i = 0; i < spawnableMobsFor1p.Count; i++)
                    {
                        spawnableMobs.Add(spawnableMobsFor1p[i]);
                    }
                    break;
                case 2 :
                    spawnableMobs.Clear();
                    Debug.Log(20);
                    for (int i = 0; i < spawnableMobsFor2p.Count; i++)
                    {
                        spawnableMobs.Add(spawnableMobsFor2p[i]);
                    }
                    break;
                case 3 :
                    spawnableMobs.Clear();
                    Debug.Log(30);
                    for (int i = 0; i < spawnableMobsFor3p.Count; i++)
                    {
                        spawnableMobs.Add(spawnableMobsFor3p[i]);
                    }
                    break;
                case 4 :
                    spawnableMobs.Clear();
                    Debug.Log(40);
                    for (int i = 0; i < spawnableMobsFor4p.Count; i++)
                    {
                        spawnableMobs.Add(spawnableMobsFor4p[i]);
                    }
                    break;
            }

            nbMobsList = spawnableMobs.Count;
            mobListPicked = true;
        }
        // A change in the tagged player count in either direction refreshes players and the stored
        // count.
        if (nbExistingPlayer < (GameObject.FindGameObjectsWithTag("Player")).Length)
        {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;
            mobListPicked = false; // The mob list for the new count is picked on the next frame
        }
        else if (nbExistingPlayer > (GameObject.FindGameObjectsWithTag("Player")).Length)
        {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;
            mobListPicked = false;
        }
        
        if (players != null)
        {
            // Any player within spawnTriggerRadius makes the spawner active; an empty players
            // array leaves playerInRange at its previous value.
            for (int i = 0; i < players.Length; i++)
            {
                if (Vector3.Distance(players[i].transform.position, transform.position) < spawnTriggerRadius)
                {
                    playerInRange = true;
                    break;
                }
                else
                {
                    playerInRange = false;   
                }
            }
    
            if (nbMobsSpawn < nbMaxMobs && playerInRange)
            {
                timer -= Time.deltaTime;
    
                if (timer <= 0)
                {
                    // Up to nbMobsPerSpawn attempts per tick, stopping early at the cap; with
                    // spawnTimer 3, a tick comes every 3 seconds of in-range time, and failed
                    // chance rolls still use up their attempt.
                    for (int i = 0; i < nbMobsPerSpawn; i++)
                    {
                        Debug.Log("i: " + i);
                        if (nbMobsSpawn >= nbMaxMobs)
                        {
                            break;
                        }
    
                        SpawnMob();
                    }
                    
                    timer = spawnTimer;
                }
            }
            
            // Despawning runs only when no player is within trigger range, and only on the server.
            if (nbMobsSpawn > 0 && playerInRange == false)
            {
                if (isServer)
                {
                    DespawnMob();
                }
            }
        }
    }

    private void DespawnMob()
    {
        GameObject spawnedMob;
        bool allPlayerOutRange = true;

        // Iterates back to front so Remove does not shift entries not yet visited. A mob is kept
        // if any player is within despawnDistance; with 100, players at 80 and 150 units keep it
        // alive.
        for (int i = syncSpawnedMobs.Count - 1; i > -1; i--)
        {
            spawnedMob = NetworkClient.spawned[syncSpawnedMobs[i]].gameObject;
            for (int j = 0; j < players.Length; j++)
            {
                if (Vector3.Distance(spawnedMob.transform.position, players[j].transform.position) <= despawnDistance)
                {
                    allPlayerOutRange = false;
                    break;
                }
            }
            
            if (allPlayerOutRange)
            {
                NetworkServer.UnSpawn(spawnedMob);
                syncSpawnedMobs.Remove(syncSpawnedMobs[i]);
                Destroy(spawnedMob);
                RpcDespawn();
            }

            // Reset per mob so one kept mob does not protect the next.
            allPlayerOutRange = true;
        }
    }
}
