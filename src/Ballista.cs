/*
 * Siege weapon that aims a turning mechanism at its target and fires a held projectile along a
 * ballistic path. Reload spawns a projectile that is frozen and parented to the spawn point. When
 * the target lies within the attack-distance band, OnUpdate turns horizontalMechanic toward it and
 * tries to fire. Shoot releases the projectile under physics and schedules Reload three seconds
 * later. A shot needs both an elapsed timer and a loaded projectile.
 */
using UnityEngine;

public class Ballista : SiegeWeapon 
{
	public Transform horizontalMechanic;
	public Transform verticalMechanic;
	public Transform projectileSpawnPoint;
	public GameObject projectilePrefab;

	Rigidbody currentProjectile;

	/// <summary>
	/// Maps target distance to flight time: 20 gives 0.3 s, 100 gives 1 s and 200 gives 3 s.
	/// </summary>
	AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe[]{new Keyframe(20, 0.3f), new Keyframe(100, 1), new Keyframe(200, 3)});
	Vector3 targetPos = Mathp.zeroVector;
	
	protected override void OnStart()
	{
		timer = Random.Range(timerRange.x, timerRange.y) * 0.25f;
		Reload();
	}
	protected override void OnUpdate()
	{
		if(timer > 0)
		{
			timer -= Time.deltaTime;
		}
		if(controlUnitAI == null || controlUnitAI.Target == null)
		{
			return;
		}
		
		
		float dist = Vector3.Distance(currentTargetPos, currentPos);
		if(dist <= controlUnitAI.attackDistance && dist > controlUnitAI.minAttackDistance)
		{
			// Only the yaw follows the target. The x tilt stays at -90.
			horizontalMechanic.transform.rotation = Quaternion.Lerp(horizontalMechanic.transform.rotation, Quaternion.Euler(-90, Quaternion.LookRotation(currentTargetPos - currentPos).eulerAngles.y, 0), Time.deltaTime * rotateSpeed);
			targetPos = currentTargetPos;
			OnAttackPossible();
		}
	}
	public override void Shoot (bool isFromPlayer = false)
	{
		if(timer > 0)
		{
			return;
		}
		if(currentProjectile == null)
		{
			return;
		}
		if(isFromPlayer)
		{
			targetPos = playerTargetPos;
		}
		currentProjectile.transform.SetParent(null);
		// Keeps the released projectile from colliding with the vertical mechanism's collider.
		Physics.IgnoreCollision(currentProjectile.GetComponent<Collider>(), verticalMechanic.GetComponent<Collider>());
		currentProjectile.constraints = RigidbodyConstraints.None;
		currentProjectile.useGravity = true;
		// AI shots aim 1 to 3 units above the target, while player shots aim exactly at
		// playerTargetPos. The flight time comes from the distance to whichever point is aimed at.
		currentProjectile.velocity = Math3D.TrajectoryVelocity(currentProjectile.transform.position, targetPos + (isFromPlayer ? Mathp.zeroVector : new Vector3(0, Random.Range(1f, 3f), 0)), projectileFlyTime.Evaluate(Vector3.Distance(currentPos, targetPos)));
		Projectile p = currentProjectile.GetComponent<Projectile>();
		if(p != null)
		{
			p.damage = 300;
			p.deactivated = false;
		}
		currentProjectile = null;
		timer = Random.Range(timerRange.x, timerRange.y);
		Invoke("Reload", 3);

	}
	public void Reload()
	{
		// Spawned far from the scene and then snapped onto the spawn point, frozen and deactivated
		// until Shoot frees it.
		currentProjectile = Instantiate(projectilePrefab, new Vector3(10000, 10000, 10000), Quaternion.identity).GetComponent<Rigidbody>();
		Projectile p = currentProjectile.GetComponent<Projectile>();
		p.deactivated = true;
		p.dontAutoDestroy = true;

		currentProjectile.transform.SetParent(projectileSpawnPoint);
		currentProjectile.transform.localRotation = Quaternion.Euler(0, 0, 0);
		currentProjectile.transform.localPosition = Mathp.zeroVector;
		currentProjectile.constraints = RigidbodyConstraints.FreezeAll;
	}
	/// <summary>
	/// The ballista never moves, so navigation does nothing.
	/// </summary>
	public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
	{
		
	}
	protected override void OnAttackPossible()
	{
		if(timer > 0)
		{
			return;
		}
		if(currentProjectile == null)
		{
			return;
		}
		Shoot();
	}
}
