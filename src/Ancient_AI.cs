/*
 * Melee AI built on the AI base hooks. OnStart caches the animation helper, OnUpdate counts down a
 * cooldown, and OnEndUpdate turns a standing unit toward its target. OnAttackPossible starts a
 * random attack only when the cooldown has expired, then resets it to one second.
 */
using UnityEngine;

public class Ancient_AI : AI
{
    private CharacterAnimationHelper characterAnimationHelper;

    /// <summary>
    /// Attack cooldown in seconds; it is protected so subclasses can share the same timing.
    /// </summary>
    protected float timer;


    // Use this for initialization
    protected override void OnStart ()
    {
        this.characterAnimationHelper = this.gameObject.GetComponent<CharacterAnimationHelper>();
    }

    // Update is called once per frame
    protected override void OnUpdate ()
    {
        if (this.timer > 0.0f)
        {
            this.timer -= Time.deltaTime;
        }
    }

    protected override void OnEndUpdate ()
    {
        // Riders and siege-control units are left out of facing, and only units whose navigation
        // agent is stopped turn on the spot.
        if (!isRider && !isSiegeControlUnit)
        {
            if (this.target != null && this.agent.isStopped)
            {
                float from = this.thisTransform.rotation.eulerAngles.y;
                float to = Quaternion.LookRotation(this.currentTargetPos - this.currentPos).eulerAngles.y;
                
                // Mathf.LerpAngle goes the short way around, so the unit turns smoothly from yaw
                // 350 to yaw 10 and only around the vertical axis.
                float rotation = Mathf.LerpAngle(from, to, Time.deltaTime * 2.5f);
                
                if (Mathp.Abs(to-from) > 0.3f)
                    this.thisTransform.rotation = Quaternion.Euler(0.0f, rotation, 0.0f);
            }
        }
    }

    protected override void OnAttackPossible ()
    {
        if (this.timer > 0.0f)
        {
            return;
        }

        // The integer overload gives 0 to 3, so each of the four attack types is equally likely.
        switch (Random.Range(0, 4))
        {
            case 0:

                this.characterAnimationHelper.Attack(CharacterAnimationHelper.AttackType.LeftToRight);
                break;
            case 1:
                
                this.characterAnimationHelper.Attack(CharacterAnimationHelper.AttackType.RightToLeft);
                break;
            case 2:
                
                this.characterAnimationHelper.Attack(CharacterAnimationHelper.AttackType.Stab);
                break;
            case 3:
                
                this.characterAnimationHelper.Attack(CharacterAnimationHelper.AttackType.TopToBottom);
                break;
        }
        
        // One-second cooldown before another attack can start.
        this.timer = 1.0f;
    }

    public override void SetSkill(float skill)
    {

    }
}
