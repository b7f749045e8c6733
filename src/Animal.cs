/*
 * Base class for a mount that carries one rider Unit. SetRider links the rider: it sets the
 * rider's riding animator flag, marks its AI as a rider, subscribes the subclass's
 * NavigationUpdate to that AI's external-navigation event and removes the rider's own
 * NavMeshAgent, so the animal's agent moves both. Each Update caches positions, runs the subclass
 * hooks and snaps the rider onto riderPos, and ResetRider unhooks the link. Start wires death
 * handling so that the death of either the animal or the rider ragdolls the rider and stops or
 * removes the animal's agent.
 */
using UnityEngine;
using System.Linq;

public abstract class Animal : MonoBehaviour
{
    public Transform riderPos;

    public float speed = 5;
    public Renderer[] factionRenderer;

    [Readonly]
    public Unit rider;
    [Readonly]
    public AI riderAI;
    Rigidbody riderRb;

    protected CharacterAnimationHelper riderAncientAnimationHelper;
    protected AnimationHelper riderModernAnimationHelper;

    protected Rigidbody rb;
    protected Transform t;
    protected Animator anim;
    protected UnityEngine.AI.NavMeshAgent agent;

    protected Vector3 currentPos;
    protected Vector3 currentTargetPos;

    protected bool isCurrentWalking;

    public void SetRider(Unit unit)
    {
        if (unit == null)
            return;

        rider = unit;
        riderAI = unit.GetComponent<AI>();
        riderRb = unit.GetComponent<Rigidbody>();
        riderAncientAnimationHelper = unit.GetComponent<CharacterAnimationHelper>();
        riderModernAnimationHelper = unit.GetComponent<AnimationHelper>();

        Animator riderAnimator = unit.GetComponent<Animator>();
        if (riderAnimator != null)
        {
            // Both riding flags are cleared first, so a rider moved to another mount type keeps
            // only the new flag. IsRidingElephant is cleared only if the rider's controller
            // declares it.
            riderAnimator.SetBool("IsRiding", false);
            if (riderAnimator.parameters.FirstOrDefault(n => n.name == "IsRidingElephant") != null)
                riderAnimator.SetBool("IsRidingElephant", false);

            // GetType() compares exact types, so only Elephant and Horse themselves set a flag;
            // any other subclass leaves both flags false.
            if (GetType() == typeof(Elephant))
                riderAnimator.SetBool("IsRidingElephant", true);
            else if (GetType() == typeof(Horse))
                riderAnimator.SetBool("IsRiding", true);
        }
        if (riderAI != null)
        {
            riderAI.isRider = true;
            riderAI.animal = this.gameObject.GetComponent<Unit>();
            // This handler is added on every SetRider call and removed by ResetRider.
            riderAI.onUpdateExternalNavigation += this.NavigationUpdate;

            // With the rider's agent removed, the animal's agent is the only navigator for the
            // pair.
            if (riderAI.GetComponent<UnityEngine.AI.NavMeshAgent>() != null)
                Destroy(riderAI.GetComponent<UnityEngine.AI.NavMeshAgent>());
        }
        // Every faction renderer gets the shield material of the rider's side.
        for (int i = 0; i < factionRenderer.Length; i++)
            factionRenderer[i].sharedMaterial = unit.unitType == Unit.UnitType.Blue ? GameManager.BlueShieldMaterial : GameManager.RedShieldMaterial;

        //Agent stop on unit death
        if(rider.GetComponent<CharacterBodyParts>() != null)
        {
            rider.GetComponent<CharacterBodyParts>().onCreatedCompleteRagdoll += delegate ()
            {
                // agent is null in the custom battle editor and after the animal's own ragdoll has
                // destroyed it, hence the check.
                if (agent != null)
                    agent.isStopped = true;
            };
        }
    }

    /// <summary>
    /// Clears references and unhooks the rider AI's navigation; the rider AI keeps isRider.
    /// </summary>
    public void ResetRider()
    {
        if (riderAI != null)
            riderAI.onUpdateExternalNavigation -= this.NavigationUpdate;
        rider = null;
        riderAI = null;
        riderRb = null;
        // Goes through SetIsWalkingBool, so the animator is written only if the animal was
        // walking.
        SetIsWalkingBool(false);
    }

    public void Move(Vector3 globalPos)
    {
        // MovePosition goes through the rigidbody and does not call UpdateRider; the rider catches
        // up in the next Update.
        rb.MovePosition(globalPos);
    }

    public void MoveRelative(Vector3 pos)
    {
        transform.Translate(pos, Space.World);
        UpdateRider();
    }

    public void Rotate(Vector3 angle, Space space = Space.World)
    {
        t.Rotate(angle, space);
    }

    public abstract void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target);

    public float GetHeightDifference()
    {
        if (riderPos == null)
            return 0;

        // TransformPoint of the zero vector is riderPos in world space, so this is the seat's
        // height above the animal root: for example 1.8 when the seat is 1.8 units above the
        // pivot.
        return riderPos.transform.TransformPoint(Mathp.zeroVector).y - gameObject.transform.position.y;
    }

    void UpdateRider()
    {
        if (rider == null)
            return;

        rider.transform.position = riderPos.TransformPoint(Mathp.zeroVector);
        rider.transform.rotation = gameObject.transform.rotation;
    }

    void KillRider()
    {
        if(rider != null && rider.GetComponent<CharacterBodyParts>() != null)
        {
            rider.GetComponent<CharacterBodyParts>().CreateCompleteRagdoll();
        }
    }

    void Start()
    {
        gameObject.tag = "Animal";
        rb = gameObject.GetComponent<Rigidbody>();
        t = gameObject.transform;
        anim = gameObject.GetComponent<Animator>();

        gameObject.GetComponent<HealthComponent>().onKill += delegate () { KillRider(); };
        // The animal's own ragdoll also drops the rider and destroys the agent, so agent can be
        // null from then on.
        gameObject.GetComponent<CharacterBodyParts>().onCreatedCompleteRagdoll += delegate () { KillRider();
            if (agent != null)
                Destroy(agent);
        };

        if (!GameManager.IsCustomBattleEditor)
        {
            // No agent is created in the custom battle editor. Elsewhere the agent starts stopped
            // and takes its speed from the speed field.
            agent = gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
            agent.speed = speed;
            agent.isStopped = true;
            agent.baseOffset = -0.065f;
        }

        // Subclass setup runs last, after rb, t, anim and agent are set.
        OnStart();
    }
    void Update()
    {
        currentPos = t.position;

        // currentTargetPos keeps its last value while the AI has no target.
        if (riderAI != null)
        {
            if(riderAI.Target != null)
                currentTargetPos = riderAI.Target.transform.position;
        }    

        OnUpdate();

        // Rider placement runs after OnUpdate, so it uses any movement the subclass made in this
        // frame.
        if (rider == null)
            SetIsWalkingBool(false);
        else
            UpdateRider();

        OnEndUpdate();
    }

    public virtual void SetIsWalkingBool(bool isWalking)
    {
        // The animator is written only on a change; isCurrentWalking mirrors the last value
        // written.
        if (isCurrentWalking != isWalking)
        {
            anim.SetBool("IsWalking", isWalking);
            isCurrentWalking = isWalking;
        }
    }

    protected virtual void OnStart() { }
    protected virtual void OnUpdate() { }
    protected virtual void OnEndUpdate() { }
    protected virtual void OnAttackPossible() { }
}
