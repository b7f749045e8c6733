using UnityEngine;

/// <summary>
/// Melee AI that bites instead of swinging and reuses the base turning and timer.
/// </summary>
public class Zombie_AI : Ancient_AI
{
    public ZombieBiteWeapon biteWeapon;
    private Animator animator;

    protected override void OnStart()
    {
        animator = this.gameObject.GetComponent<Animator>();
        base.OnStart();
    }

    /// <summary>
    /// Unlike the base, the timer is not reset here, so the bite can repeat every frame it is
    /// possible.
    /// </summary>
    protected override void OnAttackPossible()
    {
        if (this.timer > 0.0f)
        {
            return;
        }

        biteWeapon.Activate(0.75f);
        animator.Play("ZombieAttack", 1);
    }
}
