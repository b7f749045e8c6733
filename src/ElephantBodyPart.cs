/*
 * Applies 33 damage to the HealthComponent at the root of anything a walking elephant's body part
 * hits, skipping the custom battle editor and hits within its own hierarchy.
 */
using UnityEngine;

public class ElephantBodyPart : MonoBehaviour
{
    public Elephant elephant;
    Transform root;
    HealthComponent hc;

    private void Awake()
    {
        root = gameObject.transform.root;
    }

    public void OnCollisionEnter(Collision col)
    {
        if (GameManager.IsCustomBattleEditor)
        {
            return;
        }
        if (elephant == null)
        {
            // With no elephant set, the component removes itself.
            Destroy(this);
            return;
        }
        if(!elephant.IsWalking)
        {
            return;
        }
        if (col.transform.root == root)
        {
            return;
        }

        this.hc = col.transform.root.GetComponent<HealthComponent>();
        if (this.hc != null)
        {
            this.hc.AddDamage(33);
            this.hc = null;
        }
    }
}
