/*
 * Runs a siege catapult: a countdown timer gates attacks, an attack locks the target and plays the
 * arm animation, and the animation's event, through CatapultMechanics, calls Shoot, which launches
 * the held projectile and schedules Reload three seconds later.
 */
using UnityEngine;

public class Catapult : SiegeWeapon {
	public GameObject projectile;
	public Transform mechanics;
	public Collider mainCollider;
	public Transform projectileSpawnPoint;

	AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe(20, 1), new Keyframe(100, 3.5f), new Keyframe(200, 7.5f));
	Rigidbody currentProjectile;
	Vector3 targetPos = Mathp.zeroVector;

	protected override void OnStart () {
		Reload();
		// A quarter of a normal delay, so the first shot comes sooner than later ones.
		timer = Random.Range(timerRange.x, timerRange.y) * 0.25f;
	}
	protected override void OnUpdate () {
		if(timer > 0) {
			timer -= Time.deltaTime;
		}
	}
	protected override void OnAttackPossible () {
		if(timer > 0)return;
		if(currentProjectile == null)return;
		timer = Random.Range(timerRange.x, timerRange.y);
		targetPos = currentTargetPos;
		mechanics.GetComponent<Animation>().Play();
	}
	public override void Shoot (bool isFromPlayer = false) {
		if(currentProjectile == null)return;
		if(isFromPlayer || _ipC)targetPos = playerTargetPos;
		currentProjectile.transform.SetParent(null);
		Physics.IgnoreCollision(currentProjectile.GetComponent<Collider>(), mechanics.GetComponent<Collider>());
		Physics.IgnoreCollision(currentProjectile.GetComponent<Collider>(), mainCollider);
		currentProjectile.constraints = RigidbodyConstraints.None;
		currentProjectile.useGravity = true;
		// Flight time comes from distance: 100 units gives 3.5 s, and beyond 200 the curve holds
		// its last key of 7.5 s. AI shots and those flagged by _ipC aim 1 to 3 units above the
		// target; a direct player shot has no offset.
		currentProjectile.velocity = 
		Math3D.TrajectoryVelocity(
		currentProjectile.transform.position, targetPos + ((isFromPlayer && !_ipC) ? Mathp.zeroVector : new Vector3 (0, Random.Range(1f, 3f), 0)), projectileFlyTime.Evaluate(
		Vector3.Distance(currentPos, targetPos)));
		CatapultProjectile p = currentProjectile.GetComponent<CatapultProjectile>();

		if(p != null) {
			p.damage = 600;
			p.deactivated = false;
		}
		currentProjectile = null;
		// The player's aim holds for this one shot; the AI aims at its target again.
		_ipC = false;
		Invoke("Reload", 3);
	}
	public void Reload () {
		// Spawned far away, then parented to the spawn point, frozen and deactivated so it cannot
		// deal damage while resting in the arm.
		currentProjectile = Instantiate(projectile, new Vector3(10000, 10000, 10000), Quaternion.identity).GetComponent<Rigidbody>();
		CatapultProjectile p = currentProjectile.GetComponent<CatapultProjectile>();
		p.deactivated = true;
		currentProjectile.transform.SetParent(projectileSpawnPoint);
		currentProjectile.transform.localPosition = Mathp.zeroVector;
		currentProjectile.constraints = RigidbodyConstraints.FreezeAll;
	}
	public override void NavigationUpdate (bool moveToPos, Vector3 targetPos, Unit target) {
		if(controlUnitAI == null)return;
		bool stop = false;
		if(moveToPos) {
			agent.speed = speed * 0.5f;
			agent.SetDestination(targetPos);
		}
		else {
			if(target != null && Vector3.Distance(target.transform.position, currentPos) > controlUnitAI.attackDistance) {
				agent.speed = speed;
				agent.SetDestination(target.transform.position);
			}
			else stop = true;
		}
		// isStopped is written only when it changes; stopping also zeroes velocity so the agent
		// halts at once.
		if(agent.isStopped != stop) {
			agent.isStopped = stop;
			if(stop)agent.velocity = Mathp.zeroVector;
		}
	}
}
