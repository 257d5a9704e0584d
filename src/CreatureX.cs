using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using FMODUnity;
using Mirror;


/// <summary>
/// Script des mobs dormants
/// </summary>
public class CreatureX : IA
{
    [SerializeField] protected float attackSpeed; //Vitesse d'attaque
    [SerializeField] protected float attackRange; //Range d'attaque

    [SerializeField] [SyncVar] float movementTimer; //Timer de déplacement
    [SerializeField] [SyncVar] private float aggroChangeTimer; //Timer de recherche d'aggro
    [SerializeField] [SyncVar] private bool isAttacking; //Vrai si en train d'attaquer
    private Coroutine attackCoroutine; //Coroutine d'attaque en cours
    readonly SyncList<uint> hitPlayers = new SyncList<uint>(); //Liste des players touchés
    [SerializeField] [SyncVar] private bool isRepositioning; //Vrai si en train de se repositionner

    private DayNightCycle dayNightCycle; // Référence au DayNightCycle pour récupérer le temps du jour
    [SerializeField] [SyncVar] private bool isNightTime = true; //booléen savoir si nuit ou jour

    [SerializeField] protected float nightDetectionRadius; //Rayon de detection la nuit
    [SerializeField] protected float nightAlertTimer; //Delay avant que le mob entre dans son etat alerte la nuit

    [SyncVar] private float dayDetectionRadius; // Rayon de détection en mode jour
    [SyncVar] private float dayAlertTimer; // Delay avant que le mob entre dans son état alerte la journée
    [SyncVar] private float dayAggroSearchRadius; // Rayon de recherche d'aggro en mode jour
    [SyncVar] private bool hasNightValues = false; // Indicateur pour savoir si on utilise les valeurs de nuit

    [SerializeField] private EventReference fmodLaughEvent = default;//bruit de rire quand le boss pnj attaque
    private FMOD.Studio.EventInstance fmodLaughInstance;
    [SerializeField] private EventReference fmodHurtEvent = default;//son quand le pnj touche le joueur
    private FMOD.Studio.EventInstance fmodHurtInstance;

    //VARIABLES -----------------------------------------------



    /// <summary>
    /// Méthode unity qui regroupe les actions du Awake
    /// </summary>
    protected override void Awake()
    {
        base.Awake(); //Actions de l'Awake du IA parent
        dayNightCycle = GameObject.Find("Day Night Cycle").GetComponent<DayNightCycle>(); // Récupère le DayNightCycle
    }

    /// <summary>
    /// Methode unity qui lance les actions du Start
    /// </summary>
    protected override void Start()
    {
        base.Start(); //Actions du start du parent

        //Initialisation des valeurs par defauts
        aggroChangeTimer = aggroCheckTimer; //timer de changement d'aggro égal au timer de vérification d'aggro au début

        // initialiser les valeurs de jour
        dayDetectionRadius = detectionRadius;
        dayAlertTimer = alertTimer;
        dayAggroSearchRadius = aggroSearchRadius;

        //Recuperation du mesh renderer
        if (gameObject.name.Contains("White"))
        {
            Material[] mats = transform.GetChild(0).GetChild(0).GetChild(0).GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials;
            matOutline = mats[mats.Length - 1];
        }
        else
        {
            Material[] mats = transform.GetChild(0).GetChild(0).GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials;
            matOutline = mats[mats.Length - 1];
        }

        //Initialisation des sons
        fmodLaughInstance = SoundManager.Instance.InstanceSound(fmodLaughInstance, fmodLaughEvent);
        fmodHurtInstance = SoundManager.Instance.InstanceSound(fmodHurtInstance, fmodHurtEvent);

    }


    /// <summary>
    /// Methode unity update qui agit a chaque frame
    /// </summary>
    protected override void Update()
    {
        base.Update(); //Actions de l'update du parent

       // Check if it's time to change radius based on day/night cycle
        if (dayNightCycle.timeOfDay > 0.5f && dayNightCycle.timeOfDay <= 1f) // Nuit
        {
           if(!isNightTime)
           isNightTime = true;
        }

        else if (dayNightCycle.timeOfDay >= 0f && dayNightCycle.timeOfDay < 0.5f) // Jour
        {
            if(isNightTime)
            isNightTime = false;
        }
    
        // si c'est la nuit, applique les valeurs de nuit
        if (isNightTime && !hasNightValues)
        {
            detectionRadius = nightDetectionRadius;
            alertTimer = nightAlertTimer;
            aggroSearchRadius = nightDetectionRadius;

            hasNightValues = true; //confirme qu'on a appliqué les valeurs de nuit
        }

        // si c'est le jour, applique les valeurs de jour
        else if (!isNightTime && hasNightValues)
        {
            // restaurer les valeurs de jour
            detectionRadius = dayDetectionRadius;
            alertTimer = dayAlertTimer;
            aggroSearchRadius = dayAggroSearchRadius;

            hasNightValues = false; //confirme qu'on a appliqué les valeurs de jour
        }


    //Machine a etat du IA
    switch (IAState)
    {
        case State.BASIC:
            if (GetDetectionRatio() != 0) //Si quelquechose detecté
            {
                agent.ResetPath(); //On arrede de bouger l'agent
                agent.velocity = Vector3.zero;
                net_Anim.SetTrigger("Alert"); //trigger animation alerté
            }

            else
            {
                if (agent.velocity.magnitude < 0.1f) net_Anim.SetTrigger("Idle");//trigger animation Idle
                else
                {
                    net_Anim.SetTrigger("Run");//trigger animation Run
                }
            }
            break;

        case State.ALERT:
            if (agent.velocity.magnitude < 0.1f) net_Anim.SetTrigger("Idle");//trigger animation Idle
            else
            {
                net_Anim.SetTrigger("Run");//trigger animation Run
            }
            break;

        case State.DEAD:
            if (isAttacking) //Si le mob attaquait quand il meurt
            {
                if (attackCoroutine != null) StopCoroutine(attackCoroutine); //On stop son attaque
                isAttacking = false; //On le met en non attaque
            }
            break;

        default:
            break;
    }

        
    }

