/*
 * Manages what a character holds and which attack animations it plays. Picking up a weapon, shield
 * or support item moves it between the hand bones of AnimationHelper and the rest slots kept by
 * CharacterWeaponTracker. CharacterHelpComponent records the current weapon and the left-hand
 * item. Each weapon pickup selects an Animator layer through ActivateLayer, and attacks, grenade
 * throws and weapon throws then play states on that layer. For the player, an attack pressed while
 * an attack is still running is queued and played by AttackFinished when the clip ends. The three
 * pickup methods call Start themselves if it has not run yet.
 */
using UnityEngine;

public class CharacterAnimationHelper : MonoBehaviour
{
	/// <summary>
	/// Each value except None maps to one Animator state name in Attack and AttackFinished; None
	/// plays nothing.
	/// </summary>
	public enum AttackType
	{
		None,
		RightToLeft,
		LeftToRight,
		Stab,
		TopToBottom,
		Riding_Right,
		Riding_Left
	}
	
	private Animator anim;
	private AnimationHelper animHelper;
	private CharacterHelpComponent helpComponent;
	private CharacterWeaponTracker weaponTracker;
	/// <summary>
	/// Lets Start fetch the components once, even when a pickup arrives before Unity has called
	/// Start.
	/// </summary>
	private bool init = false;

	/// <summary>
	/// Animator layer of the held weapon, or -1 until a weapon is picked up; Attack checks the
	/// playing state only when it is not -1.
	/// </summary>
	private int currentLayer = -1;

	/// <summary>
	/// At most one queued follow-up attack for the player. It is set only while an attack state
	/// plays, and cleared by AttackFinished or by any immediate attack.
	/// </summary>
	private AttackType nextAttackType = AttackType.None;
	/// <summary>
	/// Used to alternate repeated right-to-left swings and to reject queuing the type just played;
	/// AttackFinished resets it to None one second after it runs.
	/// </summary>
	private AttackType lastAttackType = AttackType.None;

	void Start()
	{
		if (init) return;
		anim = gameObject.GetComponent<Animator>();
		animHelper = gameObject.GetComponent<AnimationHelper>();
		helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
		weaponTracker = gameObject.GetComponent<CharacterWeaponTracker>();
		init = true;
	}
	
	/// <summary>
	/// Makes the weapon the held one. A weapon already in a slot only sends the held weapon back to
	/// rest. A new weapon fills the primary slot, then the secondary slot; when both are full it
	/// replaces the slot of the weapon now in hand, which is reset. The weapon is then parented to
	/// the right hand, recorded as ancient or modern, given its physics setup and default pose, and
	/// its layer is activated.
	/// </summary>
	public void PickUpWeapon(Weapon weapon)
	{
		if (!init) Start();
		
		// Cancels any pending destroy, so a weapon picked up from the ground is not destroyed
		// while in hand.
		weapon.CancelWeaponDestroyDelayed();

		if (weapon == weaponTracker.primaryWeapon || weapon == weaponTracker.secondaryWeapon)
		{
			weaponTracker.SetToSecondaryRestPos(helpComponent.GetCurrentWeapon());
		}
		else
		{
			if (weaponTracker.primaryWeapon == null)
			{
				weaponTracker.SetToSecondaryRestPos(helpComponent.GetCurrentWeapon());
				weaponTracker.primaryWeapon = weapon;
			}
			else if (weaponTracker.secondaryWeapon == null)
			{
				weaponTracker.SetToSecondaryRestPos(helpComponent.GetCurrentWeapon());
				weaponTracker.secondaryWeapon = weapon;
			}
			else
			{
				// The slot is read before the reset. Example: the primary sword is in hand and
				// both slots are full; picking up an axe resets the sword and puts the axe in the
				// primary slot. If the held weapon is in neither slot, the secondary slot is
				// replaced.
				bool isPrimaryWeapon = helpComponent.GetCurrentWeapon() == weaponTracker.primaryWeapon;
				helpComponent.ResetCurrentWeapon();
				if (isPrimaryWeapon)
				{
					weaponTracker.primaryWeapon = weapon;
				}
				else
				{
					weaponTracker.secondaryWeapon = weapon;
				}
			}
		}

		if (helpComponent.isPlayer)
		{
			weapon.isPlayerWeapon = true;
		}

		if (!weapon.allowShield)
		{
			DropShield();
		}

		weapon.transform.SetParent(animHelper.rightHand_end);
		
		// Only one of the two current-weapon fields stays set, so GetCurrentWeapon returns the
		// weapon just picked up. Each cast throws if isAncientWeapon does not match the object's
		// real type.
		if (weapon.isAncientWeapon)
		{
			helpComponent.currentAncientWeapon = (AncientWeapon) weapon;
			helpComponent.currentModernWeapon = null;
		}
		else
		{
			helpComponent.currentModernWeapon = (ModernWeapon) weapon;
			helpComponent.currentAncientWeapon = null;
		}
		
		Rigidbody rb = weapon.GetComponent<Rigidbody>();
		// Ancient weapons keep a dynamic, gravity-affected body with all motion frozen; modern
		// weapons are made kinematic.
		if (weapon.isAncientWeapon)
		{
			rb.useGravity = true;
			rb.isKinematic = false;
			rb.constraints = RigidbodyConstraints.FreezeAll;
		}
		else
		{
			rb.isKinematic = true;
			rb.useGravity = false;
		}
		
		weapon.transform.localPosition = weapon.defaultPosition;
		weapon.transform.localRotation = Quaternion.Euler(weapon.defaultRotation);
		
		// Must follow the field updates above, because GetCurrentWeaponLayer reads them.
		ActivateLayer(helpComponent.GetCurrentWeaponLayer());
		weapon.deactivated = false;

		if (helpComponent.isPlayer)
		{
			helpComponent.UpdateModernHud(helpComponent.currentModernWeapon, weaponTracker.support);
		}
	}

