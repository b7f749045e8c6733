/*
 * Holds four transforms, set in the Inspector, for other components to read.
 */
using UnityEngine;

public class PlayerHelpComponent : MonoBehaviour {

    public Transform primaryWeaponRestTransform;
    public Transform secondaryWeaponRestTransform;
    public Transform supportRestTransform;

    public Transform shieldRestTransform;
}
