/*
 * A melee weapon that deals damage on physical collision, but only inside a window opened by
 * AllowDamage. It also stops dealing damage for a short time after each hit. OnCollisionEnter
 * filters out hits on the owner, help colliders, other weapons, shields and the wielder's own
 * mount. It then scales damage by armor and body-part multipliers, can cut off body parts, applies
 * the damage to the target's HealthComponent and plays a hit sound chosen from GameManager's sound
 * data by soundType.
 */
using UnityEngine;

public class AncientWeapon : Weapon
{
	/// <summary>
	/// Base damage per hit, before the armor and body-part multipliers.
	/// </summary>
	public float damage;
	/// <summary>
	/// When set, armor uses its melee multiplier and unarmored or unprotected body parts can be cut
	/// off; otherwise armor uses its hit multiplier.
	/// </summary>
	public bool cutBodyParts = false;
	/// <summary>
	/// Turned on by AllowDamage for a limited time; collisions outside that window do nothing.
	/// </summary>
	[HideInInspector]
	public bool allowDamage;

	[HeaderAttribute("Sound")]
	private AudioSource source;
	/// <summary>
	/// Cast to int, this indexes GameManager.ancientWeaponSoundData, so the enum order must match
	/// that array.
	/// </summary>
	public AudioData.SoundType soundType = AudioData.SoundType.Sword;

    public AudioClip swingSound;
    /// <summary>
    /// The animal this weapon's wielder rides, if any; hits on it are ignored.
    /// </summary>
    [HideInInspector]
    public Transform ownAnimal;

    /// <summary>
    /// The layer number is cached in a static field the first time Awake runs, with -1 meaning not
    /// yet looked up.
    /// </summary>
    private static int weaponHelpColliderLayer = -1;
	
	private void Awake () {
		if (weaponHelpColliderLayer == -1) {
			weaponHelpColliderLayer = LayerMask.NameToLayer("Weapon_HelpCollider");
		}

		allowDamage = false;
		// Every direct child is tagged WeaponHelpCollider, which marks the weapon's extra
		// colliders.
		if (gameObject.transform.childCount != 0) {
			for (int i = 0; i < gameObject.transform.childCount; i++) {
				gameObject.transform.GetChild(i).tag = "WeaponHelpCollider";
			}
		}
		
		// The audio source sits on a child at the weapon's origin, with a fully 3D blend and
		// linear rolloff, so hits are heard where they land.
		source = new GameObject ("AudioSource").AddComponent<AudioSource> ();
		source.playOnAwake = false;
		source.transform.SetParent (this.gameObject.transform);
		source.transform.localPosition = new Vector3(0,0,0);
		source.loop = false;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.spatialBlend = 1f;
    }

	private static bool DEBUG_HIT_DATA = false;

	private Transform hitPart;
	private Transform hitRoot;
	/// <summary>
	/// The checks run in order and each returns early, so a hit is counted only after all the
	/// filters have passed.
	/// </summary>
	private void OnCollisionEnter(Collision col) {
		if (deactivated) {
			return;
		}
		
		if (!allowDamage) {
			return;
		}

        // A hit on lastOwner is ignored, so a wielder's own swing never hurts them.
        if (col.contacts[0].otherCollider.transform == lastOwner)
        {
            return;
        }

		// Contacts made through this weapon's own help colliders are ignored and do not trigger
		// the cooldown.
		if (col.contacts [0].thisCollider.gameObject.layer == weaponHelpColliderLayer) {
			return;
		}
		
		// Hitting another weapon's help collider, another weapon or a shield counts as a block: no
		// damage is dealt and the weapon is disabled for 0.3 seconds.
		if (col.transform.gameObject.layer == weaponHelpColliderLayer) {
			DeactivateWeapon (0.3f);
            return;
		}

        if (col.transform.gameObject.tag == "Weapon")
        {
            PlayLightMetalHitSound();
            DeactivateWeapon(0.3f);
            return;
        }

        if (col.transform.gameObject.tag == "Shield")
        {
            PlayLightMetalHitSound();
            DeactivateWeapon(0.3f);
            return;
        }

        // A hit on the weapon's own mount, or on the player's current mount, is ignored.
        if (col.transform.root.gameObject.tag == "Animal" && col.transform.root == ownAnimal)
        {
            return;
        }

        if (isPlayerWeapon)
        {
            CharacterMovementController cmc = this.gameObject.transform.root.GetComponent<CharacterMovementController>();
            if (cmc != null)
            {
                if (cmc.CurrentAnimal != null)
                {
                    if (col.transform.root == cmc.CurrentAnimal.transform)
                    {
                        return;
                    }
                }
            }
        }

        // Damage is read from the exact collider hit, while health and dismemberment are looked up
        // on its root object.
        hitPart = col.contacts[0].otherCollider.transform;
        
        // got object!
        hitRoot = hitPart.root;

        if (hitRoot == null) {
            return;
        }

        // Hits anywhere on the wielder's own hierarchy are ignored.
        if (hitRoot == this.gameObject.transform.root) {
            return;
        }

        // get initial damage
        float realDamage = damage;
        
        // check for armor
		Armor armor = hitPart.GetComponent<Armor>();
		// maybe a body?
		BodyPart bodyPart = hitPart.GetComponent<BodyPart>();
		// a health component?
        HealthComponent healthComponent = hitRoot.GetComponent<HealthComponent> ();
		
		// For example, damage 40 with an armor multiplier of 0.5 and a body-part multiplier of 2
		// gives 40 realDamage; both multipliers apply when both components are present.
		if (armor != null) {

			if(cutBodyParts)
			{
				realDamage *= armor.MeleeWeaponMultiplier;
			}
			else{
				realDamage *= armor.HitWeaponMultiplier;
			}
		}


		if (bodyPart != null) {
			realDamage *= bodyPart.damageMultiplier;
		}



        if (cutBodyParts)
        {
            // Players are never dismembered; only objects with a CharacterBodyParts component can
            // lose parts.
            if (healthComponent == null || !healthComponent.isPlayer)
            {
                CharacterBodyParts charBodyPart = hitRoot.GetComponent<CharacterBodyParts>();
                if (charBodyPart != null)
                {
                    bool doDestroy = true;
                    // With dontDismemberUntilLowHealth, the part is cut only when the hit is
                    // lethal: at 30 health a 40-damage hit cuts it, at 100 health it does not.
                    if (healthComponent != null && healthComponent.dontDismemberUntilLowHealth && healthComponent.Health - realDamage > 0f)
                    {
                        doDestroy = false;
                    }

                    // Armor blocks cutting only when it has melee protection; parts with no armor
                    // can always be cut.
                    if (doDestroy)
                    {
                        if (armor == null)
                        { //destroy unprotected
                            charBodyPart.DestroyBodyPart(col.contacts[0].otherCollider.gameObject);
                        }
                        else if (!armor.HasMeleeWeaponProtection)
                        { //destroy unprotected
                            charBodyPart.DestroyBodyPart(col.contacts[0].otherCollider.gameObject);
                        }
                    }
                }
            }
        }

        if (healthComponent != null)
        {
            healthComponent.AddDamage(realDamage);
        }

        if (armor != null)
        {
            if (armor.isMetal)
            {
                PlayMetalHitSound();
            }
            else
            {
                PlaySoftHitSound();
            }
        }
        else
        {
            PlayBodyHitSound();
        }
        
        // Each hit that lands disables the weapon for 0.3 seconds, so one swing does not damage
        // the same target many times over several contacts.
        DeactivateWeapon (0.3f);
		
        if (DEBUG_HIT_DATA)
        {
            print((gameObject.transform.root.name + " hit " + hitRoot.name + " with " + displayName + " at his " + ((armor != null) ? armor.name : bodyPart.name) + " and caused " + realDamage + " damage!"));
        }
    }
    
