/*
 * Empty component; RequireComponent makes Unity add a Grenade alongside it.
 */
using UnityEngine;

[RequireComponent(typeof(Grenade))]
public class SmokeGrenade : MonoBehaviour
{
}
