/*
 * A component whose only content is a public range value set per object.
 */
using UnityEngine;

public class EnvironmentObstacle : MonoBehaviour
{
    public float range;
}