	/// <summary>
	/// Any shield already in hand is put away first. If the held weapon forbids shields, the new
	/// shield is dropped again at once and so ends in the rest slot.
	/// </summary>
	public void PickupShield(Shield shield)
	{
		if (!init) Start();

		shield.CancelShieldDestroyDelayed();

		DropShield();

		helpComponent.leftHandItem = shield.gameObject;
		
		shield.transform.SetParent(animHelper.leftHand_end);
		shield.transform.localPosition = shield.defaultPosition;
		shield.transform.localRotation = Quaternion.Euler(shield.defaultRotation);
		
		Rigidbody rb = shield.GetComponent<Rigidbody>();
		rb.useGravity = false;
		rb.isKinematic = true;
		
		if (helpComponent.GetCurrentWeapon() != null && !helpComponent.GetCurrentWeapon().allowShield)
		{
			DropShield();
		}
	}

	/// <summary>
	/// Does nothing unless the left hand holds a Shield. The shield goes to the tracker's shield
	/// slot if that slot is empty or already holds it; if the slot holds a different shield, this
	/// one is reset instead.
	/// </summary>
	public void DropShield()
	{
		if (helpComponent.leftHandItem == null || helpComponent.leftHandItem.GetComponent<Shield>() == null) return;

		Shield shield = helpComponent.leftHandItem.GetComponent<Shield>();

		if (weaponTracker.shield == shield)
		{
			weaponTracker.SetToShieldRestPos(shield);
		}
		else
		{
			if (weaponTracker.shield == null)
			{
				weaponTracker.shield = shield;
				weaponTracker.SetToShieldRestPos(shield);
			}
			else
			{
				shield.ResetShield();
			}
		}
		
		helpComponent.leftHandItem = null;
	}

	/// <summary>
	/// A different stored support is reset and replaced. Picking up the same one again only moves
	/// it back to its rest position.
	/// </summary>
	public void PickupSupport(SupportEquipment support)
	{
		if (!init) Start();
		
		if (weaponTracker.support != null && weaponTracker.support != support)
		{
			weaponTracker.support.ResetSupport();
			weaponTracker.support = null;
		}
		
		weaponTracker.support = support;
		weaponTracker.SetToSupportRestPos(weaponTracker.support);

		if (helpComponent.isPlayer)
		{
			helpComponent.UpdateModernHud(helpComponent.currentModernWeapon, weaponTracker.support);
		}
	}

	/// <summary>
	/// Slot 1 is primary and slot 2 is secondary; any other value does nothing. The stored shield
	/// is re-equipped when the chosen weapon allows it.
	/// </summary>
	public void UseEquipment(int slot)
	{
		switch (slot)
		{
			case 1:
				if (weaponTracker.primaryWeapon != null)
				{
					PickUpWeapon(weaponTracker.primaryWeapon);
					if (weaponTracker.primaryWeapon.allowShield && weaponTracker.shield != null)
					{
						PickupShield(weaponTracker.shield);
					}
				}
				break;
			
			case 2:
				if (weaponTracker.secondaryWeapon != null)
				{
					PickUpWeapon(weaponTracker.secondaryWeapon);
					if (weaponTracker.secondaryWeapon.allowShield && weaponTracker.shield != null)
					{
						PickupShield(weaponTracker.shield);
					}
				}
				break;
		}
	}

