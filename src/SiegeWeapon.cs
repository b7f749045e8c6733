/*
 * Base for siege weapons moved by a control unit. Start tags the object and hooks the kill event
 * when the control unit should die with the weapon. Outside the custom battle editor, a movable
 * weapon also gets a stopped NavMeshAgent; Start then notes whether this is a Ballista and calls
 * OnStart. SetControlUnit subscribes the subclass's NavigationUpdate to the unit's AI, which then
 * steers the agent. Each Update reads positions, calls OnUpdate, pins the control unit to the
 * spawn point, and decides between attacking and moving by target distance. While moving, it spins
 * the axis transforms and plays the walk animation, then calls OnEndUpdate.
 */
using UnityEngine;
using UnityEngine.AI;

public abstract class SiegeWeapon : MonoBehaviour
{
    public bool canMove = true;

    public bool canRotate = true;

    public bool doBaseUpdate = true;

    public float speed = 5f;

    public float rotateSpeed = 2f;

    public Transform unitSpawnPos;

    public Transform unitRotationTransform;

    public bool animateControlUnit;

    public bool destroyControlUnitOnDestruction;

    /// <summary>
    /// On each moving frame every axis turns about its local X by speed times 0.5 degrees, per
    /// frame rather than per second: speed 5 gives 2.5 degrees.
    /// </summary>
    public Transform[] axis;

    public bool setControlUnitToGuardMode;

    public Vector2 timerRange;

    [HideInInspector]
    public Vector3 playerTargetPos = Mathp.zeroVector;

    [HideInInspector]
    public float timer;

    public bool playerCanAdjustTarget;

    /// <summary>
    /// Null when canMove is false or in the custom battle editor.
    /// </summary>
    protected NavMeshAgent agent;

    protected Transform thisTransform;

    public Unit controlUnit;

    protected AI controlUnitAI;

    protected Vector3 currentPos;

    protected Vector3 currentTargetPos;

    /// <summary>
    /// Set only by the distance check in Update; without a target, or with doBaseUpdate off, it
    /// keeps its last value.
    /// </summary>
    [SerializeField]
    protected bool isMoving;

    private Ballista ballista;

    /// <summary>
    /// Set in Start by an exact type check, so a class derived from Ballista is not counted.
    /// </summary>
    private bool isBallista;

    [HideInInspector]
    public bool _ipC;

    /// <summary>
    /// Null units are ignored. A previous control unit is let go first. The unit's AI hands
    /// navigation to this weapon, and its own agent is removed so the two do not fight over
    /// position.
    /// </summary>
    public void SetControlUnit(Unit unit)
    {
        if (unit != null)
        {
            // Letting go first removes the old handler, so calling again with the same unit still
            // leaves a single subscription.
            ResetControlUnit();
            controlUnit = unit;
            controlUnitAI = unit.GetComponent<AI>();
            if (controlUnitAI != null)
            {
                controlUnitAI.isSiegeControlUnit = true;
                controlUnitAI.onUpdateExternalNavigation += NavigationUpdate;
                if (controlUnitAI.GetComponent<NavMeshAgent>() != null)
                {
                    Destroy(controlUnitAI.GetComponent<NavMeshAgent>());
                }
            }
            if (controlUnit.GetComponent<CharacterBodyParts>() != null)
            {
                // If the control unit becomes a ragdoll while still in control, the weapon stops
                // moving.
                controlUnit.GetComponent<CharacterBodyParts>().onCreatedCompleteRagdoll += delegate
                {
                    // Each call adds a new handler, which is not removed here. Comparing with the
                    // captured unit keeps handlers left from earlier units from stopping the
                    // weapon.
                    if (agent != null && controlUnit == unit)
                    {
                        agent.isStopped = true;
                    }
                };
            }
        }
    }

    /// <summary>
    /// Drops the references and removes the navigation handler added in SetControlUnit.
    /// </summary>
    public void ResetControlUnit()
    {
        // isSiegeControlUnit stays set, and the NavMeshAgent removed in SetControlUnit is not
        // added back.
        if (controlUnitAI != null)
            controlUnitAI.onUpdateExternalNavigation -= NavigationUpdate;
        controlUnit = null;
        controlUnitAI = null;
    }

    public float GetHeightDifference()
    {
        if(unitSpawnPos == null)
        {
            return 0f;
        }
        // World height of the spawn point above the weapon's pivot: a spawn point at y 3.5 and a
        // weapon at y 2 give 1.5.
        return unitSpawnPos.transform.TransformPoint(Mathp.zeroVector).y - gameObject.transform.position.y;
    }

