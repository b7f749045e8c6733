/*
 * Turns a dropped kit into a healing zone: Drop adds a trigger sphere of the given radius, and
 * each collider inside it whose object has a HealthComponent draws on one shared healing pool
 * until the pool is used up or 60 seconds pass.
 */
using UnityEngine;

public class Medikit : SupportEquipment
{

    HealthComponent hc;

    public float healthToHeal = 200;

    public float radius = 5;

    public float healthPerSecond = 50;

    public override void Drop()
    {
        GameObject trigger = new GameObject("Trigger");
        trigger.transform.SetParent(gameObject.transform);
        trigger.transform.localPosition = new Vector3(0, 0, 0);
        SphereCollider sc = trigger.AddComponent<SphereCollider>();
        sc.isTrigger = true;
        sc.center = new Vector3(0, 0, 0);
        sc.radius = radius;
        trigger.layer = LayerMask.NameToLayer("SupportEquipment");
        base.Drop();
        Destroy(gameObject, 60);
    }

    void OnTriggerStay(Collider col)
    {
        hc = col.GetComponent<HealthComponent>();
        if (hc != null)
        {
            // The rate is per second of contact, so at 50 per second one target drains a 200 pool
            // in 4 seconds and two targets drain it in 2.
            float healed = healthPerSecond * Time.deltaTime;
            hc.Heal(healed);
            healthToHeal -= healed;
            hc = null;
            if (healthToHeal <= 0)
            {
                Destroy(gameObject);
            }
        }
    }
}
