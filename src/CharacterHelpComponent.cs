/*
 * Records the weapon and left-hand item a character carries, and maps the current weapon to
 * animation data. Awake treats a character with a CharacterMovementController as the player and
 * fetches the tracker only then; the tracker is passed to HUD listeners. GetCurrentWeapon prefers
 * the ancient weapon, and the layer and reload lookups use its result.
 */
using UnityEngine;

public class CharacterHelpComponent : MonoBehaviour
{
	public ModernWeapon currentModernWeapon;
	public AncientWeapon currentAncientWeapon;
	
	public GameObject leftHandItem;

	[HideInInspector]
	public bool isPlayer = false;

	private CharacterWeaponTracker weaponTracker;

	void Awake()
	{
		isPlayer = (gameObject.GetComponent<CharacterMovementController>() != null);
		if (isPlayer)
		{
			weaponTracker = gameObject.GetComponent<CharacterWeaponTracker>();
		}
	}

	/// <summary>
	/// Listeners receive a null tracker for non-players.
	/// </summary>
	public delegate void UpdateModernHUD(ModernWeapon weapon, SupportEquipment equipment, CharacterWeaponTracker weaponTracker);
	public event UpdateModernHUD onUpdateModernHud;
	public void UpdateModernHud(ModernWeapon weapon, SupportEquipment equipment)
	{
		if (onUpdateModernHud != null)
		{
			onUpdateModernHud(weapon, equipment, weaponTracker);
		}
	}

	public Weapon GetCurrentWeapon()
	{
		if (currentAncientWeapon != null)
		{
			return currentAncientWeapon;
		}

		if (currentModernWeapon != null)
		{
			return currentModernWeapon;
		}

		return null;
	}

	/// <summary>
	/// Resets the weapons but leaves both fields set; PickUpWeapon overwrites them afterwards.
	/// </summary>
	public void ResetCurrentWeapon()
	{
		if (currentAncientWeapon != null)
		{
			currentAncientWeapon.ResetWeapon();
		}

		if (currentModernWeapon != null)
		{
			currentModernWeapon.ResetWeapon();
		}
	}

	/// <summary>
	/// Returns indices used by ActivateLayer; 6 and 7 are never returned. No weapon or an unknown
	/// type gives -1, which turns off every weapon layer.
	/// </summary>
	public int GetCurrentWeaponLayer()
	{
		if (GetCurrentWeapon() == null) return -1;
		
		switch (GetCurrentWeapon().type)
		{
			case Weapon.WeaponAnimationType.OneHandMeleeWeapon:
				return 1;
			case Weapon.WeaponAnimationType.TwoHandMeleeWeapon:
				return 2;
			case Weapon.WeaponAnimationType.SpearMeleeWeapon:
				return 3;
			case Weapon.WeaponAnimationType.Pistol:
				return 4;
			case Weapon.WeaponAnimationType.Rifle:
				return 5;
			case Weapon.WeaponAnimationType.Bow:
				return 8;
			case Weapon.WeaponAnimationType.Crossbow:
				return 9;
			case Weapon.WeaponAnimationType.Blowpipe:
				return 10;
			case Weapon.WeaponAnimationType.Sling:
				return 11;
			case Weapon.WeaponAnimationType.RPG:
				return 12;
			
			default:
				print("Switch label missing!");
				return -1;
		}
	}

	/// <summary>
	/// Types without a reload return 0, and so does an unknown type, after a message is printed.
	/// </summary>
	public float GetReloadLength()
	{
		if (GetCurrentWeapon() == null) return 0;
		
		switch (GetCurrentWeapon().type)
		{
			case Weapon.WeaponAnimationType.OneHandMeleeWeapon:
				return 0;
			case Weapon.WeaponAnimationType.TwoHandMeleeWeapon:
				return 0;
			case Weapon.WeaponAnimationType.SpearMeleeWeapon:
				return 0;
			case Weapon.WeaponAnimationType.Pistol:
				return 1.25f;
			case Weapon.WeaponAnimationType.Rifle:
				return 1.25f;
			case Weapon.WeaponAnimationType.Bow:
				return 0;
			case Weapon.WeaponAnimationType.Crossbow:
				return 1.3f;
			case Weapon.WeaponAnimationType.Blowpipe:
				return 0.75f;
			case Weapon.WeaponAnimationType.Sling:
				return 0;
			case Weapon.WeaponAnimationType.RPG:
				return 1.65f;
			
			default:
				print("Switch label missing!");
				return 0;
		}
	}
}
