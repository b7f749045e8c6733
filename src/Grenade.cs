/*
 * While deactivated is false, the first collision sets it true, spawns the configured particle
 * effects and runs Explode at once or later through SuperInvoke. Explode scales damage and force
 * on nearby colliders by distance, then turns on a DamageSphere on the same object if one exists.
 * It plays the sound on its own object, can destroy the grenade, and raises onExplode last.
 */
using UnityEngine;

public class Grenade : MonoBehaviour
{
	public float impactDamage;
	public float impactDamageRange;
	public float explosionUpForce = 10f;

	public ParticleSystemPrefab[] particleSystemPrefabs;

	public float delay;
	public float extraExplosionDelay;

	[Header("Sound")]
	public AudioClip soundClip;
	public float soundRange;
	public float soundVolume;
	public bool loopSound;
	public float soundDuration;

	public bool destroyGameObject = true;
	public bool createShockwave = true;

	[System.Serializable]
	public class ParticleSystemPrefab
	{
		public GameObject prefab;
		public bool localSpace;
		[DrawIfTrue("localSpace")]
		public Vector3 localPosition;
		public Vector3 rotation;
		public float delay;
		public float lifetime;

		public ParticleSystemPrefab(GameObject prefab, bool localSpace, Vector3 localPosition, Vector3 rotation, float delay, float lifetime) {
			this.prefab = prefab;
			this.localSpace = localSpace;
			this.localPosition = localPosition;
			this.rotation = rotation;
			this.delay = delay;
			this.lifetime = lifetime;
		}

		public ParticleSystemPrefab() { }
	}

	/// <summary>
	/// Starts true, so collisions do nothing until other code sets it to false.
	/// </summary>
	[HideInInspector] public bool deactivated = true;

	public delegate void Explosion();
	public event Explosion onExplode;
	
	public void OnCollisionEnter(Collision col) {
		if (deactivated) return;

		// Set before any spawning so that collisions during the fuse delay cannot trigger a second
		// explosion.
		deactivated = true;

		// With a fuse, each effect waits its own delay and the explosion waits delay plus
		// extraExplosionDelay: a delay of 2 and an extra of 0.5 gives 2.5 seconds.
		if (delay > 0f) {
			// check if one of the particle systems has a delay
			foreach (ParticleSystemPrefab prefabData in particleSystemPrefabs) {
				if (prefabData.delay > 0f) {
					this.SuperInvoke(() => CreateParticleSystem(prefabData), prefabData.delay);
				}
				else {
					CreateParticleSystem(prefabData);
				}
			}

			this.SuperInvoke(() => Explode(), delay + extraExplosionDelay);
		}
		else {
			// Without a fuse, per-effect delays are ignored and every effect spawns immediately.
			for (int i = 0; i < particleSystemPrefabs.Length; i++) {
				CreateParticleSystem(particleSystemPrefabs[i]);
			}

			if (extraExplosionDelay > 0f) {
				this.SuperInvoke(() => Explode(), extraExplosionDelay);
			}
			else {
				Explode();
			}
		}
	}

	protected void CreateParticleSystem(ParticleSystemPrefab prefabData) {
		GameObject psObj = Instantiate(prefabData.prefab);
		// A local-space effect is parented and follows the grenade, so it is removed with it if
		// destroyGameObject is set. A world-space effect is placed once at the grenade's position
		// and stays behind.
		if (prefabData.localSpace) {
			psObj.transform.SetParent(gameObject.transform);
			psObj.transform.localScale = new Vector3(1f, 1f, 1f);
			psObj.transform.localPosition = prefabData.localPosition;
			psObj.transform.localRotation = Quaternion.Euler(prefabData.rotation);
		} else {
			psObj.transform.localScale = new Vector3(1f, 1f, 1f);
			psObj.transform.position = gameObject.transform.position;
			psObj.transform.rotation = Quaternion.Euler(prefabData.rotation);
		}
		// The effect is destroyed after its lifetime, whether or not it has finished playing.
		Destroy(psObj, prefabData.lifetime);
	}

	protected virtual void Explode() {
		if (createShockwave) {
			Vector3 center = gameObject.transform.position;
			Collider[] affectedObjects = Physics.OverlapSphere(center, impactDamageRange);
			
			foreach (Collider col in affectedObjects) {
				if (col.GetComponent<HealthComponent>() != null) {
					// Linear falloff to zero at the range: with range 5 and distance 2.5, the
					// factor is 0.5.
					col.GetComponent<HealthComponent>().AddDamage(impactDamage * Mathf.Max(0f, (impactDamageRange - Vector3.Distance(center, col.transform.position)) / impactDamageRange));
					
					foreach (Rigidbody rb in col.GetComponentsInChildren<Rigidbody>()) {
						// The force is fixed at 500, and the upward modifier is half of
						// explosionUpForce.
						rb.AddExplosionForce(500f, center, impactDamageRange, explosionUpForce * 0.5f);
					}
				}

				// A collider on a Tower root was damaged above; the tower's other colliders damage
				// the root here.
				if (col.transform.root != col.transform && col.transform.root.GetComponent<Tower>() != null && col.transform.root.GetComponent<HealthComponent>() != null) {
					col.transform.root.GetComponent<HealthComponent>().AddDamage(impactDamage * Mathf.Max(0f, (impactDamageRange - Vector3.Distance(center, col.transform.position)) / impactDamageRange));
					
					foreach (Rigidbody rb in col.GetComponentsInChildren<Rigidbody>()) {
						rb.AddExplosionForce(500f, center, impactDamageRange, explosionUpForce * 0.5f);
					}
				}
			}
		}

		// The damage sphere is armed only once the explosion happens.
		DamageSphere ds = gameObject.GetComponent<DamageSphere>();
		if (ds != null) {
			ds.deactivated = false;
		}

		if (soundClip != null) {
			// The sound plays on a separate object so it survives the Destroy(gameObject) below.
			GameObject soundObject = new GameObject("AudioSource");
			soundObject.transform.position = gameObject.transform.position;

			AudioSource source = soundObject.AddComponent<AudioSource>();
			source.clip = soundClip;
			source.volume = soundVolume * Settings.soundEffectVolume;
			source.loop = loopSound;
			source.rolloffMode = AudioRolloffMode.Linear;
			source.spatialBlend = 1f;
			source.maxDistance = soundRange;
			source.Play();

			if (loopSound)
				Destroy(soundObject, soundDuration);
			else
				Destroy(soundObject, soundClip.length * 1.1f);
		}

		if (destroyGameObject)
			Destroy(gameObject);

		// Unity defers Destroy until the end of the frame, so onExplode handlers still see the
		// grenade.
		if (onExplode != null)
			onExplode();
	}
}
