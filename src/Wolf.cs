using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

// Classe héritant de la classe ia qui fait spécifiquement le comportement du Loup.
public class Wolf : IA
{
    #region Variables

    [SerializeField] protected float attackSpeed;
    [SerializeField] protected float attackRange;
    
    [SyncVar] private float movementTimer;
    [SyncVar] private float aggroChangeTimer;

    [SyncVar] private bool isAttacking;
    private Coroutine attackCoroutine;
    [SerializeField] private EventReference fmodAttackEvent;
    private FMOD.Studio.EventInstance fmodAttackInstance;
    [SerializeField] private EventReference fmodHurtEvent;
    private FMOD.Studio.EventInstance fmodHurtInstance;
    
    //Liste des personnages touchés par une attaque
    readonly SyncList<uint> hitPlayers = new SyncList<uint>();
    #endregion

    #region Methods unity
    protected override void Start()
    {
        base.Start();
        aggroChangeTimer = aggroCheckTimer;
        Material[] materials = transform.GetChild(0).GetChild(0).GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials;
        matOutline = materials[materials.Length-1];
        
        fmodAttackInstance = SoundManager.Instance.InstanceSound(fmodAttackInstance, fmodAttackEvent);
        fmodHurtInstance = SoundManager.Instance.InstanceSound(fmodHurtInstance, fmodHurtEvent);
    }

    protected override void Update()
    {
        base.Update();
        switch (IAState)
        {
            case IA.State.BASIC:
                if (agent.velocity.magnitude < 0.1f)
                {
                    net_Anim.SetTrigger("Idle");
                }
                else
                {
                    net_Anim.SetTrigger("Walk");
                }
                break;
            case IA.State.ALERT:
                if (agent.velocity.magnitude < 0.1f)
                {
                    net_Anim.SetTrigger("Idle");
                }
                else
                {
                    net_Anim.SetTrigger("Run");
                }
                break;
            case IA.State.DEAD:
                if (isAttacking)
                {
                    if (attackCoroutine != null) StopCoroutine(attackCoroutine);
                    isAttacking = false;
                }
                break;
        }
    }
    #endregion

    #region Methods IA behaviour
    
    //Mode d'attente classique, méthode abstract redéfinissant celle de la classe ia
    protected override void Basic()
    {
        int spawnRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnRadius;
        if (Vector3.Distance(transform.position, transform.parent.position) < spawnRadius)
        {
            movementTimer -= Time.deltaTime;
            if (movementTimer <= 0)
            {
                RandomMove();
                movementTimer = Random.Range(1f, 6f);
            }
        }
        else
        {
            agent.SetDestination(transform.parent.position);
        }
    }

    //Mode agressif spécifique au loup, méthode abstract redéfinissant celle ia
    protected override void Alert()
    {
        if (targetNetId != 0)
        {
            aggroChangeTimer -= Time.deltaTime; //On vérifie le timer pour l'agro
            if (aggroChangeTimer <= 0 || NetworkServer.spawned[targetNetId].GetComponent<PlayerHability>().GetDeath())
            {
                ChangeAggro(); //On change notre agro sur un des joueurs de la liste des joueurs touchés ou on retourne en mode basique
                aggroChangeTimer = aggroCheckTimer; //On remet le timer à sa valeur avant changement
            }
            if (targetNetId != 0)
            {
                if (Vector3.Distance(transform.position, transform.parent.position) < triggerCircleRadius && !isAttacking)
                {
                    if (IsVisionClear(attackRange,NetworkClient.spawned[targetNetId].gameObject))
                    {
                        if (Vector3.Angle(NetworkClient.spawned[targetNetId].transform.position - transform.position, transform.forward) < (visionAngle / 4))
                        {
                            agent.ResetPath();
                            agent.velocity = Vector3.zero;
                            if (!isAttacking)
                            {
                                attackCoroutine = StartCoroutine(CoroutineAttack());
                            }
                        }
                        else
                        {
                            RotateIA(NetworkClient.spawned[targetNetId].transform.position);
                        }
                    }
                    else
                    {
                        if (!isAttacking)
                        {
                            agent.SetDestination(NetworkClient.spawned[targetNetId].transform.position);
                        }
                    }
                }
                // Si le joueur est trop loin on arrête de poursuivre le joueur;
                else if (Vector3.Distance(transform.parent.position, NetworkServer.spawned[targetNetId].transform.position) >= triggerCircleRadius)
                {
                    ChangeAggro();
                    aggroChangeTimer = aggroCheckTimer;
                    if (targetNetId == 0)
                    {
                        IAState = IA.State.BASIC;
                        isTargeting = false;
                    }
                }
            }
        }
    }
    
