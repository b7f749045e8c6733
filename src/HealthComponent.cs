using UnityEngine;

public class HealthComponent : MonoBehaviour
{
	[SerializeField]
	private float health;
	
	private float maxHealth;
	
	public bool dontDismemberUntilLowHealth;
	
	[Range(0.01f, 30f)]
	public float damageMultiplier = 1f;
	
	[HideInInspector]
	public bool isPlayer;

	public float Health {
		get { return health; }
	}
	
	public delegate void Kill();
	public event Kill onKill;

	public bool IsHurt {
		get { return health < maxHealth; }
	}

	public float NormalizedHealth {
		get { return health / maxHealth; }
	}

	private void Awake() {
		// The serialized starting health becomes the maximum, so Heal can never raise health above
		// the inspector value.
		maxHealth = health;
	}

	public void AddDamage(float damage) {
		// The dead take no more hits, so the kill below is handled once.
		if (health <= 0f) return;
		health -= damage * damageMultiplier;

		// The hit that leaves health at or below zero handles the kill: the ragdoll and onKill.
		if (health <= 0f) {
			if (GameManager.IsGladiatorArena) {
				// In gladiator arena mode this object must carry a Unit.
				GameManager.Instance.OnUnitWasKilled(gameObject.GetComponent<Unit>().unitType);
			}
			if (gameObject.GetComponent<CharacterBodyParts>() != null) {
				gameObject.GetComponent<CharacterBodyParts>().CreateCompleteRagdoll();
			}
			if (onKill != null)
				onKill();
		}
	}

	public void Heal(float amount) {
		// Healing is not multiplied by damageMultiplier.
		health += amount;
		if (health > maxHealth) {
			health = maxHealth;
		}
	}
}