    public void MoveRelative(Vector3 pos)
    {
        transform.Translate(pos, Space.World);
        UpdateControlUnit();
    }

    public void Rotate(Vector3 angle, Space space = Space.World)
    {
        if (isBallista)
        {
            // A Ballista turns only its horizontal mechanism, not the whole weapon.
            ballista.horizontalMechanic.Rotate(angle, space);
        }
        else
        {
            thisTransform.Rotate(angle, space);
        }
    }

    private void UpdateControlUnit()
    {
        if (controlUnit != null)
        {
            // Needs unitSpawnPos and unitRotationTransform whenever a control unit is set. Euler
            // angles are added: a world yaw of 90 on the rotation transform plus a local yaw of
            // 180 on the spawn point gives 270.
            controlUnit.transform.position = unitSpawnPos.TransformPoint(Mathp.zeroVector);
            controlUnit.transform.rotation = Quaternion.Euler(unitRotationTransform.rotation.eulerAngles + unitSpawnPos.localRotation.eulerAngles);
        }
    }

    private void KillControlUnit()
    {
        if (controlUnit != null && controlUnit.GetComponent<CharacterBodyParts>() != null)
        {
            controlUnit.GetComponent<CharacterBodyParts>().CreateCompleteRagdoll();
        }
    }

    public virtual void Shoot(bool isFromPlayer = false)
    {
    }

    private void Start()
    {
        gameObject.tag = "SiegeWeapon";
        thisTransform = gameObject.transform;
        if (destroyControlUnitOnDestruction && gameObject.GetComponent<HealthComponent>() != null)
        {
            gameObject.GetComponent<HealthComponent>().onKill += delegate
            {
                KillControlUnit();
            };
        }
        if (!GameManager.IsCustomBattleEditor && canMove)
        {
            agent = gameObject.AddComponent<NavMeshAgent>();
            agent.speed = speed;
            // The agent starts stopped; NavigationUpdate releases it once a control unit's AI
            // drives it.
            agent.isStopped = true;
        }
        if (GetType() == typeof(Ballista))
        {
            isBallista = true;
            ballista = (Ballista)this;
        }
        // Runs after the agent and ballista fields are set, so subclasses can use them.
        OnStart();
    }

    private void Update()
    {
        currentPos = thisTransform.position;
        if (controlUnitAI != null && controlUnitAI.Target != null)
        {
            currentTargetPos = controlUnitAI.Target.transform.position;
        }
        OnUpdate();
        // Runs after OnUpdate, so the unit follows any movement the subclass made this frame.
        UpdateControlUnit();
        if (doBaseUpdate && controlUnitAI != null && controlUnitAI.Target != null)
        {
            float targetDistance = Vector3.Distance(currentTargetPos, currentPos);
            // With attackDistance 20 and minAttackDistance 5, a target 12 away allows an attack,
            // while 3 or 25 sets isMoving. The distance must exceed the minimum, so with a minimum
            // of zero or more the look direction below is never zero.
            if (targetDistance <= controlUnitAI.attackDistance && targetDistance > controlUnitAI.minAttackDistance)
            {
                isMoving = false;
                if (canRotate)
                {
                    // Each frame covers deltaTime times rotateSpeed of the remaining turn, about
                    // 3% at 60 frames per second with rotateSpeed 2. LookRotation uses the full
                    // offset, so height differences tilt the weapon.
                    gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, Quaternion.LookRotation(currentTargetPos - currentPos), Time.deltaTime * rotateSpeed);
                }
                OnAttackPossible();
            }
            else
            {
                isMoving = true;
            }
        }
        if (isMoving)
        {
            MoveAxis();
            if (animateControlUnit && controlUnitAI != null)
            {
                controlUnitAI.SetWalkingAnimation(walk: true, controlUnitAI.movementSpeed * 0.5f);
            }
        }
        else if (animateControlUnit && controlUnitAI != null)
        {
            controlUnitAI.SetWalkingAnimation(walk: false, 0f);
        }
        OnEndUpdate();
    }

    public void MoveAxis()
    {
        for (int i = 0; i < axis.Length; i++)
        {
            axis[i].Rotate(Vector3.right * speed * 0.5f);
        }
    }

    /// <summary>
    /// Called through the control AI's onUpdateExternalNavigation event once SetControlUnit has
    /// subscribed it.
    /// </summary>
    public abstract void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target);

    protected virtual void OnStart()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    protected virtual void OnEndUpdate()
    {
    }

    protected virtual void OnAttackPossible()
    {
    }
}