	/// <summary>
	/// Cancels any pending reactivation before the base reset, so an old timer cannot flip
	/// deactivated after the reset.
	/// </summary>
	public override void ResetWeapon () {
		CancelInvoke ("ActivateWeapon");
		
		base.ResetWeapon ();
	}
	
	private void ActivateWeapon () {
		deactivated = false;
	}
	
	/// <summary>
	/// Cancelling first means repeated hits restart the cooldown instead of stacking several
	/// reactivations.
	/// </summary>
	private void DeactivateWeapon (float time = 0.3f) {
		CancelInvoke ("ActivateWeapon");
		
		deactivated = true;
		Invoke ("ActivateWeapon", time);
    }
    
	/// <summary>
	/// Opens the damage window for time seconds, 0.77 by default; calling it again extends the
	/// window from the latest call.
	/// </summary>
	public void AllowDamage (float time = 0.77f) {
		CancelInvoke ("ForbitDamage");
		
		allowDamage = true;
		Invoke ("ForbitDamage", time);
    }
    
	private void ForbitDamage () {
		allowDamage = false;
    }

    #region Sound

    [System.Serializable]
    public class AudioData
    {
        public AudioClip clip;
        public float range = 50f;
        public float volume = 1f;


        public enum SoundType
        {
            Sword,
            Mace,
            LightMetal,
            NonMetal
        }
    }

    public void PlaySwingSound()
    {
    }

    public void PlayMetalHitSound()
    {
        // Picks a random clip entry from the metal-hit list for this soundType; the other Play
        // methods do the same with their own lists.
        currentAudioData = GameManager.ancientWeaponSoundData[(int)soundType].metalHitData[Random.Range(0, GameManager.ancientWeaponSoundData[(int)soundType].metalHitData.Length)];
        PlayCurrentAudioClip();
    }

    public void PlayBodyHitSound()
    {
        currentAudioData = GameManager.ancientWeaponSoundData[(int)soundType].bodyHitData[Random.Range(0, GameManager.ancientWeaponSoundData[(int)soundType].bodyHitData.Length)];
        PlayCurrentAudioClip();
    }

    public void PlaySoftHitSound()
    {
        currentAudioData = GameManager.ancientWeaponSoundData[(int)soundType].softHitData[Random.Range(0, GameManager.ancientWeaponSoundData[(int)soundType].softHitData.Length)];
        PlayCurrentAudioClip();
    }

    public void PlayLightMetalHitSound()
    {
        currentAudioData = GameManager.ancientWeaponSoundData[(int)soundType].lightMetalHitData[Random.Range(0, GameManager.ancientWeaponSoundData[(int)soundType].lightMetalHitData.Length)];
        PlayCurrentAudioClip();
    }

    /// <summary>
    /// The last chosen clip entry, which PlayCurrentAudioClip applies to the source.
    /// </summary>
    AudioData currentAudioData;

    void PlayCurrentAudioClip()
    {
        source.clip = currentAudioData.clip;
        // The entry's volume is raised by 0.25 and then scaled by the melee volume setting: volume
        // 1 with setting 0.5 gives 0.625.
        source.volume = (currentAudioData.volume + 0.25f) * Settings.meleeSoundEffectVolume;
        source.maxDistance = currentAudioData.range;
        source.Play();
    }

    #endregion
}
