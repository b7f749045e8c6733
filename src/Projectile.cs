/*
 * Runs a fired projectile from spawn to removal. Start schedules removal after 7.5 s unless
 * another path handles it. OnCollisionEnter handles the first real hit: it scales damage by armor
 * and body part multipliers, applies it to the HealthComponent on the hit root, plays a surface
 * sound, shows a hit marker and schedules removal. Hits on weapons and shields only play a sound,
 * and deactivated makes every hit after the first real one do nothing.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {

    public ModernWeapon.Caliber caliber;
    
    public bool stickToHitObject;
    [HideInInspector]
    public bool isFromPlayer;
    [HideInInspector]
    public float damage;

    public bool destroyDelayed;
    [DrawIfTrue("destroyDelayed")]
    public float destroyDelayedTime = 1;

    [HideInInspector]
    public bool isDefaultProjectile;
    [HideInInspector]
    public bool dontAutoDestroy;
    [HideInInspector]
    public bool deactivated;
    public bool useDefaultSoundEffects = true;

    private LookAtVelocity lav;

    private void Awake() {
        lav = gameObject.GetComponent<LookAtVelocity>();
    }

    private void Start() {
        // Projectiles with a LookAtVelocity component, sticking projectiles and those with
        // dontAutoDestroy get no timed removal here, and default projectiles go back to the pool
        // instead of being destroyed.
        if(lav == null && !stickToHitObject && !dontAutoDestroy) {
            if(isDefaultProjectile) {
                Invoke("AddToPool", 7.5f);
            }
            else {
                Destroy(gameObject, 7.5f);
            }
        }
    }

    private void OnCollisionEnter(Collision col) {
        if(deactivated) {
            return;
        }

        // Weapon, helper and shield hits return before deactivated is set, so the projectile deals
        // no damage and can still hit something afterwards.
        if(col.collider.tag == "Weapon") {
            if(useDefaultSoundEffects) {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_ShieldImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_ShieldImpactSounds.volume, 30, true);
            }
            return;
        }

        if(col.collider.tag == "WeaponHelpCollider") {
            if(useDefaultSoundEffects) {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_ShieldImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_ShieldImpactSounds.volume, 30, true);
            }
            return;
        }

        if(col.collider.tag == "Shield") {
            if(useDefaultSoundEffects) {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_ShieldImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_ShieldImpactSounds.volume, 30, true);
            }
            return;
        }

        Transform hitRoot = col.transform.root;



        if(stickToHitObject) {
            // Freezing the body, parenting to the hit collider and then removing the rigidbody and
            // collider makes the projectile move with what it struck and stop colliding.
            Rigidbody rb = gameObject.GetComponent<Rigidbody>();
            rb.constraints = RigidbodyConstraints.FreezeAll;
            gameObject.transform.SetParent(col.collider.transform);
            Destroy(rb);
            Destroy(gameObject.GetComponent<Collider>());
        }

        bool playedSound = false;

        float damageToAdd = damage;
        // Armor and BodyPart are read from the collider touched at the first contact point, while
        // health is looked up on the root of the hit object.
        Armor armor = col.contacts[0].otherCollider.GetComponent<Armor>();
        BodyPart bodyPart = col.contacts[0].otherCollider.GetComponent<BodyPart>();

        if(armor != null) {
            if(armor.bulletProof) {
                // Only the first setting matching this caliber applies. Armor that is not
                // bulletproof keeps full damage but still chooses the impact sound.
                for(int i = 0; i < armor.caliberSettings.Length; i++) {
                    if(armor.caliberSettings[i].caliber == caliber) {
                        damageToAdd *= armor.caliberSettings[i].DamageMultiplier;
                        break;
                    }
                }
            }

            if(armor.isMetal) {
                if(useDefaultSoundEffects) {
                    CustomAudioEffectManager.Play(
                        CustomAudioEffectManager.bullet_MetalImpactSounds.GetRandomClip(),
                        transform.position, CustomAudioEffectManager.bullet_MetalImpactSounds.volume, 30, true);
                    playedSound = true;
                }
            }
            else {
                if(useDefaultSoundEffects) {
                    CustomAudioEffectManager.Play(
                        CustomAudioEffectManager.bullet_SoftArmorImpactSounds.GetRandomClip(),
                        transform.position, CustomAudioEffectManager.bullet_SoftArmorImpactSounds.volume, 30, true);
                    playedSound = true;
                }
            }
        }

        // Multipliers stack: damage 40 through armor at 0.5 and a body part at 2 gives 40 × 0.5 ×
        // 2 = 40.
        if(bodyPart != null) {
            damageToAdd *= bodyPart.damageMultiplier;
        }

        if(hitRoot.GetComponent<HealthComponent>() != null) {
            hitRoot.GetComponent<HealthComponent>().AddDamage(damageToAdd);

            // Default projectiles are pooled once, by the Invoke below.
            if(!destroyDelayed && !isDefaultProjectile) {
                // Destroy takes effect at the end of the frame, so the sound and hit marker below
                // still run.
                Destroy(gameObject);
            }
        }

        // playedSound keeps an armor hit from also getting the surface sound chosen by tag.
        if(useDefaultSoundEffects && !playedSound) {
            if(col.collider.tag == "BodyPart") {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_BodyImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_BodyImpactSounds.volume, 30, true);
            }
            else if(col.collider.tag == "Wood") {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_WoodImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_WoodImpactSounds.volume, 30, true);
            }
            else if(col.collider.tag == "Metal") {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_MetalImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_MetalImpactSounds.volume, 30, true);
            }
            else if(col.collider.tag == "Concrete") {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_StoneImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_StoneImpactSounds.volume, 30, true);
            }
            else {
                CustomAudioEffectManager.Play(
                    CustomAudioEffectManager.bullet_DefaultImpactSounds.GetRandomClip(),
                    transform.position, CustomAudioEffectManager.bullet_DefaultImpactSounds.volume, 30, true);
            }
        }

        // The marker shows only for player shots that land on an object whose root has a Unit.
        if(isFromPlayer && col.transform.root.GetComponent<Unit>() != null) {
            HUD.Instance.ShowHitMarker();
        }

        if(lav != null) {
            Destroy(lav);
        }

        // Removal after a hit happens after destroyDelayedTime when destroyDelayed is set. Default
        // projectiles go back to the pool after 3 s, and all others are destroyed after 1 s.
        if(destroyDelayed) {
            Destroy(gameObject, destroyDelayedTime);
        }
        else if(isDefaultProjectile) {
            // Replaces the 7.5 s return from Start, so the projectile enters the pool only once.
            CancelInvoke("AddToPool");
            Invoke("AddToPool", 3);
        }
        else {
            Destroy(gameObject, 1);
        }
        deactivated = true;
    }

    /// <summary>
    /// Called by name through Invoke, and hands the object to the shared default projectile pool.
    /// </summary>
    private void AddToPool() {
        GameManager.PROJECTILE_DEFAULT.Add(gameObject);
    }
}
