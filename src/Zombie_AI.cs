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
    /// Like the base, a bite sets the one-second timer, so the bite window opens once a second.
    /// </summary>
    protected override void OnAttackPossible()
    {
        if (this.timer > 0.0f)
        {
            return;
        }

        biteWeapon.Activate(0.75f);
        animator.Play("ZombieAttack", 1);
        this.timer = 1.0f;
    }
}