    #endregion

    #region Attack

    //Coroutine d'attaque
    private IEnumerator CoroutineAttack()
    {
        isAttacking = true;
        if (Vector3.Angle(NetworkClient.spawned[targetNetId].transform.position - transform.position,transform.forward) < (visionAngle / 2) && IsVisionClear(attackRange,NetworkClient.spawned[targetNetId].gameObject))
        {
            net_Anim.SetTrigger("Fight");
            yield return new WaitForSeconds(attackSpeed);
            if (IAState == State.DEAD)
            {
                net_Anim.SetTrigger("Death");
            }
        }
        isAttacking = false;
    }
    
    //Méthode lancée à la fin de l'animation d'attaque pour mettre appliquer les points de dégâts de l'attaque
    public void AIAttack()
    {
        // Si la cible est toujours visible, dans l'angle du regard et toujours à portée on a touche.
        if (NetworkClient.spawned.ContainsKey(targetNetId) && Vector3.Angle(NetworkClient.spawned[targetNetId].transform.position - transform.position, transform.forward) < (visionAngle / 2) && IsVisionClear(attackRange,NetworkClient.spawned[targetNetId].gameObject))
        {
            NetworkServer.spawned[targetNetId].GetComponent<IDamageable>().TakeDamage(damage,gameObject);
        }
        
        fmodAttackInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodAttackInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodAttackInstance.start();
    }
    #endregion

    #region Serveur hit command
    
    //Ajout d'hits serveur
    [Command(requiresAuthority = false)]
    void CmdAddHitPlayers(uint player)
    {
        hitPlayers.Add(player);
    }

    //On clear la liste des personnges touchés en cas de mort du monstre
    [Command(requiresAuthority = false)]
    void CmdClearHitPlayers()
    {
        hitPlayers.Clear();
    }

    #endregion
    
    #region MoveIA
    
    //Pour chercher une position correct si la position donnée est hors navmesh
    NavMeshHit SearchBetterPos(Vector3 _newPos)
    {
        float epsilon = 1f;
        NavMeshHit closestHit;
             
        while (!NavMesh.SamplePosition(_newPos, out closestHit, epsilon, NavMesh.AllAreas)) 
        {
            epsilon++; 
        }
             
        return closestHit;
    }
    
    /* Méthode qui récupère une position random dans une sphere écrite dans pathRadius, effectue le calcul pour
     *  avoir une position dans le navmesh et se déplace */
    private void RandomMove()
    {
        bool positionok = false;
        int spawnRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnRadius;
        Vector3 finalPosition;
        do
        {
            Vector3 randomPos = Random.insideUnitSphere * pathRadius;
            finalPosition = transform.position + randomPos;
            finalPosition = SearchBetterPos(finalPosition).position;
            if (Vector3.Distance(finalPosition, transform.parent.position) < spawnRadius)
            {
                positionok = true;
            } 
        } while (!positionok);
        agent.SetDestination(finalPosition);
    }
    #endregion

    protected override void PlayHurtSound()
    { 
        fmodHurtInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position));
        fmodHurtInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodHurtInstance.start();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        fmodAttackInstance.release();
        fmodHurtInstance.release();
    }
}
