using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

/// <summary>
/// Script qui spawn le premier boss faible du jeu à la première intéraction avec Milia
/// </summary>
public class BossSpawner : NetworkBehaviour
{
    //variables pour périmètre où Milia peut encore parler, et aggro le boss
    [Header("Paramètre spawn mobs")]
    [SerializeField][SyncVar] bool isBossSpawned;
    [SerializeField] public GameObject spawnPoint;
    [SerializeField] public BossArenaTrigger arenaLimit;
    //prefab du mob sans âme pour spawn
    [Header("Paramètre des mobs")]
    [SerializeField] public Mobs bossPrefab;

    [SerializeField] public readonly SyncList<uint> netIdPlayersInArena = new SyncList<uint>();
    [SerializeField] [SyncVar] public int nbPlayerInArena;

    //vrai côté serveur une fois que le boss a été spawn
    private bool bossSpawnedOnServer;

    // Start is called before the first frame update
    void Start()
    {
        isBossSpawned = false;
    }


    /// <summary>
    /// fonction qui active la première fois le spawn du boss faible
    /// </summary>
    public void SpawnBoss()
    {

        if (!isBossSpawned)
        {
            isBossSpawned = true;

            //If isClient on lance la commande sur le serveur
            if (isClient == true)
            {
                CmdSpawner();
            }
        }


    }

    /// <summary>
    /// Méthode de command pour le spawn du premier boss
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdSpawner()
    {
        if (bossSpawnedOnServer)
        {
            return;
        }
        bossSpawnedOnServer = true;
        isBossSpawned = true;

        GameObject boss = Instantiate(bossPrefab.mob, spawnPoint.transform.position, Quaternion.identity, transform);
        boss.GetComponent<Boss>().SpawnerIdNet = netId;
        NetworkServer.Spawn(boss);
    }

    /// <summary>
    /// Méthode qui ajoute le joueur à la liste des joueurs présent dans l'arène
    /// </summary>
    /// <param name="_netId">NetId du joueur</param>
    [Command(requiresAuthority = false)]
    public void CmdAddPlayer(uint _netId)
    {
        //ajoute le joueur dans la liste des joueurs dans l'arène
        if (!NetworkServer.spawned.ContainsKey(_netId) || netIdPlayersInArena.Contains(_netId))
        {
            return;
        }
        netIdPlayersInArena.Add(_netId);
        nbPlayerInArena++;
    }
    
    /// <summary>
    /// Méthode qui retire le joueur de la liste des joueurs présent dans l'arène
    /// </summary>
    /// <param name="_netId">NetId du joueur</param>
    [Command(requiresAuthority = false)]
    public void CmdRemovePlayer(uint _netId)
    {
        //retire le joueur dans la liste des joueurs dans l'arène
        if (netIdPlayersInArena.Remove(_netId))
        {
            nbPlayerInArena--;
        }
    }
}
