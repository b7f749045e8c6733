using UnityEngine;

public class HorseTrap : MonoBehaviour
{
	private HealthComponent hc;

	private void OnTriggerEnter(Collider col) {
		if (GameManager.IsCustomBattleEditor) return;
		// Only roots tagged Animal that also carry a Horse are affected.
		if (col.transform.root.tag != "Animal")
			return;
		if (col.transform.root.GetComponent<Horse>() == null)
			return;

		hc = col.transform.root.GetComponent<HealthComponent>();
		if (hc != null) {
			// Damage is deferred 0.2 seconds; because hc is a single field, a second horse
			// entering within that time replaces the first one's reference.
			this.SuperInvoke(() => {
				if (hc != null) {
					hc.AddDamage(10000f);
				}
				Vector3 direction = col.transform.root.transform.forward;
				float force = 100f;
				foreach (Rigidbody rb in col.transform.root.GetComponentsInChildren<Rigidbody>()) {
					rb.AddForce(direction.normalized * force);
				}
				hc = null;
			}, 0.2f);
		}
	}
}
