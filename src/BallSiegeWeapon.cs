/*
 * Siege weapon that launches a ball projectile on a random cooldown drawn from timerRange. The
 * first shot waits only a quarter of a drawn cooldown. OnUpdate counts the timer down, and Shoot
 * and OnAttackPossible do nothing until it reaches zero.
 */
using UnityEngine;

public class BallSiegeWeapon : SiegeWeapon 
{
	public GameObject projectilePrefab;
	public Transform projectileSpawnPoint;
	protected override void OnStart()
	{
		timer = Random.Range(timerRange.x, timerRange.y) * 0.25f;
	}
	protected override void OnUpdate()
	{
		if(timer > 0)
		{
			timer -= Time.deltaTime;
		}
	}
	public override void Shoot(bool isFromPlayer = false)
	{
		if(timer > 0)
		{
			return;
		}
		timer = Random.Range(timerRange.x, timerRange.y);
		GameObject ball = GameObject.Instantiate(projectilePrefab);
		ball.transform.position = projectileSpawnPoint.TransformPoint(Vector3.zero);
		// Launches the ball along the weapon's negative local up at speed 10, plus its forward at
		// speed 5.
		ball.GetComponent<Rigidbody>().velocity = -gameObject.transform.up * 10 + gameObject.transform.forward * 5;
	}
	protected override void OnAttackPossible()
	{
		if(timer > 0)
		{
			return;
		}
		Shoot(false);
	}
	/// <summary>
	/// Drives to an ordered position at half speed, or to a target farther than attackDistance at
	/// full speed; otherwise it stops. isStopped is written only when it changes, and velocity is
	/// zeroed when stopping.
	/// </summary>
	public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
	{
		if(controlUnitAI == null)
		{
			return;
		}
		bool stop = false;
		if(moveToPos)
		{
			agent.speed = speed * 0.5f;
			agent.SetDestination(targetPos);
		}
		else if(target != null && Vector3.Distance(target.transform.position, currentPos) > controlUnitAI.attackDistance)
		{
			agent.speed = speed;
			agent.SetDestination(target.transform.position);
		}
		else
		{
			stop = true;
		}
		if(agent.isStopped != stop)
		{
			agent.isStopped = stop;
			if(stop)
			{
				agent.velocity = Mathp.zeroVector;
			}
		}
	}
}
