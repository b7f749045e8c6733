using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Base of every computer-controlled unit. UnitManager's worker thread hands it a target unit or a
/// position through SetTarget; Update moves the unit there with its NavMeshAgent (riders and siege
/// operators hand the movement to their mount or weapon), plays the walk animation and calls
/// OnAttackPossible while the target is within attackDistance. The worker thread only reads plain
/// values (CurrentPos, Target, CurrentWaypoint), never the Transform.
/// </summary>
public abstract class AI : MonoBehaviour
{
    public enum UnitBehaviour
    {
        Guard,
        Patrol,
        Aggresive
    }

    [Header("Distances")]
    /// <summary>
    /// Enemies closer than this are chosen as target by UnitManager.
    /// </summary>
    public float followDistance = 20f;
    /// <summary>
    /// Within this distance to the target the unit stops and attacks.
    /// </summary>
    public float attackDistance = 2f;
    /// <summary>
    /// Closer than this the unit does not attack (siege weapons, untargetable units).
    /// </summary>
    public float minAttackDistance = 0f;
    public float movementSpeed = 3.5f;

    [Header("Behaviour")]
    public UnitBehaviour behaviour = UnitBehaviour.Aggresive;
    /// <summary>
    /// A repeating patrol goes from the last waypoint back to the first; otherwise it turns round.
    /// </summary>
    public bool repeat;
    public Vector3[] waypoints;
    [HideInInspector]
    public bool partolIndexUpwards = true;
    [HideInInspector]
    public int patrolIndex;

    /// <summary>
    /// A passive unit neither moves nor attacks; its hooks still run.
    /// </summary>
    [HideInInspector]
    public bool passiveMode;
    [HideInInspector]
    public bool isInVehicle;
    [HideInInspector]
    public bool isRider;
    [HideInInspector]
    public bool isSiegeControlUnit;
    [HideInInspector]
    public bool isModern;
    [HideInInspector]
    public bool isOnTower;
    /// <summary>
    /// The mount under a rider; ancient units attack it instead of the rider.
    /// </summary>
    [HideInInspector]
    public Unit animal;

    public delegate void UpdateExternalNavigation(bool moveToPos, Vector3 targetPos, Unit target);
    /// <summary>
    /// Raised every frame in place of the agent's movement while the unit rides or operates a siege
    /// weapon.
    /// </summary>
    public event UpdateExternalNavigation onUpdateExternalNavigation;

    protected Transform thisTransform;
    protected Vector3 currentPos;
    protected Vector3 currentTargetPos;
    protected Unit target;
    [HideInInspector]
    public NavMeshAgent agent;
    protected CharacterHelpComponent helpComponent;
    protected AnimationHelper animHelper;

    private Animator animator;
    private bool moveToPosition;
    private Vector3 positionTarget;
    private bool isWalking;

    public Unit Target
    {
        get { return target; }
    }

    public Vector3 CurrentPos
    {
        get { return currentPos; }
    }

    public Vector3 CurrentWaypoint
    {
        get { return waypoints[patrolIndex]; }
    }

    /// <summary>
    /// The position is there for the worker thread from the moment the unit is placed.
    /// </summary>
    private void Awake()
    {
        currentPos = gameObject.transform.position;
    }

    private void Start()
    {
        thisTransform = gameObject.transform;
        agent = gameObject.GetComponent<NavMeshAgent>();
        helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
        animHelper = gameObject.GetComponent<AnimationHelper>();
        animator = gameObject.GetComponent<Animator>();
        isModern = this is Modern_AI;
        if (agent != null)
        {
            agent.speed = movementSpeed;
        }
        OnStart();
    }

    private void Update()
    {
        currentPos = thisTransform.position;
        // Read once, as the worker thread may replace it meanwhile. A destroyed target compares
        // equal to null, so a dead enemy is no longer followed.
        Unit currentTarget = target;
        if (currentTarget != null)
        {
            currentTargetPos = currentTarget.transform.position;
        }

        OnUpdate();

        if (!passiveMode)
        {
            if (isRider || isSiegeControlUnit)
            {
                if (onUpdateExternalNavigation != null)
                {
                    onUpdateExternalNavigation(moveToPosition, positionTarget, currentTarget);
                }
            }
            else if (agent != null)
            {
                Navigate(currentTarget);
            }

            // The siege weapon attacks for its operator and the mount for an ancient rider.
            if (currentTarget != null && !isSiegeControlUnit && (!isRider || isModern))
            {
                float distance = Vector3.Distance(currentPos, currentTargetPos);
                if (distance <= attackDistance && distance >= minAttackDistance)
                {
                    OnAttackPossible();
                }
            }
        }

        OnEndUpdate();
    }

    /// <summary>
    /// Walks toward the target until it is within attackDistance, or toward the position target
    /// at 70% of the speed; stops otherwise. Units seated in a vehicle or placed on a tower stay.
    /// </summary>
    private void Navigate(Unit currentTarget)
    {
        bool stop = true;
        bool mayMove = !isInVehicle && !isOnTower;
        if (currentTarget != null)
        {
            if (mayMove && Vector3.Distance(currentPos, currentTargetPos) > attackDistance)
            {
                agent.speed = movementSpeed;
                agent.SetDestination(currentTargetPos);
                stop = false;
            }
        }
        else if (mayMove && moveToPosition && Vector3.Distance(currentPos, positionTarget) > agent.stoppingDistance)
        {
            agent.speed = movementSpeed * 0.7f;
            agent.SetDestination(positionTarget);
            stop = false;
        }

        if (agent.isStopped != stop)
        {
            agent.isStopped = stop;
            if (stop)
            {
                agent.velocity = Mathp.zeroVector;
            }
        }
        SetWalkingAnimation(walk: !stop, stop ? 0f : agent.speed);
    }

    /// <summary>
    /// Called by UnitManager's worker thread: attack this unit.
    /// </summary>
    public void SetTarget(Unit unit)
    {
        target = unit;
        moveToPosition = false;
    }

    /// <summary>
    /// Called by UnitManager's worker thread: go to pos (patrol waypoint, objective, far enemy).
    /// </summary>
    public void SetTarget(bool moveToPosition, Vector3 pos)
    {
        target = null;
        this.moveToPosition = moveToPosition;
        positionTarget = pos;
    }

    /// <summary>
    /// The target unit, whether a position target is active, and that position.
    /// </summary>
    public Tuple<Unit, bool, Vector3> GetTargetState()
    {
        return new Tuple<Unit, bool, Vector3>(target, moveToPosition, positionTarget);
    }

    /// <summary>
    /// The animator is only written when walking starts or stops.
    /// </summary>
    public void SetWalkingAnimation(bool walk, float speed)
    {
        if (animator == null || isWalking == walk)
        {
            return;
        }
        isWalking = walk;
        animator.SetInteger("WalkingState", walk ? 1 : 0);
    }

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

    public virtual void SetSkill(float skill)
    {

    }
}
