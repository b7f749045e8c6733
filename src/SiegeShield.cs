/*
 * Siege weapon whose parts are drawn as one combined mesh until it is killed; then they fall apart
 * as separate physics bodies. Its navigation handler drives the NavMeshAgent from the control
 * unit's AI: half speed toward an ordered position, full speed toward a target beyond attack
 * range, and a stop otherwise.
 */
using UnityEngine;

public class SiegeShield : SiegeWeapon
{
    public GameObject[] parts;

    private GameObject combinedObject;

    protected override void OnStart()
    {
        // The first object returned by the combiner is the one hidden on kill.
        combinedObject = DynamicMeshCombiner.CombineObjects(parts, gameObject, false, false, true, false, false)[0];
        // Requires a HealthComponent on this object. On kill, each part needs a Renderer and a
        // Rigidbody, which are turned back on and released to gravity.
        gameObject.GetComponent<HealthComponent>().onKill += delegate
        {
            combinedObject.SetActive(false);
            Rigidbody rigidbody = null;
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].GetComponent<Renderer>().enabled = true;
                rigidbody = parts[i].GetComponent<Rigidbody>();
                rigidbody.isKinematic = false;
                rigidbody.useGravity = true;
                rigidbody = null;
            }
        };
    }

    protected override void OnAttackPossible()
    {
    }

    public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
        if (controlUnitAI != null)
        {
            bool stop = false;
            if (moveToPos)
            {
                // With speed 5 the agent moves at 2.5 toward an ordered position.
                agent.speed = speed * 0.5f;
                agent.SetDestination(targetPos);
            }
            else if (target != null && Vector3.Distance(target.transform.position, currentPos) > controlUnitAI.attackDistance)
            {
                agent.speed = speed;
                agent.SetDestination(target.transform.position);
            }
            else
            {
                stop = true;
            }
            // The agent is written only when the stop state changes. On stopping, its velocity is
            // cleared so it does not keep coasting.
            if (agent.isStopped != stop)
            {
                agent.isStopped = stop;
                if (stop)
                {
                    agent.velocity = Mathp.zeroVector;
                }
            }
        }
    }
}
