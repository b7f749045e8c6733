/*
 * Applies a catapult stone's damage and impact sound on collision. It stays live from launch until
 * two seconds after its first live hit, so it can damage several things while bouncing, and it is
 * destroyed 17.5 s after hitting.
 */
using UnityEngine;

public class CatapultProjectile : MonoBehaviour {
	[HideInInspector]public float damage;
	[HideInInspector]public bool deactivated;

	void OnCollisionEnter (Collision col) {
		if(deactivated)return;
		Invoke("Deactivate", 2f);
		// Weapons, weapon help colliders and shields absorb the hit: one shield sound, no damage.
		if(col.collider.tag == "Weapon") {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_ShieldImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_ShieldImpactSounds.volume * 0.5f, 17.5f);
			return;
		}
		if(col.collider.tag == "WeaponHelpCollider") {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_ShieldImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_ShieldImpactSounds.volume * 0.5f, 17.5f);
			return;
		}
		if(col.collider.tag == "Shield") {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_ShieldImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_ShieldImpactSounds.volume * 0.5f, 17.5f);
			return;
		}

		Transform target = col.transform.root;
		bool armorBlockHit = false;
		float damageToAdd = damage;

		// contacts[0].otherCollider is the struck collider, so armour and body-part settings come
		// from the exact piece hit, while health comes from its root.
		Armor armor = col.contacts[0].otherCollider.GetComponent<Armor>();
		BodyPart part = col.contacts[0].otherCollider.GetComponent<BodyPart>();

		if(armor != null) {
			if(armor.bulletProof) {
				// Only the first _Other_Blunt entry is used; with no such entry the damage stays
				// unchanged.
				for(int i = 0; i < armor.caliberSettings.Length; i++) {
					if(armor.caliberSettings[i].caliber == ModernWeapon.Caliber._Other_Blunt) {
						damageToAdd *= armor.caliberSettings[i].DamageMultiplier;
						break;
					}
				}
			}
			if(armor.isMetal) {
				CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_MetalImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_MetalImpactSounds.volume * 0.5f, 17.5f);
				armorBlockHit = true;
			}
			else {
				CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_SoftArmorImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_SoftArmorImpactSounds.volume * 0.5f, 17.5f);
				armorBlockHit = true;
			}
		}
		if(part != null) {
			// Multipliers stack: 600 against armour with a 0.5 blunt multiplier on a part with 2
			// gives 600 * 0.5 * 2 = 600.
			damageToAdd *= part.damageMultiplier;
		}
		if(target.GetComponent<HealthComponent>() != null) {
			target.GetComponent<HealthComponent>().AddDamage(damageToAdd);
		}
		if(armorBlockHit) {
			// The armour's sound stands for the surface's: no second impact sound.
		}
		else if(col.collider.tag == "BodyPart") {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_BodyImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_BodyImpactSounds.volume * 0.5f, 17.5f);
		}
		else if(col.collider.tag == "Wood") {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_WoodImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_WoodImpactSounds.volume * 0.5f, 17.5f);
		}
		else if(col.collider.tag == "Metal") {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_MetalImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_MetalImpactSounds.volume * 0.5f, 17.5f);
		}
		else if(col.collider.tag == "Concrete") {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_StoneImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_StoneImpactSounds.volume * 0.5f, 17.5f);
		}
		else {
			CustomAudioEffectManager.Play(CustomAudioEffectManager.bullet_DefaultImpactSounds.GetRandomClip(), transform.position, CustomAudioEffectManager.bullet_DefaultImpactSounds.volume * 0.5f, 17.5f);
		}
		// Each live hit schedules this again; the earliest one removes the object.
		Destroy(gameObject, 17.5f);
	}

	void Deactivate () {
		deactivated = true;
	}
}