    /// <summary>
    /// Methode pour l'etat de base
    /// </summary>
    protected override void Basic()
    {
        int circleRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnRadius; //On recupere le rayon du comportement de base

        if (Vector3.Distance(transform.position, transform.parent.position) < circleRadius) //Si l'agent est dans le rayon du comportement de base
        {
            //On fait bouger le mob aleatoirement a interval regulier
            movementTimer -= Time.deltaTime;
            if (movementTimer <= 0f)
            {
                RandomMove();
                movementTimer = UnityEngine.Random.Range(1f, 6f);
            }
        }
        else
        {
            agent.SetDestination(transform.parent.position); //Sinon on le ramene dans son rayon
        }
    }

    /// <summary>
    /// Methode pour l'etat alert
    /// </summary>
    /// <returns></returns>
    protected override void Alert()
    {
        if (targetNetId != 0) //Si on a un objectif
        {
            //Check périodique du changement de target
            aggroChangeTimer -= Time.deltaTime;
            if (aggroChangeTimer <= 0f || NetworkServer.spawned[targetNetId].GetComponent<PlayerHability>().GetDeath()) //Si check ou si mort du player
            {
                ChangeAggro(); //On change de player detecté
                aggroChangeTimer = aggroCheckTimer; //On reset le check timer
            }

            if (targetNetId != 0) //Si on a toujours un objectif
            {
                if (Vector3.Distance(transform.position, transform.parent.position) < triggerCircleRadius && !isAttacking) //Si le player attaque dans sa zone de patrol
                {
                    if (IsVisionClear(attackRange, NetworkServer.spawned[targetNetId].gameObject) && !isRepositioning) //Si on peut attaquer le player on attaque
                    {
                        if (Vector3.Distance(transform.position, NetworkServer.spawned[targetNetId].transform.position) > 1.2f) //Si on est pas a bonne disntance du player
                        {
                            if (CheckVisionAngle()) //On check si la vision est bonne sur le player
                            {
                                agent.ResetPath(); //On arrede le mob pour empecher la rotation parasite
                                agent.velocity = Vector3.zero;
                                attackCoroutine = StartCoroutine(CoroutineAttack()); //On attaque
                            }
                            else
                            {
                                RotateIA(NetworkClient.spawned[targetNetId].transform.position); //Sinon on le fait se tourner vers le player
                            }
                        }
                        else //Meme chose que ci dessus mais pour un repositionnement tout pres
                        {
                            agent.ResetPath(); //On arrede de bouger l'agent
                            agent.velocity = Vector3.zero;
                            StartCoroutine(CoroutineRepositioning());
                        }
                    }
                    else //Sinon on le call pour l'avancer vers lui
                    {
                        if (!isRepositioning)
                        {
                            agent.SetDestination(NetworkServer.spawned[targetNetId].transform.position);

                            if (Vector3.Distance(transform.position, NetworkServer.spawned[targetNetId].transform.position) < attackRange)
                            {
                                agent.ResetPath(); //On arrete l'agent une fois a portee d'attaque
                                agent.velocity = Vector3.zero;
                            }
                        }
                        
                    }
                }
                else if (Vector3.Distance(transform.parent.position, NetworkServer.spawned[targetNetId].transform.position) >= triggerCircleRadius) //Si on sort de son radius d'alerte
                {
                    ChangeAggro(); //Reset des aggro au cas ou
                    aggroChangeTimer = aggroCheckTimer;

                    if (targetNetId == 0)
                    {
                        IAState = State.BASIC; //Set l'etat du IA a basic
                        isTargeting = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Methode du calcul de l'angle du mob par raport a sa cible
    /// </summary>
    /// <returns>True si la cible est bien dans l'angle</returns>
    bool CheckVisionAngle()
    {
        if (Vector3.Angle(NetworkClient.spawned[targetNetId].transform.position - transform.position, transform.forward) < visionAngle/4)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Coroutine de repositionnement
    /// </summary>
    /// <returns></returns>
    IEnumerator CoroutineRepositioning()
    {
        RepositionMove(); //Avance random
        isRepositioning = true;
        yield return new WaitForSeconds(1f);
        isRepositioning = false;
    }

    /// <summary>
    /// Coroutine d'attaque
    /// </summary>
    /// <returns></returns>
    IEnumerator CoroutineAttack()
    {
        isAttacking = true; //Attaque on

        if (CheckVisionAngle() && IsVisionClear(attackRange, NetworkClient.spawned[targetNetId].gameObject))
        {
            net_Anim.SetTrigger("Fight"); //Anim d'attaque

            yield return new WaitForSeconds(attackSpeed);

            if (IAState == State.DEAD) //Si on meurt en cours de coroutine
            {
                net_Anim.SetTrigger("Death");
            }
        }

        isAttacking = false; //Attaque off
    }


    //Joue le son d'attaque puis inflige les dégâts si la cible est visible
    public void AIAttack()
    {
        
        PlayAttackSound();
        //Attack
        if (NetworkClient.spawned.ContainsKey(targetNetId) && CheckVisionAngle() && IsVisionClear(attackRange, NetworkClient.spawned[targetNetId].gameObject))
        {
            NetworkServer.spawned[targetNetId].GetComponent<IDamageable>().TakeDamage(damage, gameObject);
        }
    }

    /// <summary>
    /// Commande pour ajouter un player touché par une attaque
    /// </summary>
    /// <param name="player"></param>
    [Command(requiresAuthority = false)]
    void CmdAddHitPlayers(uint player)
    {
        hitPlayers.Add(player);
    }

    /// <summary>
    /// Commande pour supprimer les player touchés par une attaque
    /// </summary>
    [Command(requiresAuthority = false)]
    void CmdClearHitPlayers()
    {
        hitPlayers.Clear();
    }

    /// <summary>
    /// Methode de recherche de la meilleur position proche a partir d'un point
    /// </summary>
    /// <param name="_newPos">Point vers lequel se repositionner</param>
    /// <returns>La position d'avancement ne sortant pas de la navmesh</returns>
    NavMeshHit SearchBetterPos(Vector3 _newPos)
    {
        NavMeshHit hit; int i = 1; //Les variables

        while(!NavMesh.SamplePosition(_newPos, out hit, i, NavMesh.AllAreas)) //Boucle qui cherche la meilleur position vers laquelle se deplacer
        {
            i++;
        }
        return hit;
    }

    /// <summary>
    /// Methode de deplacement aleatoire tant qu'on rest dans le spawn radius
    /// </summary>
    void RandomMove()
    {
        bool moveAuthorized = false; //Si la distance est bonne
        int circleRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnTriggerRadius; //rayon de spawn qui délimite mouvement Random

        Vector3 newPos; //La nouvelle position

        do //Boucle de recherche de position
        {
            Vector3 randDirection = UnityEngine.Random.insideUnitSphere * pathRadius;

            newPos = transform.position + randDirection; //Recuperation d'une nouvelle position
            newPos = SearchBetterPos(newPos).position;

            if (Vector3.Distance(newPos, transform.parent.position) < circleRadius) //Si la position est dans le radius circulaire
            {
                moveAuthorized = true; //On peut aller a cette position
            }
        } 
        while (!moveAuthorized); //Boucle tant que la position n'a pas été trouvée

        agent.SetDestination(newPos); //Distination du IA
    }

    /// <summary>
    /// Methode qui randomise le reposition d'un mob sur un rayon près de sa base et qui est sur la Navmesh
    /// </summary>
    void RepositionMove()
    {
        bool moveAuthorized = false;
        int circleRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnTriggerRadius;

        Vector3 newPos;

        do
        {
            Vector3 randDirection = UnityEngine.Random.insideUnitSphere * repositionRadius;

            newPos = transform.position + randDirection;
            newPos = SearchBetterPos(newPos).position;

            if (Vector3.Distance(newPos, transform.parent.position) < circleRadius)
            {
                moveAuthorized = true;
            }
        }
        while (!moveAuthorized);

        agent.SetDestination(newPos);
    }



    /// <summary>
    /// Fonction qui play le son à initiliser de l'ennemi quand il attaque
    /// </summary>
    protected override void PlayAttackSound()
    {
        fmodLaughInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position)); //position
        fmodLaughInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodLaughInstance.start();
    }

    /// <summary>
    /// Fonction qui play le son à initiliser de l'ennemi quand il reçoit des dégats
    /// </summary>
    protected override void PlayHurtSound()
    {
        fmodHurtInstance.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject.transform.position)); //position
        fmodHurtInstance.setVolume(SoundManager.Instance.GetVolumeForSoundEffect());
        fmodHurtInstance.start();
    }

    /// <summary>
    /// Methode unity qui libere les sons a la destruction
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        fmodLaughInstance.release();
        fmodHurtInstance.release();
    }
}
