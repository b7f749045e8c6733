/*
 * Switchable weapon modification that holds a reference to its light.
 */
using UnityEngine;

public class WeaponFlashlight : WeaponModification
{
    public Light lightSource;
}
