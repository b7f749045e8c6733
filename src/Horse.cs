using UnityEngine;

/// <summary>
/// Implements custom horse animal logic.
/// </summary>
public class Horse : Animal
{
	public float attackModeDistance = 7.5f;
	public float attackStartDistance = 3f;

	public float attackOffset = 2f;
	
	private Unit lastTarget;

	private float flankTimer, attackTimer;

	private bool customUpdateRunning;

	private bool left;

	protected override void OnUpdate() {
		// flankTimer limits how often the flanking destination is chosen; attackTimer is the
		// cooldown between attacks.
		if (flankTimer > 0f) flankTimer -= Time.deltaTime;
		if (attackTimer > 0f) attackTimer -= Time.deltaTime;

		if (riderAI == null || riderAI.Target == null)
			return;

		if (agent.remainingDistance <= attackModeDistance && flankTimer <= 0f) {
			// Steers to a point offset to one side of the target, with the side chosen randomly in
			// NavigationUpdate.
			agent.SetDestination(currentTargetPos + (!left ? t.right : -t.right) * attackOffset);
			flankTimer = 1f;
			customUpdateRunning = true;
		}

		if (Vector3.Distance(currentTargetPos, currentPos) < attackStartDistance && !riderAI.isModern && attackTimer <= 0f) {
			// Strikes on whichever side is nearer the target, then rides 30 units past it;
			// flankTimer = 3 keeps the flanking path from overriding that run-through.
			riderAncientAnimationHelper.Attack((Vector3.Distance(currentPos + t.right, currentTargetPos) < Vector3.Distance(currentPos - t.right, currentTargetPos) ? CharacterAnimationHelper.AttackType.Riding_Right : CharacterAnimationHelper.AttackType.Riding_Left));
			agent.SetDestination(currentTargetPos + (!left ? t.right : -t.right) * attackOffset + t.forward * 30f);
            
			attackTimer = 1.5f;
			flankTimer = 3f;
		}
	}
	
	public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target) {
		if (lastTarget != target || target == null) {
			customUpdateRunning = false;
		}

		// While a flanking run is active, normal navigation yields until the target changes or is
		// lost.
		if (customUpdateRunning) return;

		lastTarget = target;

		if (moveToPos) {
			// Moving to a position rather than a target uses 70% of the base speed.
			agent.speed = speed * 0.7f;
			agent.SetDestination(targetPos);
		}
		else {
			agent.speed = speed;
			if (target != null) {
				agent.SetDestination(target.transform.position);
				left = Random.value < 0.5f;
			}
		}

		agent.isStopped = false;
		SetIsWalkingBool(true);
	}
}
