using System.Collections;
using UnityEngine;

/// <summary>
/// The hands of a character: the hand bones that held items are parented to, and the firearm
/// actions. Shooting and reloading play the weapon layer's animation and call the weapon at the
/// points where that animation would: the shot, dropping the old magazine, taking a new one into
/// the left hand and inserting it, or adding rounds one by one on weapons without a magazine.
/// </summary>
public class AnimationHelper : MonoBehaviour
{
	public Transform leftHand_end;
	public Transform rightHand_end;

	[HideInInspector]
	public CharacterWeaponTracker weaponTracker;

	private Animator anim;
	private CharacterHelpComponent helpComponent;

	private bool isReloading;
	private Coroutine reloadRoutine;
	private GameObject magazineInHand;

	void Awake()
	{
		anim = gameObject.GetComponent<Animator>();
		helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
		weaponTracker = gameObject.GetComponent<CharacterWeaponTracker>();
	}

	/// <summary>
	/// A zero direction fires along the weapon's own bulletDirection. Nothing is fired while
	/// reloading, before a repeat rifle's bolt is worked, or when CanFire refuses (which plays the
	/// empty-shot sound on an empty magazine).
	/// </summary>
	public void Shoot(int layer, Vector3 direction)
	{
		ModernWeapon weapon = helpComponent.currentModernWeapon;
		if (weapon == null || isReloading)
			return;
		if (weapon.animType == ModernWeapon.AnimType.RepeatRifle && !weapon.repeatRifleLoaded)
			return;
		if (!weapon.CanFire)
			return;

		anim.Play("Shoot", layer);
		weapon.Shoot(helpComponent.isPlayer, direction);

		if (weapon.animType == ModernWeapon.AnimType.RepeatRifle && weapon.MagazineContent > 0)
		{
			// The bolt is worked halfway to the next shot.
			this.SuperInvoke(delegate
			{
				weapon.PlayRepeatReloadSound();
				weapon.repeatRifleLoaded = true;
			}, weapon.ShootTimer * 0.5f);
		}

		if (helpComponent.isPlayer)
		{
			helpComponent.UpdateModernHud(weapon, weaponTracker.support);
		}
	}

	/// <summary>
	/// Reloads over the weapon type's reload length. The player's rounds come from the tracker's
	/// ammunition of the weapon's caliber; computer units have no limit.
	/// </summary>
	public void Reload(int layer)
	{
		ModernWeapon weapon = helpComponent.currentModernWeapon;
		if (weapon == null || isReloading || weapon.MagazineContent >= weapon.magazineCapacity)
			return;

		int rounds = weapon.magazineCapacity - weapon.MagazineContent;
		Tuple<ModernWeapon.Caliber, int> reserve = null;
		if (helpComponent.isPlayer && weaponTracker != null && weaponTracker.ammunition != null)
		{
			reserve = System.Array.Find(weaponTracker.ammunition.bullets, n => n.item1 == weapon.caliber);
			if (reserve != null)
			{
				if (reserve.item2 < rounds)
					rounds = reserve.item2;
				if (rounds <= 0)
					return;
			}
		}

		isReloading = true;
		anim.Play("Reload", layer);
		float length = helpComponent.GetReloadLength();
		if (helpComponent.isPlayer)
			HUD.Instance.ShowReloading(weapon.magazinePrefab != null ? length : length * rounds);

		if (weapon.magazinePrefab != null)
		{
			reloadRoutine = StartCoroutine(ReloadMagazine(weapon, length, weapon.MagazineContent + rounds, reserve, rounds));
		}
		else
		{
			reloadRoutine = StartCoroutine(ReloadBullets(weapon, length, rounds, reserve));
		}
	}

	/// <summary>
	/// The old magazine falls at a third of the animation, the new one is in the left hand at two
	/// thirds and inserted at the end.
	/// </summary>
	private IEnumerator ReloadMagazine(ModernWeapon weapon, float length, int content, Tuple<ModernWeapon.Caliber, int> reserve, int rounds)
	{
		yield return new WaitForSeconds(length / 3f);
		weapon.DropMagazine();

		yield return new WaitForSeconds(length / 3f);
		magazineInHand = weapon.GetMagazine();
		magazineInHand.transform.SetParent(leftHand_end);
		magazineInHand.transform.localPosition = Mathp.zeroVector;
		magazineInHand.transform.localRotation = Quaternion.Euler(weapon.magazineInHandRotation);

		yield return new WaitForSeconds(length / 3f);
		weapon.ReloadMagazine(magazineInHand, content);
		magazineInHand = null;
		if (reserve != null)
			reserve.item2 -= rounds;
		FinishReload(weapon);
	}

	/// <summary>
	/// Weapons without a magazine take one round per reload length.
	/// </summary>
	private IEnumerator ReloadBullets(ModernWeapon weapon, float length, int rounds, Tuple<ModernWeapon.Caliber, int> reserve)
	{
		for (int i = 0; i < rounds; i++)
		{
			yield return new WaitForSeconds(length);
			weapon.AddBullet();
			if (reserve != null)
				reserve.item2--;
		}
		weapon.repeatRifleLoaded = true;
		FinishReload(weapon);
	}

	private void FinishReload(ModernWeapon weapon)
	{
		isReloading = false;
		if (helpComponent.isPlayer)
		{
			helpComponent.UpdateModernHud(weapon, weaponTracker.support);
		}
	}

	/// <summary>
	/// Lets go of the weapon in hand (any reload in progress ends with it) and takes it out of the
	/// tracker's slots.
	/// </summary>
	public void DropCurrentWeapon()
	{
		Weapon weapon = helpComponent.GetCurrentWeapon();
		if (weapon == null)
			return;

		if (isReloading)
			StopCoroutine(reloadRoutine);
		isReloading = false;
		if (magazineInHand != null)
		{
			Destroy(magazineInHand);
			magazineInHand = null;
		}

		if (weaponTracker != null)
		{
			if (weaponTracker.primaryWeapon == weapon)
				weaponTracker.primaryWeapon = null;
			if (weaponTracker.secondaryWeapon == weapon)
				weaponTracker.secondaryWeapon = null;
		}

		helpComponent.ResetCurrentWeapon();
		helpComponent.currentAncientWeapon = null;
		helpComponent.currentModernWeapon = null;

		if (helpComponent.isPlayer)
		{
			helpComponent.UpdateModernHud(null, weaponTracker.support);
		}
	}
}
