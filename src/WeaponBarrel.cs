/*
 * Barrel attachment data: a silencing flag, plus damage and bullet-speed multipliers.
 */
using UnityEngine;

public class WeaponBarrel : Attachment
{

    public bool silenceWeapon;

    public float damageMultiplier = 1f;
    public float bulletSpeedMultiplier = 1f;
}
