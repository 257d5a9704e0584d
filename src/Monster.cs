/*
 * Drives a NavMeshAgent through three states: wandering near its parent spawner, chasing the
 * player, and returning to the spawner. The parent object must carry a Spawner, whose spawnRadius
 * bounds wandering and whose spawnTriggerRadius caps how far a chase may go from it. Each frame a
 * 5-unit view cone checks for the player; once a chase starts it continues while the monster stays
 * within the trigger radius, even if the player leaves the cone.
 */
using UnityEngine;
using UnityEngine.AI;

[SelectionBase]
public class Monster : MonoBehaviour
{
    private Transform player;
    private NavMeshAgent agent;
    /// <summary>
    /// Seconds until the next wander target; it starts at 0, so the first Update picks a
    /// destination at once.
    /// </summary>
    private float timer;
    private bool playerInRange;
    private bool onAttack;
    private bool onReturnSpawn;

    private void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        player = GameObject.Find("Player").transform;
    }

    private void Update()
    {
        if (Vector3.Distance(player.position, transform.position) < 5)
        {
            // Vector3.Angle is unsigned, so under 30 means within 30 degrees either side of
            // facing; seeing the player sets onAttack, which stays set after the player leaves the
            // cone.
            if (Vector3.Angle(transform.forward, player.position - transform.position) < 30)
            {
                playerInRange = true;
                onAttack = true;
            }
            else
                playerInRange = false;
        }
        else
            playerInRange = false;
        
        // Seeing the player while returning clears onAttack again, so a return to the spawner
        // cannot be interrupted by a new chase.
        if (playerInRange && onReturnSpawn)
        {
            onAttack = false;
        }

        if (onAttack == false && onReturnSpawn == false)
        {
            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                RandomMove();
                timer = Random.Range(1f, 6f);
            } 
        }
        else if (onAttack == true && onReturnSpawn == false)
        {
            int spawnTriggerRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnTriggerRadius;
            
            // The leash is measured from the spawner, not from the player; with spawnTriggerRadius
            // 100, a monster 101 units from the spawner gives up and heads back.
            if (Vector3.Distance(transform.position, transform.parent.position) > spawnTriggerRadius)
            {
                onAttack = false;
                onReturnSpawn = true;
                
                agent.SetDestination(transform.parent.position);
            }
            else
                agent.SetDestination(player.position);
            
        }
        else if (onAttack == false && onReturnSpawn == true)
        {
            int spawnRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnRadius;
            
            // The return ends once inside spawnRadius, then wandering resumes at once with a fresh
            // delay of 1 to 6 seconds.
            if (Vector3.Distance(transform.position, transform.parent.position) < spawnRadius)
            {
                onReturnSpawn = false;
                RandomMove();
                timer = Random.Range(1f, 6f);
            }
        }
    }

    private void RandomMove()
    {
        bool randomOK = false;
        int spawnRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnRadius;
        Vector3 randomPoint;
        
        // Samples points up to 6 units away on the XZ plane, keeping the current height, and
        // accepts the first within spawnRadius of the spawner, so the monster must be within
        // spawnRadius plus 6 of it or no sample can pass.
        do
        {
            Vector2 randomPos = Random.insideUnitCircle * 6f;
            randomPoint = transform.position;
            randomPoint.x += randomPos.x;
            randomPoint.z += randomPos.y;

            if (Vector3.Distance(randomPoint, transform.parent.position) < spawnRadius)
            {
                randomOK = true;
            }
        } while (randomOK == false);

        agent.SetDestination(randomPoint);
    }
}
