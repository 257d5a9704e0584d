/*
 * Wandering creature on top of IA. In the Basic state it roams to random NavMesh points within its
 * parent spawner's radius, and walks back to the spawner when it is outside that radius. In the
 * Alert state it runs away from the network object that targetNetId names, until that object
 * leaves the spawner's trigger circle. Update picks its animator trigger from the agent's speed
 * and the state.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// A goat: wanders inside its spawner's radius and flees from the player that alerted it.
/// </summary>
public class Goat : IA
{
    [SyncVar] private float movementTimer;

    protected override void Update()
    {
        base.Update();
        if (IAState != State.DEAD)
        {
            // A nearly still agent shows Idle even while alerted.
            net_Anim.SetTrigger(agent.velocity.magnitude < 0.1f ? "Idle" : IAState == State.ALERT ? "Run" : "Walk");
        }
    }

    protected override void Basic()
    {
        int spawnRadius = transform.parent.gameObject.GetComponent<Spawner>().spawnRadius;
        if (Vector3.Distance(transform.position, transform.parent.position) < spawnRadius)
        {
            movementTimer -= Time.deltaTime;
            if (movementTimer <= 0)
            {
                Vector3 randomPos = transform.position + Random.insideUnitSphere * pathRadius;
                // The snapped point must also lie inside the spawn radius, so a roam never leaves
                // it.
                if (NavMesh.SamplePosition(randomPos, out NavMeshHit hit, pathRadius, NavMesh.AllAreas)
                    && Vector3.Distance(hit.position, transform.parent.position) < spawnRadius)
                {
                    agent.SetDestination(hit.position);
                }
                // Reset even when no point was accepted, so a failed try waits one to six seconds.
                movementTimer = Random.Range(1f, 6f);
            }
        }
        else
        {
            agent.SetDestination(transform.parent.position);
        }
    }

    /// <summary>
    /// Runs straight away from its target until the target is out of its spawner's trigger circle.
    /// </summary>
    protected override void Alert()
    {
        if (targetNetId == 0 || !NetworkServer.spawned.ContainsKey(targetNetId))
        {
            IAState = State.BASIC;
            isTargeting = false;
            return;
        }
        Vector3 threat = NetworkServer.spawned[targetNetId].transform.position;
        // Distance is measured from the spawner, not from the goat.
        if (Vector3.Distance(transform.parent.position, threat) >= triggerCircleRadius)
        {
            targetNetId = 0;
            isTargeting = false;
            IAState = State.BASIC;
            return;
        }
        Vector3 away = transform.position - threat;
        away.y = 0;
        agent.SetDestination(transform.position + away.normalized * pathRadius);
    }
}
