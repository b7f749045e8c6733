// Stand-in for the engine's Physics queries, RaycastHit, Collision and ContactPoint (UnityEngine), written
// for this project: only what src/ calls. Queries are answered from the colliders' shapes; nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        internal const int AllLayers = -1;
        const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<KeyValuePair<int, int>> ignoredPairs = new HashSet<KeyValuePair<int, int>>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return RaycastFrom(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers, null, out hitInfo);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return RaycastFrom(ray.origin, ray.direction, maxDistance, layerMask, null, out hitInfo);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return RaycastFrom(origin, direction, maxDistance, layerMask, null, out hitInfo);
        }

        // The nearest hit among the live colliders on the mask (triggers included) that skip does not reject.
        internal static bool RaycastFrom(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Func<Collider, bool> skip, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            float length = direction.magnitude;
            if (length < 1e-12f || maxDistance < 0f) return false;
            Vector3 d = direction / length;
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in Colliders(layerMask))
            {
                if (skip != null && skip(c)) continue;
                if (!c.Raycast(origin, d, best, out Vector3 point, out Vector3 normal, out float distance)) continue;
                if (found && distance >= best) continue;
                found = true;
                best = distance;
                hitInfo = new RaycastHit(c, point, normal, distance);
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c => (c.ClosestPointTo(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            return Colliders(layerMask).Where(c => c.OverlapsBox(center, Shapes.Abs(halfExtents), orientation)).ToArray();
        }

        // Only recorded: nothing collides here, but the character controller honours the pairs.
        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            if (collider1 == null || collider2 == null) return;
            // Unity's IgnoreCollision takes a third argument that can clear a pair again; in this
            // stub pairs are only ever added.
            ignoredPairs.Add(Pair(collider1, collider2));
        }

        internal static bool IsIgnored(Collider a, Collider b) { return ignoredPairs.Contains(Pair(a, b)); }

        static KeyValuePair<int, int> Pair(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? new KeyValuePair<int, int>(x, y) : new KeyValuePair<int, int>(y, x);
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0);
        }
    }

    public struct RaycastHit
    {
        Collider hitCollider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            hitCollider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return hitCollider; } }
        public Rigidbody rigidbody { get { return hitCollider != null ? hitCollider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                if (hitCollider == null) return null;
                Rigidbody body = hitCollider.attachedRigidbody;
                return body != null ? body.transform : hitCollider.transform;
            }
        }
    }

    // Whoever plays the engine builds one to deliver OnCollisionEnter: thisCollider is the receiver's.
    public class Collision
    {
        public Collision(Collider thisCollider, Collider otherCollider)
        {
            collider = otherCollider;
            // A single contact carrying only the two colliders; Unity's contacts also give a
            // point, normal and separation for each touch.
            contacts = new[] { new ContactPoint(thisCollider, otherCollider) };
        }

        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
        public Transform transform
        {
            get
            {
                Rigidbody body = collider.attachedRigidbody;
                return body != null ? body.transform : collider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        public ContactPoint(Collider thisCollider, Collider otherCollider)
        {
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
        }

        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
    }

    // Geometry shared by the collider shapes.
    internal static class Shapes
    {
        internal static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

        // A unit normal that faces back along the ray.
        internal static Vector3 FacingNormal(Vector3 n, Vector3 rayDirection)
        {
            n = n.normalized;
            return Vector3.Dot(n, rayDirection) > 0f ? -n : n;
        }

        // Transpose(m) * v: carries a normal from local space to world space when m is world-to-local.
        internal static Vector3 TransposeMultiply(Matrix4x4 m, Vector3 v)
        {
            return new Vector3(m[0, 0] * v.x + m[1, 0] * v.y + m[2, 0] * v.z,
                m[0, 1] * v.x + m[1, 1] * v.y + m[2, 1] * v.z,
                m[0, 2] * v.x + m[1, 2] * v.y + m[2, 2] * v.z);
        }

        internal static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float lengthSq = ab.sqrMagnitude;
            if (lengthSq < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
        }

        // First entry of a ray (unit direction) into the capsule around segment ab; none when it starts inside.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = 0f;
            if ((ClosestPointOnSegment(o, a, b) - o).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
                float qa = baba - bard * bard;
                float qb = baba * Vector3.Dot(d, oa) - baoa * bard;
                float qc = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (qa > 1e-12f && h >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(h)) / qa;
                    float y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba) best = tc;
                }
            }
            foreach (Vector3 c in new[] { a, b })
            {
                Vector3 oc = o - c;
                float half = Vector3.Dot(oc, d), h = half * half - (Vector3.Dot(oc, oc) - r * r);
                if (h < 0f) continue;
                float ts = -half - (float)Math.Sqrt(h);
                if (ts >= 0f && ts < best) best = ts;
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            return true;
        }

        internal static Vector3 ClosestPointOnBounds(Bounds b, Vector3 p)
        {
            Vector3 min = b.min, max = b.max;
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        internal static bool Intersects(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        // The axis-aligned box around an oriented one.
        internal static Bounds BoxBounds(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Vector3 x = Abs(orientation * new Vector3(halfExtents.x, 0f, 0f));
            Vector3 y = Abs(orientation * new Vector3(0f, halfExtents.y, 0f));
            Vector3 z = Abs(orientation * new Vector3(0f, 0f, halfExtents.z));
            return new Bounds(center, (x + y + z) * 2f);
        }

        // Distance from segment ab to an oriented box (0 when they meet); the distance along the segment
        // is convex, so a ternary search finds its least value.
        internal static float SegmentBoxDistance(Vector3 a, Vector3 b, Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Quaternion toBox = Quaternion.Inverse(orientation);
            Vector3 la = toBox * (a - center), lb = toBox * (b - center);
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (PointBoxDistance(la + (lb - la) * m1, halfExtents) <= PointBoxDistance(la + (lb - la) * m2, halfExtents)) hi = m2;
                else lo = m1;
            }
            return PointBoxDistance(la + (lb - la) * ((lo + hi) * 0.5f), halfExtents);
        }

        static float PointBoxDistance(Vector3 p, Vector3 h)
        {
            var clamped = new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
            return (p - clamped).magnitude;
        }
    }
}
