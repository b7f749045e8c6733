/*
 * Sight attachment data: an aim position offset and a zoom factor defaulting to one.
 */
using UnityEngine;

public class WeaponSight : Attachment
{
    public Vector3 aimPositionModification;

    public float zoom = 1f;
}
