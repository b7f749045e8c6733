using UnityEngine;

/// <summary>
/// Placement and damage settings for one armour piece. Protection values run from 0 to 1, and each
/// multiplier is 1 minus the protection, so 0.3 protection lets 70% of damage through.
/// </summary>
public class Armor : MonoBehaviour
{
    [Header("Position")]
    /// <summary>
    /// For chest plate, helmet, shield this is the local position. For arm plates this is for the left side.
    /// </summary>
    public Vector3 defaultPosition;
    /// <summary>
    /// For chest plate, helmet, shield this is the local rotation. For arm plates this is for the left side.
    /// </summary>
    public Vector3 defaultRotation;

    [Header("Arm Plate Settings")]
    public bool isArmPlate;
    /// <summary>
    /// Dont leave this 0 when isArmPlate = true
    /// </summary>
    public Vector3 rightArmPosition;
    /// <summary>
    /// Dont leave this 0 when isArmPlate = true
    /// </summary>
    public Vector3 rightArmRotation;


    [Header("Settings - Protection(0 = lowest, 1 = highest(100%))")]
    public bool isMetal = true;
    public bool bulletProof;
    public CaliberSettings[] caliberSettings;
    [Space(15)]
    [Range(0, 1)]
    [SerializeField] float meleeWeaponProtection;
    [Range(0, 1)]
    [SerializeField] float hitWeaponProtection;

    [HideInInspector]
    public bool isRightPlate;

    /// <summary>
    /// True when melee protection is above 0.
    /// </summary>
    public bool HasMeleeWeaponProtection => meleeWeaponProtection > 0;

    public float MeleeWeaponMultiplier => 1 - meleeWeaponProtection;

    public float HitWeaponMultiplier => 1 - hitWeaponProtection;

    [System.Serializable]
    public class CaliberSettings
    {
        public ModernWeapon.Caliber caliber;
        [Range(0, 1)]
        [SerializeField] float damageProtection;

        /// <summary>
        /// Damage multiplier for this caliber, for example 0.25 protection gives 0.75.
        /// </summary>
        public float DamageMultiplier => 1 - damageProtection;
    }

    void Start()
    {
        // The right arm plate uses its own pose; every other piece, including the left arm plate,
        // uses the default one.
        if (isArmPlate && isRightPlate)
        {
            gameObject.transform.localPosition = rightArmPosition;
            gameObject.transform.localRotation = Quaternion.Euler(rightArmRotation);
        }
        else
        {
            gameObject.transform.localPosition = defaultPosition;
            gameObject.transform.localRotation = Quaternion.Euler(defaultRotation);
        }
    }
}
