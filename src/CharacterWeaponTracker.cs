/*
 * Tracks a character's primary, secondary, shield and support items, builds their starting
 * ammunition, and parks items on rest transforms taken from a PlayerHelpComponent on the same
 * object. Awake fetches that component and Start builds the ammunition. Each is guarded by a flag,
 * so calling it again does nothing. The rest-position methods call Awake themselves if it has not
 * run yet, so they work when called before Unity's own Awake. Each rest method parents the item,
 * makes any attached Rigidbody kinematic without gravity, and applies the item's stored local rest
 * position and rotation.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public class CharacterWeaponTracker : MonoBehaviour
{
    public Weapon primaryWeapon;
    public Weapon secondaryWeapon;

    public Shield shield;

    public SupportEquipment support;

    private PlayerHelpComponent helpComponent;

    private bool init;

    [Serializable]
    public class PlayerAmmunition
    {
        public Tuple<ModernWeapon.Caliber, int>[] bullets;

        /// <summary>
        /// Each caliber gets three magazines' worth. For an equipped caliber that is the larger of
        /// its table amount and the weapon's magazine capacity. Example: a 12 gauge weapon with
        /// capacity 8 gives max(10, 8) * 3 = 30.
        /// </summary>
        public PlayerAmmunition(ModernWeapon primary, ModernWeapon secondary)
        {
            List<Tuple<ModernWeapon.Caliber, int>> magList = new List<Tuple<ModernWeapon.Caliber, int>>();

            List<ModernWeapon.Caliber> addedCalibers = new List<ModernWeapon.Caliber>();

            if (primary != null)
            {
                Tuple<ModernWeapon.Caliber, int> defaultAmount = defaultBulletAmounts.FirstOrDefault(n => n.item1 == primary.caliber);

                addedCalibers.Add(primary.caliber);
                // With no table entry the comparison is against 0, so the weapon's
                // magazineCapacity is used.
                magList.Add(new Tuple<ModernWeapon.Caliber, int>(primary.caliber, (((defaultAmount != null ? defaultAmount.item2 : 0) > primary.magazineCapacity) ? defaultAmount.item2 : primary.magazineCapacity) * defaultMagazineAmount));
            }
            if (secondary != null)
            {
                Tuple<ModernWeapon.Caliber, int> defaultAmount = defaultBulletAmounts.FirstOrDefault(n => n.item1 == secondary.caliber);

                if (addedCalibers.Contains(secondary.caliber))
                {
                    // A secondary sharing the primary's caliber adds to the existing entry through
                    // its writable item2, so no caliber appears twice.
                    magList.First(n => n.item1 == secondary.caliber).item2 += (((defaultAmount != null ? defaultAmount.item2 : 0) > secondary.magazineCapacity) ? defaultAmount.item2 : secondary.magazineCapacity) * defaultMagazineAmount;
                }
                else
                {
                    addedCalibers.Add(secondary.caliber);
                    magList.Add(new Tuple<ModernWeapon.Caliber, int>(secondary.caliber, (((defaultAmount != null ? defaultAmount.item2 : 0) > secondary.magazineCapacity) ? defaultAmount.item2 : secondary.magazineCapacity) * defaultMagazineAmount));
                }
            }

            // Fills in every caliber neither weapon uses, so bullets covers the whole enum.
            foreach (ModernWeapon.Caliber weaponCaliber in Enum.GetValues(typeof(ModernWeapon.Caliber)))
            {
                if (addedCalibers.Contains(weaponCaliber) == false)
                {
                    Tuple<ModernWeapon.Caliber, int> defaultAmount = defaultBulletAmounts.FirstOrDefault(n => n.item1 == weaponCaliber);
                    if (defaultAmount != null)
                    {
                        magList.Add(new Tuple<ModernWeapon.Caliber, int>(weaponCaliber, defaultAmount.item2 * defaultMagazineAmount));
                    }
                    else
                    {
                        // Calibers absent from the table fall back to 30 rounds per magazine, 90
                        // in total.
                        magList.Add(new Tuple<ModernWeapon.Caliber, int>(weaponCaliber, 30 * defaultMagazineAmount));
                    }
                }
            }

            bullets = magList.ToArray();
        }

        private const int defaultMagazineAmount = 3;

        /// <summary>
        /// Rounds per magazine for each listed caliber; lookups take the first matching entry.
        /// </summary>
        private static readonly Tuple<ModernWeapon.Caliber, int>[] defaultBulletAmounts = new Tuple<ModernWeapon.Caliber, int>[]
        {
        //Name - Amount
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._127mm, 10),
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._44Magnum, 6),
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._BowArrow, 7),
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._CrossbowBolt, 7),
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._Gauge12, 10),
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._Other_Blunt, 10),
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._Other_Sharp, 10),
        new Tuple<ModernWeapon.Caliber, int>(ModernWeapon.Caliber._RPG, 1)};
    }

    [HideInInspector]
    public PlayerAmmunition ammunition;

    private void Awake()
    {
        if (init)
            return;
        init = true;
        helpComponent = gameObject.GetComponent<PlayerHelpComponent>();
    }

    private bool startInit = false;
    public void Start()
    {
        if (startInit)
            return;
        startInit = true;

        // Only an exact ModernWeapon runtime type counts. A subclass is passed as null and its
        // caliber gets only table or fallback amounts.
        ModernWeapon primary = primaryWeapon != null && primaryWeapon.GetType() == typeof(ModernWeapon) ? (ModernWeapon)primaryWeapon : null;
        ModernWeapon secondary = secondaryWeapon != null && secondaryWeapon.GetType() == typeof(ModernWeapon) ? (ModernWeapon)secondaryWeapon : null;

        ammunition = new PlayerAmmunition(primary, secondary);
    }

    public void SetToSecondaryRestPos(Weapon weapon)
    {
        if (weapon == null)
            return;
        if (!init)
            Awake();
        // A weapon flagged restAtPrimary goes to the primary rest transform; any other goes to the
        // secondary one.
        weapon.transform.SetParent(!weapon.restAtPrimary ? helpComponent.secondaryWeaponRestTransform : helpComponent.primaryWeaponRestTransform);

        Rigidbody weaponRigidBody = weapon.GetComponent<Rigidbody>();
        if (weaponRigidBody != null)
        {
            weaponRigidBody.isKinematic = true;
            weaponRigidBody.useGravity = false;
            // Unlike the shield and support versions, the weapon's Rigidbody is also fully frozen.
            weaponRigidBody.constraints = RigidbodyConstraints.FreezeAll;
        }

        weapon.transform.localPosition = weapon.restPosition;
        weapon.transform.localRotation = Quaternion.Euler(weapon.restRotation);
    }

    public void SetToShieldRestPos(Shield shield)
    {
        // Unlike SetToSecondaryRestPos there is no null check, so shield must not be null.
        if (!init)
            Awake();
        shield.transform.SetParent(helpComponent.shieldRestTransform);

        Rigidbody shieldRigidBody = shield.GetComponent<Rigidbody>();
        if (shieldRigidBody != null)
        {
            shieldRigidBody.isKinematic = true;
            shieldRigidBody.useGravity = false;
        }

        shield.transform.localPosition = shield.restPosition;
        shield.transform.localRotation = Quaternion.Euler(shield.restRotation);
    }

    public void SetToSupportRestPos(SupportEquipment support)
    {
        if (!init)
            Awake();
        support.transform.SetParent(helpComponent.supportRestTransform);

        Rigidbody weaponRigidBody = support.GetComponent<Rigidbody>();
        if (weaponRigidBody != null)
        {
            weaponRigidBody.isKinematic = true;
            weaponRigidBody.useGravity = false;
        }

        support.transform.localPosition = support.restPosition;
        support.transform.localRotation = Quaternion.Euler(support.restRotation);
    }
}