	/// <summary>
	/// Plays only when a support item is stored and the left hand is empty.
	/// </summary>
	public void ThrowGrenade()
	{
		if (weaponTracker.support != null && helpComponent.leftHandItem == null)
		{
			anim.Play("Grenade", currentLayer);
		}
	}
	
	/// <summary>
	/// Moves the stored support into the left hand and clears the tracker slot, so ThrowSupport
	/// finds it through leftHandItem and the HUD is sent null.
	/// </summary>
	private void GrabSupport()
	{
		if (weaponTracker.support != null)
		{
			weaponTracker.support.transform.SetParent(animHelper.leftHand_end);
			weaponTracker.support.transform.localPosition = weaponTracker.support.defaultPosition;
			weaponTracker.support.transform.localRotation = Quaternion.Euler(weaponTracker.support.defaultRotation);
			
			helpComponent.leftHandItem = weaponTracker.support.gameObject;

			weaponTracker.support = null;

			if (helpComponent.isPlayer)
			{
				helpComponent.UpdateModernHud(helpComponent.currentModernWeapon, weaponTracker.support);
			}
		}
	}

	/// <summary>
	/// Releases a support item held in the left hand. It stops collisions with the collider on the
	/// hand bone's parent and launches the item forward at throwForce, activating it if it is a
	/// grenade. Both references are cleared even when it has no Rigidbody.
	/// </summary>
	private void ThrowSupport()
	{
		if (helpComponent.leftHandItem != null)
		{
			SupportEquipment support = helpComponent.leftHandItem.GetComponent<SupportEquipment>();

			if (support != null)
			{
				support.transform.parent = null;
				support.Drop();
				
				Rigidbody rb = support.GetComponent<Rigidbody>();

				if (rb != null)
				{
					Physics.IgnoreCollision(rb.GetComponent<Collider>(), animHelper.leftHand_end.transform.parent.GetComponent<Collider>());
					
					rb.isKinematic = false;
					rb.useGravity = true;
					rb.velocity = gameObject.transform.forward * support.throwForce;

					Grenade grenade = support.GetComponent<Grenade>();
					if (grenade != null)
					{
						grenade.deactivated = false;
					}
				}

				helpComponent.leftHandItem = null;
				weaponTracker.support = null;
			}
		}
	}

	/// <summary>
	/// Layer -1 sets every non-base layer to weight 0.
	/// </summary>
	private void ActivateLayer(int layer)
	{
		currentLayer = layer;
		for (int i = 1; i < anim.layerCount; i++) //i = 1 since base layer is handled exceptionally by animator transitions
		{
			if (i == layer)
			{
				anim.SetLayerWeight(i, 1);
			}
			else
			{
				anim.SetLayerWeight(i, 0);
			}
		}
	}

	/// <summary>
	/// Works only with an ancient weapon. IsThrowing stays true for just 0.3 s, so it is a short
	/// pulse.
	/// </summary>
	public void ThrowCurrentWeapon()
	{
		if (helpComponent.currentAncientWeapon == null)
			return;
		
		anim.SetBool("IsThrowing", true);
		
		this.SuperInvoke(delegate { anim.SetBool("IsThrowing", false); }, 0.3f);
	}
	
	/// <summary>
	/// Clears every slot that references the held ancient weapon, resets the weapon, and then
	/// pushes it forward with an impulse of 30.
	/// </summary>
	private void Anim_ThrowCurrentWeapon()
	{
		if (helpComponent.currentAncientWeapon == weaponTracker.primaryWeapon)
		{
			weaponTracker.primaryWeapon = null;
		}

		if (helpComponent.currentAncientWeapon == weaponTracker.secondaryWeapon)
		{
			weaponTracker.secondaryWeapon = null;
		}

		helpComponent.currentAncientWeapon.ResetWeapon();

		helpComponent.currentAncientWeapon.rb.AddForce(gameObject.transform.forward * 30, ForceMode.Impulse);
		helpComponent.currentAncientWeapon = null;
	}

