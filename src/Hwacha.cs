/*
 * Fires a volley of physics projectiles from a rack of spawn points at a target point, then
 * refills the rack. Shots come from the AI through OnAttackPossible or from a player through
 * Shoot. Each shot needs a finished random cooldown, no refill in progress and a loaded first
 * slot. Internal_Shoot releases the projectiles one per frame, clears their slots and schedules
 * Reload, which puts one frozen projectile on each spawn point.
 */
using System.Collections;
using UnityEngine;

public class Hwacha : SiegeWeapon
{
    public GameObject projectile;

    public Transform[] bulletSpawnPoints;

    public float reloadTime = 7.5f;

    public float precision = 5.0f;

    /// <summary>
    /// One slot per spawn point; a null slot holds no loaded projectile.
    /// </summary>
    private Rigidbody[] currentProjectiles;

    protected override void OnStart()
    {
        timer = UnityEngine.Random.Range(timerRange.x, timerRange.y);

        currentProjectiles = new Rigidbody[bulletSpawnPoints.Length];

        // In the custom battle editor the rack starts empty.
        if (!GameManager.IsCustomBattleEditor)
            Reload();
    }

    /// <summary>
    /// Maps the distance to the target onto flight time in seconds; at a key distance the key time
    /// is used, e.g. 100 units gives 3.5 s.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve
    {
        keys = new Keyframe[]
        {
            new Keyframe(20.0f, 1.5f),
            new Keyframe(100.0f, 3.5f),
            new Keyframe(200.0f, 7.0f),
        }
    };

    public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
    }

    protected override void OnUpdate()
    {
        if (timer > 0.0f)
            timer -= Time.deltaTime;
    }

    protected override void OnAttackPossible()
    {
        if (timer > 0.0f)
            return;

        targetPos = currentTargetPos;

        Shoot();
    }

    public override void Shoot(bool isFromPlayer = false)
    {
        // An empty slot 0 means the volley has been fired and the refill has not begun.
        if (timer > 0.0f || isReloading || currentProjectiles[0] == null)
            return;

        if (isFromPlayer)
        {
            targetPos = playerTargetPos;
        }

        timer = UnityEngine.Random.Range(timerRange.x, timerRange.y);

        StartCoroutine(Internal_Shoot());
    }

    Vector3 targetPos = Vector3.zero;

    /// <summary>
    /// Scatters the aim horizontally: x and z each move by up to precision units, so with 5 the
    /// point lands within a 10 by 10 square around the target; y is kept.
    /// </summary>
    Vector3 ModifyWithAccuracy(Vector3 source)
    {
        return new Vector3(source.x + Random.Range(-precision, precision), source.y, source.z + Random.Range(-precision, precision));
    }

    IEnumerator Internal_Shoot()
    {
        for (int i = 0; i < currentProjectiles.Length; i++)
        {
            currentProjectiles[i].constraints = RigidbodyConstraints.None;
            currentProjectiles[i].transform.SetParent(null);
            currentProjectiles[i].GetComponent<Projectile>().deactivated = false;
            currentProjectiles[i].GetComponent<Projectile>().damage = 34.0f;
            currentProjectiles[i].GetComponent<LookAtVelocity>().enabled = true;

            Vector3 aimPoint = ModifyWithAccuracy(targetPos);

            currentProjectiles[i].velocity = Math3D.TrajectoryVelocity(currentProjectiles[i].transform.position, aimPoint, projectileFlyTime.Evaluate(Vector3.Distance(currentPos, targetPos)));
            // Marks the slot empty for the Shoot check and for the next refill.
            currentProjectiles[i] = null;

            yield return null;
        }

        // The empty rack is filled again reloadTime after the volley.
        Invoke("Reload", reloadTime);
        yield return null;
    }

    bool isReloading;
    public void Reload()
    {
        // Stops a second refill from overlapping one in progress.
        if (isReloading) return;

        isReloading = true;
        StartCoroutine(Internal_Reload());
    }

    IEnumerator Internal_Reload()
    {
        Quaternion arrowRot = Quaternion.Euler(90.0f, 0.0f, 0.0f);

        for (int i = 0; i < bulletSpawnPoints.Length; i++)
        {
            GameObject arrow = Instantiate(projectile);
            currentProjectiles[i] = arrow.GetComponent<Rigidbody>();
            arrow.transform.SetParent(bulletSpawnPoints[i]);
            arrow.transform.localPosition = Mathp.zeroVector;
            arrow.transform.localRotation = arrowRot;
            arrow.GetComponent<Projectile>().deactivated = true;
            arrow.GetComponent<LookAtVelocity>().enabled = false;
            // Frozen and deactivated so the loaded projectile rides on the rack without moving
            // under physics until Internal_Shoot releases it.
            currentProjectiles[i].constraints = RigidbodyConstraints.FreezeAll;

            yield return null;
        }

        isReloading = false;

        yield return null;
    }
}
