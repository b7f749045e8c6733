/*
 * Gun-wielding AI that aims by turning in place and fires with random spread. OnStart takes the
 * current modern weapon from the help component. OnEndUpdate turns toward the target and allows
 * shooting only once the facing is within half a degree. OnAttackPossible fires when rounds are
 * left and the cooldown allows. An empty magazine triggers Reload half a second later, which holds
 * the cooldown for the reload length.
 */
using UnityEngine;

public sealed class Modern_AI : AI
{
	private ModernWeapon weapon;

	/// <summary>
	/// Each shot sets the cooldown to a random value in this range, in seconds.
	/// </summary>
	public float minShootInterval = .4f;
	public float maxShootInterval = .5f;

    private float timer;

	/// <summary>
	/// Set by OnEndUpdate; it stays false while the unit is still turning toward its target.
	/// </summary>
	private bool rotationAllowShoot = false;

    /// <summary>
    /// Spread per axis added to the normalised aim; SetSkill overwrites it.
    /// </summary>
    [Readonly]
    public float accuracy = halfSkillAccuracy;

    public const float halfSkillAccuracy = 0.050f;

	// Use this for initialization
	protected override void OnStart ()
    {
		weapon = helpComponent.currentModernWeapon;
		
		if (weapon == null)
        {
			print("Modern_AI without modern weapon won't work!");
		}
	}

	// Update is called once per frame
	protected override void OnUpdate ()
    {
        if (timer > 0.0f)
        {
            timer -= Time.deltaTime;
        }
	}

    protected override void OnEndUpdate ()
    {
		if (!isRider && target != null)
        {
			// Units in a vehicle turn toward the target even while their agent is moving; on foot
			// they turn only when stopped.
			if (isInVehicle || agent.isStopped)
            {
				float from = thisTransform.rotation.eulerAngles.y;
				float to = Quaternion.LookRotation(currentTargetPos - currentPos).eulerAngles.y;

				float rotation = Mathf.LerpAngle(from, to, Time.deltaTime * 2.5f);
				
				// Mathf.DeltaAngle handles wrap-around, so yaw 359 toward 1 counts as a 2 degree
				// gap, and shooting waits until the gap is below 0.5.
				if (Mathp.Abs(Mathf.DeltaAngle(from, to)) > 0.5f)
                {
					thisTransform.rotation = Quaternion.Euler(0.0f, rotation, 0.0f);
					rotationAllowShoot = false;
				}
                else
                {
					rotationAllowShoot = true;
				}
            }
		}
	}

	protected override void OnAttackPossible ()
    {
		if (weapon.MagazineContent > 0 && rotationAllowShoot)
        {
			if (this.timer <= 0.0f)
            {
				animHelper.Shoot(1, GetShotDirection(currentTargetPos - currentPos));
				this.timer = Random.Range(minShootInterval, maxShootInterval);

                // A reload is scheduled only after the shot that empties the magazine.
                if (weapon.MagazineContent <= 0)
                {
                    Invoke("Reload", 0.5f);
                }
			}
		}
	}

	private void Reload ()
    {
		if (weapon.MagazineContent <= 0)
        {
			animHelper.Reload(1);
			
			float reloadLength = helpComponent.GetReloadLength();


			// The cooldown is raised to the reload length but never shortened, so no shot comes
			// before the reload ends.
			if (this.timer < reloadLength)
            {
				this.timer = reloadLength;
			}
		}
	}

	private Vector3 GetShotDirection (Vector3 originalDirection)
    {
		// For a target 10 units away, the unit direction gets up to ±accuracy added per axis
		// before scaling back by 10, so with 0.05 the aim moves up to 0.5 units per axis.
		Vector3 modDirection = originalDirection.normalized;
		
		modDirection.x += Random.Range(-accuracy, accuracy);
		modDirection.y += Random.Range(-accuracy, accuracy);
		modDirection.z += Random.Range(-accuracy, accuracy);

		return modDirection * originalDirection.magnitude;
	}

	public override void SetSkill(float skill)
    {
		// Skill 0 gives the widest spread, 0.075, and skill 1 the tightest, 0.025; the default
		// halfSkillAccuracy of 0.050 lies midway between them.
		accuracy = Mathp.Lerp(.075f, .025f, skill);
	}
}
