/*
 * Switchable weapon modification that holds a line renderer reference.
 */
using UnityEngine;

public class WeaponLaser : WeaponModification
{
    public LineRenderer lineRenderer;
}
