/*
 * Runs a networked boss enemy on top of the IA base class, with nearly all decisions made on the
 * server. At start the server multiplies health and damage by the number of connections. The boss
 * roars until FinisedSpawning is called. After that, each frame it detects players and chases its
 * target while anyone is inside the arena. When the target is close and in front, it starts a
 * random attack; otherwise it walks back to its spawn point. ActivateHitbox, DeactivateHitbox and
 * FinishedAttack bracket each attack, and hitPlayers limits every player to one hit per attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;
using Mirror;
using FMOD;
using FMOD.Studio;
using FMODUnity;
public class Boss : IA
{
    // Attaques
    enum Attacks
    {
        /// <summary>
        /// Count is not an attack: it is the exclusive upper bound for Random.Range in Attack, so
        /// Front, Back and Jump are equally likely.
        /// </summary>
        Front,
        Back,
        Jump,
        Count,
    }

    // Mouvements 
   enum Movement_State
    {
        IDLE,
        WALK,
        ATTACK,
    }

    // Anim parameter

    [SerializeField] protected bool isFinishedSpawnAnim = false;
    [SerializeField] protected bool isDoingRoar = false;

    [SerializeField] protected float attackSpeed;
    /// <summary>
    /// Distance at or below which the boss stops its agent and tries to attack instead of chasing.
    /// </summary>
    [SerializeField] protected float attackRange;
    [SerializeField] private Movement_State movementState = Movement_State.IDLE;

    [SyncVar] private float movementTimer = 0.0f;

    /// <summary>
    /// Counts down in Alert; at or below zero the target is re-chosen and the timer reset to
    /// aggroCheckTimer. Its starting value of zero means the first Alert with a target re-evaluates
    /// aggro at once.
    /// </summary>
    [SyncVar] private float aggroChangeTimer = 0.0f;
    /// <summary>
    /// Set by Attack and cleared only by the cooldown coroutine, a failed range check, or death;
    /// while true, no new attack starts and the boss does not chase.
    /// </summary>
    [SerializeField, SyncVar] private bool isAttacking;

    /// <summary>
    /// Network ids of players already damaged by the current attack; OnTriggerEnter skips them, and
    /// CmdClearHitPlayers empties the list when the next attack begins.
    /// </summary>
    readonly SyncList<uint> hitPlayers = new SyncList<uint>();

    /// <summary>
    /// These two flags form the leash state: both false means engaged, isReturningSpawn means a
    /// path to spawn is set, isAtSpawn means the boss has snapped to spawn and idles.
    /// </summary>
    private bool isReturningSpawn;
    private bool isAtSpawn;

    /// <summary>
    /// Synced so that RpcAttackAnim and the hitbox toggles on clients read the attack the server
    /// chose.
    /// </summary>
    [SerializeField, SyncVar] private Attacks currentAttack;
    [SerializeField] private GameObject frontAttackHitbox;
    [SerializeField] private GameObject backAttackHitbox;
    [SerializeField] private GameObject jumpAttackHitbox;

    // HealthBar
    [SerializeField] private GameObject healthBarPrefab;

    [SerializeField] private BossArenaTrigger arenaLimit;
    [SerializeField]
    private EventReference fmodRoarEvent;
    /// <summary>
    /// Static, so every Boss shares one instance per sound; each Boss Start overwrites it through
    /// SoundManager.InstanceSound.
    /// </summary>
    private static EventInstance fmodRoarInstance;
    [SerializeField]
    private EventReference fmodFrontAttackEvent;
    private static EventInstance fmodFrontAttackInstance;

    [SerializeField]
    private EventReference fmodBackAttackEvent;
    private static EventInstance fmodBackAttackInstance;
    [SerializeField]
    private EventReference fmodJumpEvent;
    private static EventInstance fmodJumpInstance;

    [SerializeField]
    private EventReference fmodLandEvent;
    private static EventInstance fmodLandInstance;

    [SerializeField]
    private EventReference fmodDeathEvent;
    private static EventInstance fmodDeathInstance;

    // VFX
    [SerializeField] GameObject VFXClaw;
    [SerializeField] GameObject VFXJump;
    [SerializeField] GameObject VFXtrail;
    [SerializeField] GameObject trailpoint;
    [SerializeField] GameObject clawpoint;

    protected override void Start()
    {
        base.Start();

        // Scaling example: with 3 connections, totalHealth and damage are tripled and
        // currentHealth is refilled to the new total; with one connection nothing changes.
        int _nbConnection = NetworkServer.connections.Count;
        
        if(isServer)
        {
            if (NetworkServer.connections.Count > 1)
            {
            totalHealth *= _nbConnection;
            currentHealth = totalHealth;
            damage *= _nbConnection;
                
            }
                // Sent on the server whether or not scaling happened, so clients build a health
                // bar that can show the scaled total.
                RpcInitHealthBar();
        }

        // Requires the boss to sit under a BossSpawner; the arena trigger is taken from it rather
        // than from the serialized field.
        arenaLimit = GetComponentInParent<BossSpawner>().arenaLimit;

        agent.speed = this.speed;
        transform.LookAt(transform.parent);

        fmodRoarInstance = SoundManager.Instance.InstanceSound(fmodRoarInstance, fmodRoarEvent);
        fmodFrontAttackInstance = SoundManager.Instance.InstanceSound(fmodFrontAttackInstance, fmodFrontAttackEvent);
        fmodBackAttackInstance = SoundManager.Instance.InstanceSound(fmodBackAttackInstance, fmodBackAttackEvent);
        fmodJumpInstance = SoundManager.Instance.InstanceSound(fmodJumpInstance, fmodJumpEvent);
        fmodLandInstance = SoundManager.Instance.InstanceSound(fmodLandInstance, fmodLandEvent);
        fmodDeathInstance = SoundManager.Instance.InstanceSound(fmodDeathInstance, fmodDeathEvent);
    }

    protected override void Update()
    {
        // When the player count rises, the cached array is refreshed and the server re-sends the
        // health bar RPC so late joiners get one; clients that already have a bar ignore it.
        if (nbExistingPlayer < GameObject.FindGameObjectsWithTag("Player").Length)
        {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;
            if(isServer)
            {
                 RpcInitHealthBar();
            }
        }
        else if (nbExistingPlayer > GameObject.FindGameObjectsWithTag("Player").Length)
        {
            players = GameObject.FindGameObjectsWithTag("Player");
            nbExistingPlayer = GameObject.FindGameObjectsWithTag("Player").Length;
        }

        // Fighting logic runs only on the server, only after the spawn animation has finished, and
        // only while alive.
        if (isServer && isFinishedSpawnAnim && IAState != State.DEAD)
        {
            // Detection
            for (int i = 0; i < players.Length; i++)
            {
                // A player counts as detected when inside detectionRadius, or when visible within
                // half of visionAngle on each side of forward. The loop stops at the first living
                // detected player. That player becomes the target only if none is held and they
                // lack the stealth bonus.
                if (Vector3.Distance(transform.position, players[i].transform.position) < detectionRadius &&!players[i].GetComponent<PlayerHability>().GetDeath())
                {
                    playerInRange = true;
                    if (!isTargeting && !players[i].GetComponent<PlayerHability>().GetStealthBonus())
                    {
                        targetNetId = players[i].GetComponent<NetworkIdentity>().netId;
                        isTargeting = true;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (IsVisionClear(visionDistance, players[i]) && !players[i].GetComponent<PlayerHability>().GetDeath())
                {
                    if (Vector3.Angle(players[i].transform.position - transform.position, transform.forward) < visionAngle / 2)
                    {
                        playerInRange = true;
                        if (!isTargeting && !players[i].GetComponent<PlayerHability>().GetStealthBonus())
                        {
                            targetNetId = players[i].GetComponent<NetworkIdentity>().netId;
                            isTargeting = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        playerInRange = false;
                    }
                }
                else
                {
                    playerInRange = false;
                }
            }

            // Mouvement 
            if(agent.speed != alertSpeed)
            {
                agent.speed = alertSpeed;
                agent.acceleration = alertSpeed;
            }

            // While anyone is in the arena, a pending return is cancelled and the boss fights;
            // once the arena empties, one path to spawn is issued and the target is dropped.
            if(arenaLimit.bossSpawner.nbPlayerInArena > 0)
            {
                if (isReturningSpawn)
                {
                    agent.ResetPath();
                    isReturningSpawn = false;
                }
                if(isAtSpawn)
                {
                    isAtSpawn = false;
                }
                Alert();
            }
            else if(!isReturningSpawn && !isAtSpawn)
            {
                agent.SetDestination(GetComponentInParent<BossSpawner>().spawnPoint.transform.position);
                isReturningSpawn = true;
                isTargeting = false;
            }
            else if( agent.remainingDistance <= 0.1f && isReturningSpawn && !isAtSpawn)
            {
                Vector3 _spawnPos = GetComponentInParent<BossSpawner>().spawnPoint.transform.position;
                agent.ResetPath();
                transform.position = new Vector3(_spawnPos.x, transform.position.y, _spawnPos.z);
                isReturningSpawn = false;
                anim.SetInteger("MovementState", 0);
                isAtSpawn = true;
            }
            else if(isAtSpawn && !isReturningSpawn)
            {
                // Idling at spawn, the boss keeps turning toward its parent, the same facing set
                // in Start.
                RotateIA(transform.parent.position);
                if(movementState != Movement_State.IDLE)
                {
                    movementState = Movement_State.IDLE;
                }
            }
            
        }
        else if (isServer && !isDoingRoar)
        {
            isDoingRoar = true;
            net_Anim.SetTrigger("Roar");
        }


        // Dying mid-attack turns off every hitbox and stops all coroutines. Because the cooldown
        // coroutine is stopped too, isAttacking is cleared here directly.
        if (IAState == State.DEAD && isAttacking)
        {
            frontAttackHitbox.SetActive(false);
            backAttackHitbox.SetActive(false);
            jumpAttackHitbox.SetActive(false);
            StopAllCoroutines();
            isAttacking = false;
        }

        if(IAState == State.DEAD && gameObject.layer != 11)
        {
            gameObject.layer = 11;
        }

    }

    /// <summary>
    /// Left empty because Update calls Alert directly whenever the arena has players.
    /// </summary>
    protected override void Basic()
    {

    }

    protected override void Alert()
    {
        if (targetNetId != 0)
        {
            // Update aggro timer
            aggroChangeTimer -= Time.deltaTime;

            // Check if aggro needs to be changed
            if (aggroChangeTimer <= 0f || NetworkServer.spawned[targetNetId].GetComponent<PlayerHability>().GetDeath() || !arenaLimit.bossSpawner.netIdPlayersInArena.Contains(targetNetId))
            {
                ChangeAggroBoss();
                aggroChangeTimer = aggroCheckTimer;
            }

            // Follow target
            if (targetNetId != 0)
            {
                // Attack if player are in range
                if (Vector3.Distance(transform.position, NetworkClient.spawned[targetNetId].transform.position) <= attackRange)
                {
                    agent.ResetPath();

                    // The attack cone is a quarter of visionAngle on each side; with visionAngle
                    // 120 the target must be under 30 degrees off forward, otherwise the boss
                    // turns in place.
                    if (Vector3.Angle(NetworkClient.spawned[targetNetId].transform.position - transform.position, transform.forward) < visionAngle / 4)
                    {
                        if (!isAttacking)
                        {
                            Attack();
                        }
                        else if (movementState != Movement_State.ATTACK)
                        {
                            movementState = Movement_State.ATTACK;
                            anim.SetInteger("MovementState", 0);
                        }
                    }
                    else
                    {
                        if (movementState != Movement_State.WALK && !isAttacking)
                        {
                            movementState = Movement_State.WALK;
                            anim.SetInteger("MovementState", 1);
                        }
                        RotateIA(NetworkClient.spawned[targetNetId].transform.position);
                    }
                }
                else if (!isAttacking && Vector3.Distance(transform.position, NetworkClient.spawned[targetNetId].transform.position) > attackRange)
                {
                    agent.SetDestination(NetworkClient.spawned[targetNetId].transform.position);

                    if (movementState != Movement_State.WALK)
                    {
                        if (agent.velocity.magnitude > 0.1f)
                        {
                            movementState = Movement_State.WALK;
                            anim.SetInteger("MovementState", 1);
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Picks the nearest non-stealthed player among the first nbPlayerInArena ids in the spawner's
    /// list. If every one of them is stealthed, the previous target is kept. It reads
    /// NetworkServer.spawned, so it must run on the server.
    /// </summary>
    protected void ChangeAggroBoss()
    {
        if(arenaLimit.bossSpawner.nbPlayerInArena > 0)
        {
            float distance = float.PositiveInfinity;
            float calculateDistance;

            for (int i = 0; i < arenaLimit.bossSpawner.nbPlayerInArena; i++)
            {
                
                calculateDistance = Vector3.Distance(transform.position, NetworkServer.spawned[arenaLimit.bossSpawner.netIdPlayersInArena[i]].transform.position);

                if (distance > calculateDistance && !NetworkServer.spawned[arenaLimit.bossSpawner.netIdPlayersInArena[i]].GetComponent<PlayerHability>().GetStealthBonus())
                {
                    distance = calculateDistance;
                    targetNetId = (arenaLimit.bossSpawner.netIdPlayersInArena[i]);
                }
            }
        }
        else
        {
            targetNetId = 0;
        }
        
    }

    /// <summary>
    /// Sets the flag that lets Update leave the roar branch and start the fighting logic.
    /// </summary>
    public void FinisedSpawning()
    {
        isFinishedSpawnAnim = true;
        return;
    }

    private void Attack()
    {
        isAttacking = true;

        // The attack is rolled before range and angle are checked again. If the check fails,
        // isAttacking is cleared so Alert can try on a later frame.
        currentAttack = (Attacks)Random.Range(0, (int)Attacks.Count);

        if (Vector3.Angle(NetworkClient.spawned[targetNetId].transform.position - transform.position, transform.forward) < visionAngle /4 && Vector3.Distance(transform.position, NetworkClient.spawned[targetNetId].transform.position) <= attackRange)
        {
            // The RPC sets the attack type on clients before the networked Attack trigger fires
            // the shared attack animation.
            RpcAttackAnim();

            net_Anim.SetTrigger("Attack");
        }
        else
        {
            isAttacking = false;
        }
    }

    [ClientRpc]
    private void RpcAttackAnim()
    {
        // Stays -1 only if currentAttack holds Count, which CmdClearHitPlayers treats as no
        // effect.
        int attack = -1;
        switch (currentAttack)
        {
            case Attacks.Front:
                anim.SetInteger("AttackType", 0);
                attack = 0;
                break;
            case Attacks.Back:
                anim.SetInteger("AttackType", 1);
                attack = 1;
                break;
            case Attacks.Jump:
                anim.SetInteger("AttackType", 2);
                attack = 2;
                break;
        }

        // Only the host instance issues the command, so hitPlayers is cleared and effects are
        // spawned once per attack, not once per client.
        if (isServer)
        {
            CmdClearHitPlayers(attack);
        }
    }

    /// <summary>
    /// isAttacking stays true until the cooldown ends, which keeps the boss from chasing or
    /// attacking during recovery.
    /// </summary>
    public void FinishedAttack()
    {
        StartCoroutine(AttackCooldownCoroutine());
    }

    /// <summary>
    /// Only the hitbox matching currentAttack is toggled; DeactivateHitbox mirrors this, so both
    /// must run while currentAttack is unchanged.
    /// </summary>
    public void ActivateHitbox()
    {
        switch (currentAttack)
        {
            case Attacks.Front:
                frontAttackHitbox.SetActive(true);
                break;
            case Attacks.Back:
                backAttackHitbox.SetActive(true);
                break;
            case Attacks.Jump:
                jumpAttackHitbox.SetActive(true);
                break;
            default:
                break;
        }
    }

    public void DeactivateHitbox()
    {
        switch (currentAttack)
        {
            case Attacks.Front:
                frontAttackHitbox.SetActive(false);
                break;
            case Attacks.Back:
                backAttackHitbox.SetActive(false);
                break;
            case Attacks.Jump:
                jumpAttackHitbox.SetActive(false);
                break;
            default:
                break;
        }
    }

    IEnumerator AttackCooldownCoroutine()
    {
        // Random.Range with integer arguments excludes the maximum, so the cooldown is 1 or 2
        // seconds, never 3.
        float attackCoolDown = Random.Range(1, 3);
        yield return new WaitForSeconds(attackCoolDown);
        isAttacking = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent<PlayerController>(out PlayerController player))
        {
            uint netId = player.GetComponent<NetworkIdentity>().netId;
            // The id is recorded through a command before damage is applied, so further contacts
            // in the same attack find it in hitPlayers and skip it.
            if (!hitPlayers.Contains(netId))
            {
                CmdAddHitPlayers(netId);
                NetworkClient.spawned[netId].GetComponent<IDamageable>().TakeDamage(damage, gameObject);
            }
        }
    }

    public override void TakeDamage(int _amount, GameObject player)
    { 
        // Hits on a dead boss are ignored. Otherwise the damage and the attacker's network id go
        // to the server, and the hurt sound plays locally.
        if(IAState != State.DEAD)
        {
            CmdCallOnDamage(_amount, player.GetComponent<NetworkIdentity>().netId);
            PlayHurtSound();
        }
    }


    /// <summary>
    /// requiresAuthority is false because clients without authority over the boss must report hits.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdAddHitPlayers(uint player)
    {
        hitPlayers.Add(player);
    }

    [Command(requiresAuthority = false)]
    private void CmdClearHitPlayers(int id)
    {
        // The id comes from RpcAttackAnim. A 0 spawns the claw effect after 0.8 s, a 1 spawns the
        // trail at once and destroys it 1.2 s later, and a 2 spawns the jump effect after 1.8 s.
        switch (id)
        {
            case 0:
                 StartCoroutine(SpawnClawVFXCoroutine());
                break;
            case 1:
                GameObject vfx = Instantiate(VFXtrail, trailpoint.transform.position, trailpoint.transform.rotation);
                NetworkServer.Spawn(vfx, connectionToClient);
                StartCoroutine(DestroyTrailVFXCoroutine(vfx));
                break;
            case 2:
                 StartCoroutine(SpawnJumpVFXCoroutine());
                break;
                
            default:
                break;
        }
        // Clearing here resets the one-hit-per-player rule at the start of each new attack.
        hitPlayers.Clear();
    }

    IEnumerator SpawnClawVFXCoroutine()
    {
        yield return new WaitForSeconds(0.8f);
        
        GameObject vfx = Instantiate(VFXClaw, clawpoint.transform.position, clawpoint.transform.rotation);
        NetworkServer.Spawn(vfx, connectionToClient);
    }

    IEnumerator SpawnJumpVFXCoroutine()
    {
        yield return new WaitForSeconds(1.8f);
        GameObject vfx = Instantiate(VFXJump, transform.position, transform.rotation);
        NetworkServer.Spawn(vfx, connectionToClient);
    }

    IEnumerator DestroyTrailVFXCoroutine(GameObject _trail)
    {
        yield return new WaitForSeconds(1.2f);
    
        Destroy(_trail);
    }

    [ClientRpc]
    private void RpcInitHealthBar()
    {
        // Creates at most one boss health bar under PlayerUI per client, so repeated RPCs from
        // Start and Update do not stack bars.
        if (UIManager._instance.playerUI.transform.Find("PlayerUI").GetComponentInChildren<HealthBarBoss>() == null)
        {
            GameObject healthBar = Instantiate(healthBarPrefab, UIManager._instance.playerUI.transform.Find("PlayerUI").transform);
            healthBar.GetComponent<HealthBarBoss>().SetBoss(gameObject);
        }
    }

    private void RandomMove()
    {
        Vector3 point;
        Vector3 randomPoint = Random.insideUnitSphere * pathRadius;

        point = transform.position + randomPoint;
        point = SearchBetterPos(point).position;

        agent.SetDestination(point);
    }

    private NavMeshHit SearchBetterPos(Vector3 newPos)
    {
        NavMeshHit hit;
        float maxDistance = 1f;
        while (!NavMesh.SamplePosition(newPos, out hit, maxDistance, NavMesh.AllAreas))
        {
            maxDistance++;
        };

        return hit;
    }

    /// <summary>
    /// Each sound method moves the shared static instance to the boss's current position, applies
    /// the sound-effect volume, and starts it. Because the instances are static, a second boss
    /// playing the same sound reuses that instance.
    /// </summary>
    protected override void PlayDeathSound()
    {
        fmodDeathInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodDeathInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodDeathInstance.start();
    }

    public void PlayJumpIA()
    {
        fmodJumpInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodJumpInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodJumpInstance.start();
    }

    public void PlayLandIA()
    {
        fmodLandInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodLandInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodLandInstance.start();
    }

    public void PlayRoarIA()
    {
        fmodRoarInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodRoarInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodRoarInstance.start();
    }

    public void PlayBackAttackSound()
    {
        fmodBackAttackInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodBackAttackInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());

        fmodBackAttackInstance.start();
    }

    public void PlayFrontAttackSound()
    {
        fmodFrontAttackInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodFrontAttackInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());

        fmodFrontAttackInstance.start();
    }
}
