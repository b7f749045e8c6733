using UnityEngine;

public class Elephant : Animal
{
    public float attackModeDistance = 7.5f, attackStartDistance = 3f;

    public bool IsWalking
    {
        get
        {
            return this.isCurrentWalking;
        }
    }


    /// <summary>
    /// Moving to a point uses 70% of the unit speed. Chasing a target uses full speed. With no
    /// target or position to go to it stands.
    /// </summary>
    public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
        if (moveToPos)
        {
            this.agent.speed = 0.7f * this.speed;
            this.agent.SetDestination(targetPos);
        }
        else
        {
            this.agent.speed = this.speed;
            if (target != null)
            {
                this.agent.SetDestination(target.transform.position);
            }
        }

        agent.isStopped = !moveToPos && target == null;
        this.SetIsWalkingBool(!agent.isStopped);
    }
}
