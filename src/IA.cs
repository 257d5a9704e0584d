/*
 * Base class for networked creature AI. Each frame the server scans the tagged player objects and
 * checks whether one is inside the detection radius or visible in a vision cone. It then moves a
 * countdown timer that switches the creature between BASIC and ALERT, and calls the subclass's
 * Basic or Alert with a matching agent speed. Damage goes from a client's TakeDamage to a server
 * command, then to an RPC that lowers health on every client, records the hitter and starts the
 * death sequence at zero health. Health, target id and the detection timer are SyncVars, so
 * clients mirror the server's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using Mirror;
using FMODUnity;
using UnityEngine.SceneManagement;

/// <summary>
/// Classe générique des IA
/// </summary>
public abstract class IA : NetworkBehaviour, IDamageable
{
    // Stats
    [SerializeField] [SyncVar] protected int totalHealth; // Vie totale
    /// <summary>
    /// Filled from totalHealth on the server in Start, and lowered on each client by
    /// RpcCallOnDamage.
    /// </summary>
    [SerializeField] [SyncVar] protected int currentHealth; // Vie actuelle
    [SerializeField] protected float speed; // Vitesse actuelle
    [SerializeField] protected float alertSpeed; // Vitesse d'aggro
    [SerializeField] protected float turningSpeed =0.05f; // Vitesse de rotation
    [SerializeField] protected float pathRadius; // Rayon de recherche de destination de l'agent
    [SerializeField] protected float repositionRadius; // Distance max par rapport au zone de spawn
    [SerializeField] protected float detectionRadius; // Rayon de détection
    [SerializeField] protected float visionDistance; // Distance de détection avec une vision claire (ralyon plus grand que la distance de détection)
    [SerializeField] protected float visionAngle; // Angle de détection avec une vision claire
    /// <summary>
    /// Whatever is serialized here is overwritten in Start with the larger of visionDistance and
    /// detectionRadius.
    /// </summary>
    [SerializeField] protected float aggroSearchRadius; // Rayon pour changer d'aggro (auto calculé dans un souci d'opti)
    /// <summary>
    /// In BASIC, tempTimer rises toward this value while no player is seen and falls while one is.
    /// For example, with alertTimer 2 the AI needs 2 seconds of continuous sighting from full to
    /// reach 0 and turn ALERT.
    /// </summary>
    [SerializeField] protected float alertTimer; // Temps du rayons de détection
    /// <summary>
    /// Grace time in ALERT: while a player is seen the timer is held at this value, and once sight
    /// is lost it counts down to 0 before the AI returns to BASIC.
    /// </summary>
    [SerializeField] protected float unAlertTimer; // Temps du rayons de détection en mode "alert" (updated)
    [SerializeField] protected float aggroCheckTimer; // Temps pour checker si il y a un meilleur aggro (temps actuel pris en compt)
    [SerializeField] [SyncVar] protected int damage; // Dégats d'attaque
    
    [SerializeField] protected string IAName;  // Nom de l'IA
    [SerializeField] [SyncVar] protected State iAState = State.BASIC; // Etat de l'IA
    [SerializeField] protected Behaviour IABehaviour = Behaviour.AGGRESIVE;
    [SerializeField] protected GameObject corpse;

    /// <summary>
    /// Rebuilt in Update only when the number of tagged players changes.
    /// </summary>
    protected GameObject[] players = new GameObject[0]; // List des joueurs (reset quand 0 players détectés)
    [SerializeField][SyncVar] protected uint targetNetId; // Id du joueur à suivre (de base le premier joueur connecté)
    protected NavMeshAgent agent; // NavMeshAgent
    /// <summary>
    /// Starts at 0, so a player already in range on the first server frame switches the AI to ALERT
    /// at once.
    /// </summary>
    [SerializeField] [SyncVar] protected float tempTimer = 0f; // Timer d'alerte
    [SerializeField][SyncVar] protected bool playerInRange = false; // Player present dans le rayon de détection
    [SerializeField][SyncVar] protected bool isTargeting = false; // Player present dans le rayon de détection

    [SyncVar] protected uint spawnerIdNet; // Id du spawner
    protected int nbExistingPlayer; // Nombre de joueurs dans la partie

    // Animator
    protected Animator anim;
    protected NetworkAnimator net_Anim;

    //Mat
    protected Material matOutline;
    /// <summary>
    /// Copied from the Spawner's spawnTriggerRadius in Start; left at 0 when a Boss component is
    /// present.
    /// </summary>
    protected int triggerCircleRadius;

    [SerializeField]private EventReference fmodStepEvent;
    private FMOD.Studio.EventInstance fmodStepInstance;
    [SerializeField] private GameObject VFXHit;


    public event UnityAction OnDamaged;
    public event UnityAction OnDetection;
    public int CurrentHealth { get { return currentHealth; } }
    public int TotalHealth { get { return totalHealth; } }

    public string GetName { get { return IAName; } }
    public uint SpawnerIdNet { get { return spawnerIdNet; } set { spawnerIdNet = value; } }
    public State IAState { get { return iAState; } set { iAState = value; } }

    /// <summary>
    /// Caches components that Start and Update rely on, so Awake must run before them.
    /// </summary>
    protected virtual void Awake() {
        agent = GetComponent<NavMeshAgent>();
        anim = GetComponentInChildren<Animator>();
        net_Anim = GetComponent<NetworkAnimator>();
    }

    protected virtual void Start() {
        agent.speed = speed;
        // Takes the larger radius so ChangeAggro can consider every player that either detection
        // path could pick up.
        if (visionDistance > detectionRadius) { aggroSearchRadius = visionDistance; } else { aggroSearchRadius = detectionRadius; }

        // Reattaches the AI to its spawner object, looked up by spawnerIdNet. Update measures the
        // spawner circle from transform.parent, so the parent must be set before then.
        if (transform.parent == null) { transform.parent = NetworkClient.spawned[spawnerIdNet].transform; } // Si le script est sur le parent

        //setup max Hp
        if (isServer) { currentHealth = totalHealth;
            // Sends the server's transform to clients so their copies start in the same pose.
            RpcSyncPos(transform);
        }

        // Creature ?
        if (GetComponent<Boss>() == false) { triggerCircleRadius = GetComponentInParent<Spawner>().spawnTriggerRadius; }

        fmodStepInstance = SoundManager.Instance.InstanceSound(fmodStepInstance, fmodStepEvent);
    }

    protected virtual void Update()
    {
        // The player list is refreshed only when the tagged count grows or shrinks, not when
        // players are swapped at equal count.
        if (nbExistingPlayer < GameObject.FindGameObjectsWithTag("Player").Length) {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = (GameObject.FindGameObjectsWithTag("Player")).Length;

            if (isServer) {
                // Action quand un joueur rejoint la partie
            }

        } else if (nbExistingPlayer > GameObject.FindGameObjectsWithTag("Player").Length) {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = (GameObject.FindGameObjectsWithTag("Player")).Length;

            // Action quand un joueur quitte la partie
        }
        if (isServer) {

            // Player detection
            for (int i = 0; i < players.Length; i++)
            {
                // Aggressive AIs ignore players outside the spawner's trigger circle, measured
                // from the parent. Passive AIs skip this test.
                if (Vector3.Distance(this.transform.parent.position, players[i].transform.position) >= triggerCircleRadius && IABehaviour == Behaviour.AGGRESIVE)
                {
                    playerInRange = false;
                    continue;
                }
                
                // Close-range detection ignores line of sight but skips dead players.
                if (Vector3.Distance(transform.position, players[i].transform.position) < detectionRadius
                && !players[i].GetComponent<PlayerHability>().GetDeath())
                {
                    playerInRange = true;

                    // A stealthed player still counts as in range and drives the alert timer, but
                    // is not chosen as target. An existing target is kept, and break makes the
                    // first matching player in the array win.
                    if (isTargeting || players[i].GetComponent<PlayerHability>().GetStealthBonus()) { break; }
                    targetNetId = players[i].GetComponent<NetworkIdentity>().netId;
                    isTargeting = true;
                    break; 
                }  

                else if (IsVisionClear(visionDistance, players[i]) && !players[i].GetComponent<PlayerHability>().GetDeath())
                {   
                    // Vision cone test. For example, visionAngle 90 accepts players up to 45
                    // degrees either side of forward.
                    if (Vector3.Angle(players[i].transform.position - transform.position, transform.forward) < visionAngle / 2)
                    {
                        playerInRange = true;

                        if (isTargeting || players[i].GetComponent<PlayerHability>().GetStealthBonus()) { break; }
                        targetNetId = players[i].GetComponent<NetworkIdentity>().netId;
                        isTargeting = true;
                        break;
                    }
                    else
                    {
                        // Without a break, the loop goes on, so playerInRange ends up reflecting
                        // the last player examined.
                        playerInRange = false;
                    }
                }
                else
                {
                  playerInRange = false;
                }
            }

            // Detection timer state machine. Only one branch runs per frame, chosen by sighting
            // and current state.
            if (playerInRange && iAState == State.BASIC)
            {
                tempTimer = tempTimer - Time.deltaTime;
                if (tempTimer <= 0f) {
                    IAState = State.ALERT; }

                if (isServer)
                {
                    // Pushes the new timer to clients, where GetDetectionRatio reads it, and fires
                    // OnDetection there.
                    RpcCallOnDetection(tempTimer);
                }
            }

            else if (!playerInRange && iAState == State.BASIC && tempTimer != alertTimer)
            {
                // Recovers toward alertTimer at real-time rate and is clamped so the inequality
                // test above stops this branch once full.
                tempTimer = tempTimer + Time.deltaTime;

                if (tempTimer > alertTimer)
                {
                    tempTimer = alertTimer;
                }

                if (isServer)
                {
                    RpcCallOnDetection(tempTimer);
                }
            }

            else if (playerInRange && IAState == State.ALERT && (tempTimer < unAlertTimer)) {
                // Entering ALERT leaves tempTimer at or below 0, so the next sighted frame lifts
                // it straight to unAlertTimer.
                tempTimer = unAlertTimer;
            }

            else if (!playerInRange && IAState == State.ALERT)
            {
                tempTimer = tempTimer - Time.deltaTime;

                if (tempTimer <= 0f)
                {
                    // Clearing isTargeting lets the next detection in BASIC pick a new target.
                    isTargeting = false;
                    IAState = State.BASIC;
                }
            }


            // State detection
            switch (iAState)
            {
                // A dead AI gets no behaviour call and keeps whatever agent settings it had.
                case State.DEAD:
                    break;

                case State.BASIC:

                    // Acceleration is set equal to speed, so the agent reaches full speed in about
                    // one second.
                    agent.speed = speed;
                    agent.acceleration = speed;
                    Basic();

                    break;

                case State.ALERT:

                    agent.speed = alertSpeed;
                    agent.acceleration = alertSpeed;
                    Alert();

                    break;

                default:

                    // Any unexpected state value is forced back to BASIC.
                    IAState = State.BASIC;
                    break;
            }
        }

        // Client-side outline toggle, active only once matOutline has been assigned. It is set to
        // 1 while the local player's Track special skill is active and to 0 when no special skill
        // is active. Any other active skill leaves it unchanged.
        if (matOutline != null && UIManager._instance != null)
        {
            if (UIManager._instance.player.GetComponent<PlayerHability>().isSpecialSkillActive() && UIManager._instance.player.GetComponent<PlayerHability>().GetSpecialSkillPlayer().enumSkills == Skills.Track )
            {
                if (matOutline.GetInt("_SkillActive") == 0)
                    matOutline.SetInt("_SkillActive", 1);
            }
            else if (!UIManager._instance.player.GetComponent<PlayerHability>().isSpecialSkillActive())
            {
                if (matOutline.GetInt("_SkillActive") == 1)
                    matOutline.SetInt("_SkillActive", 0);
            }

        }
    }

    /// <summary>
    /// Fonctions gérant les états
    /// </summary>
    protected abstract void Basic();
    /// <summary>
    /// Called only on the server, once per frame from Update, after the agent speed for that state
    /// is set.
    /// </summary>
    protected abstract void Alert();

    /// <summary>
    /// Raycast pour détecter les joueurs avec Raycast
    /// </summary>
    /// <param name="_Distance">Distance de détection</param>
    /// <param name="_Player">Joueur</param>
    /// <returns bool></returns>
    protected bool IsVisionClear(float _Distance, GameObject _player)
    {
        // Returns true when the first collider hit on the ray toward the player, within _Distance,
        // is tagged Player. That collider may be a different player.
        RaycastHit hit;

        if (Physics.Raycast(transform.position, (_player.transform.position - transform.position), out hit, _Distance) && hit.transform.gameObject.tag == "Player")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs in two passes: first it collects living players within aggroSearchRadius, then it
    /// targets the nearest one without a stealth bonus. If every candidate is stealthed,
    /// targetNetId is left unchanged. If there are no candidates and nobody is in range, the target
    /// is cleared to 0.
    /// </summary>
    protected void ChangeAggro() {
        // Changement d'aggro
        List<GameObject> _tempTargetList = new List<GameObject>();
        for (int i = 0; i < players.Length; i++) {
            if (Vector3.Distance(transform.position, players[i].transform.position) < aggroSearchRadius && !players[i].GetComponent<PlayerHability>().GetDeath()) {
                _tempTargetList.Add(players[i]);
            }
        }

        if (_tempTargetList.Count > 0) {


            // Starts at infinity so the first non-stealthed candidate always wins the comparison.
            float _distTempTarget = Mathf.Infinity;

            for (int i = 0; i < _tempTargetList.Count; i++) {
                float candidateDistance = Vector3.Distance(transform.position, _tempTargetList[i].transform.position);
                if (_distTempTarget > candidateDistance && !_tempTargetList[i].GetComponent<PlayerHability>().GetStealthBonus()) {
                    _distTempTarget = candidateDistance;
                    targetNetId = _tempTargetList[i].GetComponent<NetworkIdentity>().netId;
                }
            }

        } else if (!playerInRange) {
            targetNetId = 0;
        }
    }

    #region Command
    /// <summary>
    /// Callable by any client without authority. It simply relays to every client through RpcDie.
    /// </summary>
    [Command(requiresAuthority = false)]
    protected virtual void CmdDie() {
        RpcDie();
    }

    [ClientRpc]
    private void RpcDie() {
        // Every client that ran CooldownDeath calls CmdDie, so this RPC can arrive several times.
        // The flag makes the conversion happen once.
        if(!isAlreadyDead) {
            isAlreadyDead = true;

            GetComponent<ResourceCorpse>().enabled = true;
            // Removes the second child object; the child order in the prefab must match this
            // index.
            Destroy(transform.GetChild(1).gameObject);
            GetComponent<Collider>().isTrigger = true;
            Vector3 _center = new Vector3();
            // The corpse prefab's name selects a collider centre offset. Any name not listed
            // leaves the collider as it is.
            switch(corpse.name) {
                case "CorpseGoat": {
                    _center = GetComponent<BoxCollider>().center;
                    _center.x = -0.5f;
                    GetComponent<BoxCollider>().center = _center;
                    break;
                }
                case "CorpseWolf": {
                    _center = GetComponent<BoxCollider>().center;
                    _center.x = 0.3f;
                    GetComponent<BoxCollider>().center = _center;
                    break;
                }
                case "Corpse_demon_blue" : {
                    _center = GetComponent<CapsuleCollider>().center;
                    _center.z = -0.8f;
                    GetComponent<CapsuleCollider>().center = _center;
                    break;
                }
                case "Corpse_demon_red" : {
                    _center = GetComponent<CapsuleCollider>().center;
                    _center.z = -0.8f;
                    GetComponent<CapsuleCollider>().center = _center;
                    break;
                }
                case "Corpse_demon_white" : {
                    _center = GetComponent<CapsuleCollider>().center;
                    _center.z = -0.8f;
                    GetComponent<CapsuleCollider>().center = _center;
                    break;
                }
            }
        }
    }

    [Command(requiresAuthority = false)]
    protected void CmdCallOnDamage(int _amount, uint player) {
        // Spawns the hit effect on the network, owned by the calling connection.
        NetworkServer.Spawn(Instantiate(VFXHit, transform.position, transform.rotation), connectionToClient);
        
        RpcCallOnDamage(player, _amount);

        // The first attacker becomes the target if the AI has none yet.
        if (!isTargeting)
        {
            targetNetId = player;
            isTargeting = true;
        }
    }

    /// <summary>
    /// Turns around the vertical axis only. Each call covers turningSpeed of the remaining angle;
    /// with 0.05, each frame closes 5% of the gap, so turning eases out as it nears the target.
    /// </summary>
    protected void RotateIA(Vector3 _target)
    {
        Vector3 direction = _target - transform.position;
        direction.y = 0;

        transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.LookRotation(direction), turningSpeed);
    }

    public bool isAlreadyDead;

    /// <summary>
    /// Runs on every client. Only a client whose local player is in hitByPlayers counts the kill,
    /// and the first matching component type decides the quest name. After 1.5 seconds, non-boss
    /// AIs request the corpse conversion.
    /// </summary>
    IEnumerator CooldownDeath() {
        net_Anim.SetTrigger("Death");

        agent.ResetPath();
        agent.velocity = Vector3.zero;

        if (hitByPlayers.Contains(NetworkClient.localPlayer.netId)) {
            if (TryGetComponent(out Wolf wolf)) {
                QuestManager.UpdateKillTasks("Wolf");
            } else if (TryGetComponent(out Fox fox)) {
                QuestManager.UpdateKillTasks("Fox");
            } else if (TryGetComponent(out Goat goat)) {
                QuestManager.UpdateKillTasks("Goat");
            } else if (TryGetComponent(out CreatureX creatureX)) {
                QuestManager.UpdateKillTasks("Demon");
            } else if (TryGetComponent(out Boss boss)) {
                QuestManager.UpdateKillTasks("Boss");
            }
        }

        yield return new WaitForSeconds(1.5f);
        if (gameObject.GetComponent<Boss>() == null) { CmdDie(); }
    }

    /// <summary>
    /// Server-owned list, synced to clients, that decides who gets kill credit in CooldownDeath.
    /// </summary>
    readonly SyncList<uint> hitByPlayers = new SyncList<uint>();

    [Command(requiresAuthority = false)]
    private void CmdAddHitByPlayers(uint player) {
        hitByPlayers.Add(player);
    }
    #endregion

    #region ClientRpc
    /// <summary>
    /// Runs on every client, so each one lowers its own health copy and checks for death on its
    /// own.
    /// </summary>
    [ClientRpc]
    protected void RpcCallOnDamage(uint player, int _amount) {
        
        // Apply damage on client
        currentHealth = currentHealth - _amount;


        // Ajouter à la liste des player ayant touché l'IA
        if ( !hitByPlayers.Contains(player)) {
            // The Contains check uses this client's synced copy, and the add goes through the
            // server because only the server may modify the SyncList.
            CmdAddHitByPlayers(player);
        }

        OnDamaged?.Invoke();

        // Check if die
        if (currentHealth <= 0 && iAState != State.DEAD) {
           
            // Death handling is guarded by state, so later hit RPCs on a dead AI do not restart
            // it.
            PlayDeathSound();

            // For a boss, this stops its emitter, asks all clients to remove the boss health bar
            // and notifies the local player.
            if(gameObject.GetComponent<Boss>() != null) {
                Destroy(GetComponent<FMODUnity.StudioEventEmitter>());
                CmdRemoveHealthBar();
                UIManager._instance.player.GetComponent<PlayerHability>().CallOnDeadBoss();
            }
           
            StartCoroutine(CooldownDeath());
            // Setting DEAD here also stops TakeDamage from sending further damage.
            IAState = State.DEAD;
        }
    }

    [ClientRpc]
    protected void RpcSyncPos(Transform _transform) {
        // Copies the received local pose only when the received transform is not this object's
        // own.
        if(transform != _transform) {
            transform.localPosition = _transform.localPosition;
            transform.localRotation = _transform.localRotation;
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdRemoveHealthBar() {
        RpcRemoveHealthBar();
        
    }
    [ClientRpc]
    private void RpcRemoveHealthBar() {
        // Looks up the boss health bar under PlayerUI and destroys its object if one exists.
        if(UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<HealthBarBoss>() != null) {
            Destroy(UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<HealthBarBoss>().gameObject);
        }        
    }
    /// <summary>
    /// Moves the 3D sound to the current position and applies the current effect volume before each
    /// play.
    /// </summary>
    public void PlayStepSound()
    {
        fmodStepInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.gameObject.transform.position));
        fmodStepInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodStepInstance.start();
    }

    protected virtual void OnDestroy()
    {
        // Frees the FMOD instance created in Start.
        fmodStepInstance.release();
    }
    /// <summary>
    /// Empty sound hooks for subclasses to override.
    /// </summary>
    protected virtual void PlayAlertSound()
    {
    }

    protected virtual void PlayDeathSound()
    {
    }

    

    protected virtual void PlayHurtSound()
    {
    }

    protected virtual void PlayAttackSound()
    {
    }

    /// <summary>
    /// Only a client, including a host, sends damage, and nothing is sent once the local copy is
    /// DEAD.
    /// </summary>
    public virtual void TakeDamage(int _amount, GameObject player) {
        if (isClient && iAState != State.DEAD) {
           
            CmdCallOnDamage(_amount, player.GetComponent<NetworkIdentity>().netId);
            PlayHurtSound();
        }
    }

    [ClientRpc]
    protected void RpcCallOnDetection(float _tempTimer)
    {
        // Stores the server's timer locally so detection UI on this client matches the server.
        tempTimer = _tempTimer;
        OnDetection?.Invoke();
    }

    #endregion

    public float GetHealthRatio()
    {
        // For example, 30 of 120 health gives 0.25.
        return (float)(currentHealth) / (float)(totalHealth);
    }

    public float GetDetectionRatio()
    {
        // 0 while unnoticed, when tempTimer equals alertTimer, and 1 when it reaches 0. For
        // example, alertTimer 2 and tempTimer 0.5 gives 0.75.
        return 1 - (tempTimer / alertTimer);
    }

   

    /// <summary>
    /// Enums
    /// </summary>
    protected enum Behaviour {
        /// <summary>
        /// Only AGGRESIVE restricts detection to the spawner's trigger circle.
        /// </summary>
        AGGRESIVE, PASSIVE
    }

    public enum State {
        BASIC, ALERT, DEAD
    }
}
