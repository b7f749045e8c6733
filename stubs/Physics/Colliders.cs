// Stand-in for the engine's colliders and CharacterController (UnityEngine), written for this project:
// only what src/ calls. Each shape answers ray, closest-point and bounds questions in world space.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // A disabled collider or one on an inactive object has empty bounds, as in the engine.
        public Bounds bounds { get { return IsLive ? WorldBounds() : new Bounds(); } }

        internal bool IsLive { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }

        // Round shapes (sphere, capsule, character) are a segment swept by a radius.
        internal virtual bool GetSegment(out Vector3 a, out Vector3 b, out float radius)
        {
            a = b = transform.position;
            radius = 0f;
            return false;
        }

        internal virtual Bounds WorldBounds()
        {
            if (!GetSegment(out Vector3 a, out Vector3 b, out float r)) return new Bounds(a, Vector3.zero);
            var result = new Bounds(a, Vector3.one * (2f * r));
            result.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
            return result;
        }

        // The nearest entry point of the ray along its unit direction; a ray that starts inside misses.
        internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 point, out Vector3 normal, out float distance)
        {
            point = normal = Vector3.zero;
            distance = 0f;
            if (!GetSegment(out Vector3 a, out Vector3 b, out float r)) return false;
            if (!Shapes.RayCapsule(origin, direction, a, b, r, out distance) || distance > maxDistance) return false;
            point = origin + direction * distance;
            normal = (point - Shapes.ClosestPointOnSegment(point, a, b)).normalized;
            return true;
        }

        // The point of the shape nearest to p (p itself when inside); other shapes answer with their bounds.
        internal virtual Vector3 ClosestPointTo(Vector3 p)
        {
            if (!GetSegment(out Vector3 a, out Vector3 b, out float r)) return Shapes.ClosestPointOnBounds(WorldBounds(), p);
            Vector3 c = Shapes.ClosestPointOnSegment(p, a, b);
            Vector3 offset = p - c;
            return offset.magnitude <= r ? p : c + offset.normalized * r;
        }

        // Whether the shape meets the oriented box; other shapes compare bounding boxes.
        internal virtual bool OverlapsBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            if (!GetSegment(out Vector3 a, out Vector3 b, out float r))
                return Shapes.Intersects(Shapes.BoxBounds(center, halfExtents, orientation), WorldBounds());
            return Shapes.SegmentBoxDistance(a, b, center, halfExtents, orientation) <= r;
        }

        internal static float MaxAbs(float x, float y) { return Math.Max(Math.Abs(x), Math.Abs(y)); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool GetSegment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            a = b = transform.TransformPoint(center);
            r = radius * Math.Max(Math.Abs(s.z), MaxAbs(s.x, s.y));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool GetSegment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = direction == 0 ? Math.Abs(s.x) : direction == 2 ? Math.Abs(s.z) : Math.Abs(s.y);
            r = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z));
            float half = Math.Max(0f, height * along * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 worldAxis = transform.rotation * axis;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 h = size * 0.5f;
            var result = new Bounds(m.MultiplyPoint3x4(center - h), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(m.MultiplyPoint3x4(center + new Vector3((i & 1) != 0 ? -h.x : h.x, (i & 2) != 0 ? -h.y : h.y, (i & 4) != 0 ? -h.z : h.z)));
            return result;
        }

        // Slab test in the box's own space; the ray parameter stays the world distance.
        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 point, out Vector3 normal, out float distance)
        {
            point = normal = Vector3.zero;
            distance = 0f;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(origin), d = toLocal.MultiplyVector(direction);
            Vector3 min = center - Shapes.Abs(size) * 0.5f, max = center + Shapes.Abs(size) * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = Shapes.At(o, i), di = Shapes.At(d, i), lo = Shapes.At(min, i), hi = Shapes.At(max, i);
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > near) { near = t1; axis = i; }
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            if (axis < 0 || near < 0f || near > maxDistance) return false;
            distance = near;
            point = origin + direction * near;
            normal = Shapes.FacingNormal(new Vector3(toLocal[axis, 0], toLocal[axis, 1], toLocal[axis, 2]), direction);
            return true;
        }

        internal override Vector3 ClosestPointTo(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            Vector3 min = center - Shapes.Abs(size) * 0.5f, max = center + Shapes.Abs(size) * 0.5f;
            var clamped = new Vector3(Mathf.Clamp(l.x, min.x, max.x), Mathf.Clamp(l.y, min.y, max.y), Mathf.Clamp(l.z, min.z, max.z));
            return clamped == l ? p : transform.TransformPoint(clamped);
        }
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;
        bool meshAssigned;

        // Until one is assigned, the collider takes the mesh of the object's MeshFilter, as the engine
        // does when the component is added.
        public Mesh sharedMesh
        {
            get
            {
                if (!meshAssigned)
                {
                    meshAssigned = true;
                    mesh = GetComponent<MeshFilter>()?.sharedMesh;
                }
                return mesh;
            }
            set
            {
                meshAssigned = true;
                mesh = value;
            }
        }
        /// <summary>
        /// Only stored in this stub: rays still test each triangle from its front side and closest
        /// points come from the bounding box, while the engine treats a convex mesh collider as its
        /// convex hull.
        /// </summary>
        public bool convex { get; set; }

        internal override Bounds WorldBounds()
        {
            Vector3[] vertices = sharedMesh == null ? null : sharedMesh.vertices;
            if (vertices == null || vertices.Length == 0) return base.WorldBounds();
            Matrix4x4 m = transform.localToWorldMatrix;
            var result = new Bounds(m.MultiplyPoint3x4(vertices[0]), Vector3.zero);
            foreach (Vector3 v in vertices) result.Encapsulate(m.MultiplyPoint3x4(v));
            return result;
        }

        // Triangles are hit from their front side only (the engine's default), in the mesh's own space.
        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out Vector3 point, out Vector3 normal, out float distance)
        {
            point = normal = Vector3.zero;
            distance = 0f;
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            // A ray along a shared edge hits one of its two triangles.
            const float EdgeTolerance = 1e-5f;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(origin), d = toLocal.MultiplyVector(direction);
            float best = maxDistance;
            int hitTriangle = -1;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 v0 = v[tris[i]], e1 = v[tris[i + 1]] - v0, e2 = v[tris[i + 2]] - v0;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (det <= 1e-12f) continue;
                Vector3 s = o - v0;
                float u = Vector3.Dot(s, p) / det;
                if (u < -EdgeTolerance || u > 1f + EdgeTolerance) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) / det;
                if (w < -EdgeTolerance || u + w > 1f + EdgeTolerance) continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t < 0f || t > best) continue;
                best = t;
                hitTriangle = i;
            }
            if (hitTriangle < 0) return false;
            distance = best;
            point = origin + direction * best;
            Vector3 n = Vector3.Cross(v[tris[hitTriangle + 1]] - v[tris[hitTriangle]], v[tris[hitTriangle + 2]] - v[tris[hitTriangle]]);
            normal = Shapes.FacingNormal(Shapes.TransposeMultiply(toLocal, n), direction);
            return true;
        }
    }

    // The character capsule stands upright whatever the rotation; Move slides it and rests it on the
    // first surface below, which is what isGrounded reports.
    public class CharacterController : Collider
    {
        /// <summary>
        /// Fixed in this stub, while the engine's CharacterController exposes skinWidth as a
        /// settable property, 0.08 by default.
        /// </summary>
        const float SkinWidth = 0.08f;

        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override bool GetSegment(out Vector3 a, out Vector3 b, out float r)
        {
            GetSegmentAt(transform.position, out a, out b, out r);
            return true;
        }

        void GetSegmentAt(Vector3 position, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            r = radius * MaxAbs(s.x, s.z);
            float half = Math.Max(0f, height * Math.Abs(s.y) * 0.5f - r);
            Vector3 c = position + transform.rotation * Vector3.Scale(center, s);
            a = c - Vector3.up * half;
            b = c + Vector3.up * half;
        }

        /// <summary>
        /// Returns nothing here, where the engine returns CollisionFlags. This stub tests only one
        /// ray, cast down from the lower sphere's centre at the target, so walls, ceilings,
        /// slopeLimit and stepOffset never stop or lift the motion. The engine sweeps the whole
        /// capsule.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position, target = start + motion;
            GetSegmentAt(start, out Vector3 startBottom, out _, out float r);
            GetSegmentAt(target, out Vector3 bottom, out _, out _);
            float feet = bottom.y - r;
            var probe = new Vector3(bottom.x, Math.Max(startBottom.y, bottom.y), bottom.z);
            isGrounded = false;
            if (Physics.RaycastFrom(probe, Vector3.down, probe.y - feet + SkinWidth, Physics.AllLayers, IgnoresCollider, out RaycastHit hit))
            {
                if (hit.point.y > feet) target.y += hit.point.y - feet;
                isGrounded = true;
            }
            transform.position = target;
            velocity = Time.deltaTime > 0f ? (target - start) / Time.deltaTime : Vector3.zero;
        }

        // Triggers, the character's own colliders and pairs set apart with IgnoreCollision do not stop it.
        bool IgnoresCollider(Collider c)
        {
            if (c.isTrigger || Physics.IsIgnored(this, c)) return true;
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t == transform) return true;
            return false;
        }
    }
}