	/// <summary>
	/// IsDefending is 2 with a shield in the left hand, 1 without one, and 0 when not defending.
	/// </summary>
	public void Defend(bool isDefending)
	{
		if (isDefending)
		{
			if (helpComponent.leftHandItem != null && helpComponent.leftHandItem.GetComponent<Shield>() != null)
			{
				anim.SetInteger("IsDefending", 2);
			}
			else
			{
				anim.SetInteger("IsDefending", 1);
			}
		}
		else
		{
			anim.SetInteger("IsDefending", 0);
		}
	}

	/// <summary>
	/// For the player during an attack-tagged state, input is only queued. A repeated right-to-left
	/// swing becomes left-to-right, and it is stored only if the queue is empty and the type
	/// differs from the last one. Example: right-to-left is playing and right-to-left is pressed,
	/// so left-to-right is queued; a third press is ignored. Otherwise the attack plays at once
	/// with damage enabled for 0.77.
	/// </summary>
	public void Attack(AttackType type)
	{
		if (helpComponent.isPlayer && currentLayer != -1 && anim.GetCurrentAnimatorStateInfo(currentLayer).IsTag("Attack"))
		{
			if (type == AttackType.RightToLeft && lastAttackType == AttackType.RightToLeft)
			{
				type = AttackType.LeftToRight;
			}

			if (nextAttackType == AttackType.None && type != lastAttackType)
			{
				nextAttackType = type;
			}
		}
		else
		{
			nextAttackType = AttackType.None;
			
			helpComponent.currentAncientWeapon.AllowDamage(0.77f);
			
			switch (type)
			{
				case AttackType.RightToLeft:
					anim.Play("Attack[Right->Left]", currentLayer);
					break;
				case AttackType.LeftToRight:
					anim.Play("Attack[Left->Right]", currentLayer);
					break;
				case AttackType.Stab:
					anim.Play("Attack[Stab]", currentLayer);
					break;
				case AttackType.TopToBottom:
					anim.Play("Attack[Top->Bottom]", currentLayer);
					break;
				case AttackType.Riding_Right:
					anim.Play("Attack_Horse[Right]", currentLayer);
					break;
				case AttackType.Riding_Left:
					anim.Play("Attack_Horse[Left]", currentLayer);
					break;

				case AttackType.None: break;
				default:
					print("Label not implemented!");
					break;
			}
			
			lastAttackType = type;
			
			if (helpComponent.isPlayer)
			{
				// The state info is read one second after Play, so AttackFinished runs one second
				// plus the length of the state current at that moment.
				this.SuperInvoke(delegate
				{
					Invoke("AttackFinished", anim.GetCurrentAnimatorStateInfo(currentLayer).length);
				}, 1);
			}
		}
	}

	/// <summary>
	/// Cross-fades into the queued attack over 0.25. It does not schedule itself again, so each
	/// immediate attack yields at most one follow-up.
	/// </summary>
	private void AttackFinished()
	{
		AttackType type = AttackType.None;

		if (nextAttackType != AttackType.None)
		{
			type = nextAttackType;
			nextAttackType = AttackType.None;
		}
		
		// Only a follow-up swing hurts, and only with a weapon still in hand: it may have been
		// thrown meanwhile.
		if (type != AttackType.None && helpComponent.currentAncientWeapon != null)
			helpComponent.currentAncientWeapon.AllowDamage(0.77f);
		
		switch (type)
		{
			case AttackType.RightToLeft:
				anim.CrossFade("Attack[Right->Left]", 0.25f, currentLayer);
				break;
			case AttackType.LeftToRight:
				anim.CrossFade("Attack[Left->Right]", 0.25f, currentLayer);
				break;
			case AttackType.Stab:
				anim.CrossFade("Attack[Stab]", 0.25f, currentLayer);
				break;
			case AttackType.TopToBottom:
				anim.CrossFade("Attack[Top->Bottom]", 0.25f, currentLayer);
				break;
			case AttackType.Riding_Right:
				anim.CrossFade("Attack_Horse[Right]", 0.25f, currentLayer);
				break;
			case AttackType.Riding_Left:
				anim.CrossFade("Attack_Horse[Left]", 0.25f, currentLayer);
				break;
			
			case AttackType.None: break;
			default:
				print("Label not implemented!");
				break;
		}
		
		this.SuperInvoke(delegate
		{
			lastAttackType = AttackType.None;
		}, 1);
	}

}
