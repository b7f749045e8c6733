/*
 * Each frame, damages every HealthComponent on a Character_MovementCollider collider within range,
 * scaled by frame time so damage totals damagePerSecond. It does nothing while deactivated, which
 * starts true.
 */
using UnityEngine;

public class DamageSphere : MonoBehaviour {
    public float range;
    public float damagePerSecond;
    [HideInInspector]
    public bool deactivated = true;

    private Collider[] collidersInRange;
    private HealthComponent hc;

	// Update is called once per frame
	void Update () {
        if(deactivated) {
            return;
        }
        collidersInRange = Physics.OverlapSphere(this.gameObject.transform.position, range, LayerMask.GetMask("Character_MovementCollider"));
        for (int i = 0; i < collidersInRange.Length; i++) {
            hc = collidersInRange[i].GetComponent<HealthComponent>();
            if(hc != null) {
                // At 10 per second and a 0.02 s frame this adds 0.2 damage.
                hc.AddDamage(damagePerSecond * Time.deltaTime);
                hc = null;
            }
        }
	}
}
