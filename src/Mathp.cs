/*
 * Float helpers that use plain comparisons instead of Mathf. CompareVector3 tests exact equality,
 * unlike Unity's Vector3 ==, which allows a small tolerance. The flat distances give x/z ground
 * distance; the squared form avoids a square root when only comparing.
 */
using UnityEngine;

/// <summary>
/// Small maths helpers used across the scripts; the flat distances ignore height (x and z only).
/// </summary>
public static class Mathp {
    public static readonly Vector3 zeroVector = new Vector3(0, 0, 0);
    public const float DegreesToRadians = Mathf.PI / 180f;

    public static float Abs(float value) {
        return value < 0 ? -value : value;
    }

    public static float Clamp(float value, float min, float max) {
        return value < min ? min : (value > max ? max : value);
    }

    public static float Lerp(float from, float to, float t) {
        // t is clamped first, so Lerp(2, 6, 1.5) gives 6 rather than 8.
        return from + (to - from) * Clamp(t, 0f, 1f);
    }

    public static bool CompareVector3(Vector3 a, Vector3 b) {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static float FlatSquareDistance(Vector3 a, Vector3 b) {
        float x = a.x - b.x, z = a.z - b.z;
        return x * x + z * z;
    }

    public static float FlatDistance(Vector3 a, Vector3 b) {
        return Mathf.Sqrt(FlatSquareDistance(a, b));
    }
}
