/*
 * Deals fixed damage to the HealthComponent on the root of whatever enters the trigger, skipping
 * its own hierarchy and the custom battle editor. Each collider entry counts, so a unit with
 * several colliders can be hit several times.
 */
using UnityEngine;

public class SpearTrap : MonoBehaviour
{
    public float damage;

    private Transform thisRoot;

    private HealthComponent hc;

    private void Awake()
    {
        thisRoot = gameObject.transform.root;
    }

    private void OnTriggerEnter(Collider col)
    {
        if (GameManager.IsCustomBattleEditor) return;
        if (col.transform.root == thisRoot)
        {
            return;
        }
        hc = col.gameObject.transform.root.GetComponent<HealthComponent>();
        if (hc != null)
        {
            hc.AddDamage(damage);
            hc = null;
        }
    }
}
