/*
 * Marker component with a single walkable flag, true by default.
 */
using UnityEngine;

public class WalkableObject : MonoBehaviour
{
    public bool walkable = true;
}
