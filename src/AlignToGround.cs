/*
 * Serialized inspector settings with no behaviour: an angle-detection toggle with its angle, an
 * align toggle defaulting on, and a relative direction.
 */
using UnityEngine;

public class AlignToGround : MonoBehaviour
{
    public bool useAngleDetection;

    [DrawIfTrue("useAngleDetection")]
    public float placementAngle;

    public bool alignToGround = true;

    [Tooltip("This angle will be used for rotating the object towards the surface normal")]
    public Vector3 relativeAngle = Vector3.forward;
}
