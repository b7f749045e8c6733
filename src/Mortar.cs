/*
 * Runs an AI-controlled mortar on top of SiegeWeapon. A cooldown timer, counted down in OnUpdate,
 * gates Shoot, and OnUpdate tries to fire whenever the controlling AI has a target whose distance
 * lies strictly between minAttackDistance and attackDistance. Each shot takes its launch velocity
 * from a distance-based flight time and a randomly offset aim point.
 */
using UnityEngine;


public class Mortar : SiegeWeapon
{
    public GameObject projectilePrefab;

    public Transform projectileSpawnPoint;

    /// <summary>
    /// Flight time in seconds by distance. The keys have flat tangents, so a distance of 60 gives 4
    /// s and 150 gives 9 s.
    /// </summary>
    AnimationCurve projectileFlyTime = new AnimationCurve(
        new Keyframe(20, 2),
        new Keyframe(100, 6),
        new Keyframe(200, 12)
        );

    public float precision = 3;

    protected override void OnStart()
    {
        // The first shot comes after a quarter of a normal delay.
        timer = UnityEngine.Random.Range(timerRange.x, timerRange.y) / 4;
    }

    protected override void OnUpdate()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }

        if(controlUnitAI == null || controlUnitAI.Target == null)
        {
            return;
        }

        float distance = Vector3.Distance(currentPos, currentTargetPos);
        if(distance > controlUnitAI.minAttackDistance && distance < controlUnitAI.attackDistance)
        {
            Shoot();
        }
    }

    public override void Shoot(bool isFromPlayer = false)
    {
        if (timer > 0)
        {
            return;
        }
        // A player shot aims at playerTargetPos instead of the AI target.
        if (isFromPlayer)
        {
            currentTargetPos = playerTargetPos;
        }
        timer = UnityEngine.Random.Range(timerRange.x, timerRange.y);
        GameObject projectile = Instantiate(projectilePrefab);
        Physics.IgnoreCollision(projectile.GetComponent<Collider>(), gameObject.GetComponent<Collider>());
        projectile.transform.position = projectileSpawnPoint.TransformPoint(Vector3.zero);
        projectile.GetComponent<Rigidbody>().velocity = Math3D.TrajectoryVelocity(projectile.transform.position, ModifyWithAccuracy(currentTargetPos), projectileFlyTime.Evaluate(Vector3.Distance(currentPos, currentTargetPos)));
        projectile.GetComponent<Grenade>().deactivated = false;
    }

    Vector3 ModifyWithAccuracy(Vector3 source)
    {
        // Offsets x and z only, so a precision of 3 lands within a 6 by 6 square around the aim
        // point.
        return new Vector3(source.x + UnityEngine.Random.Range(-precision, precision), source.y, source.z + UnityEngine.Random.Range(-precision, precision));
    }

    public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
    }
}
