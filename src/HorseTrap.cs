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
			// Damage is deferred 0.2 seconds; each entry keeps its own horse, so a second horse
			// entering within that time does not take the first one's place.
			HealthComponent horse = hc;
			this.SuperInvoke(() => {
				if (horse != null) {
					horse.AddDamage(10000f);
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
