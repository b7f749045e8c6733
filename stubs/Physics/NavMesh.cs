// Stand-in for the engine's navigation (UnityEngine.AI), written for this project: only what src/ calls.
// Building a navmesh only records what was asked for; an agent walks straight to its destination.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 target;
        bool pathSet;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float baseOffset { get; set; }
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public Vector3 velocity { get; set; }
        /// <summary>
        /// True whenever the agent is active and enabled, wherever it stands; Unity's agent counts
        /// as on the NavMesh only once it is placed on a baked surface.
        /// </summary>
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        /// <summary>
        /// Straight-line distance to the stored target; Unity measures the remaining distance along
        /// the path it computed.
        /// </summary>
        public float remainingDistance { get { return pathSet ? Vector3.Distance(SurfacePosition, target) : 0f; } }

        public Vector3 destination
        {
            get { return pathSet ? target : SurfacePosition; }
            set { SetDestination(value); }
        }

        // Where the agent stands: the transform sits baseOffset above it.
        Vector3 SurfacePosition { get { return transform.position - Vector3.up * baseOffset; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            // No path is computed: the target is stored as given even where no surface lies,
            // whereas Unity plans a route over the NavMesh.
            this.target = target;
            pathSet = true;
            return true;
        }

        public void ResetPath()
        {
            pathSet = false;
            velocity = Vector3.zero;
        }

        // Called by the engine each frame while enabled: a straight step toward the destination.
        void Update()
        {
            float dt = Time.deltaTime;
            Vector3 toTarget = target - SurfacePosition;
            float distance = toTarget.magnitude;
            if (!pathSet || isStopped || dt <= 0f || distance <= stoppingDistance || distance < 1e-5f)
            {
                velocity = Vector3.zero;
                return;
            }
            // The agent moves at full speed along a straight line, with no acceleration, path
            // corners or avoidance, unlike Unity's agent.
            Vector3 step = toTarget * (Math.Min(speed * dt, distance - stoppingDistance) / distance);
            transform.position += step;
            velocity = step / dt;
            var flat = new Vector3(step.x, 0f, step.z);
            if (updateRotation && flat.sqrMagnitude > 1e-10f)
            {
                Quaternion now = transform.rotation, wanted = Quaternion.LookRotation(flat);
                float angle = 2f * (float)Math.Acos(Math.Min(1f, Math.Abs(Quaternion.Dot(now, wanted)))) * 57.29578f;
                float maxTurn = angularSpeed * dt;
                transform.rotation = angle <= maxTurn ? wanted : Quaternion.Slerp(now, wanted, maxTurn / angle);
            }
        }
    }

    /// <summary>
    /// Does nothing in this stub; Unity's obstacle takes part in agent avoidance and can carve
    /// holes in the NavMesh.
    /// </summary>
    public class NavMeshObstacle : Behaviour { }

    public enum NavMeshBuildSourceShape { Mesh = 0, Terrain = 1, Box = 2, Sphere = 3, Capsule = 4, ModifierBox = 5 }

    public enum NavMeshCollectGeometry { RenderMeshes = 0, PhysicsColliders = 1 }

    public struct NavMeshBuildMarkup { }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
        public bool overrideTileSize { get; set; }
        public int tileSize { get; set; }
    }

    // What was built: the settings, the sources and the box they were built in.
    public sealed class NavMeshData : Object
    {
        internal NavMeshBuildSettings settings;
        internal List<NavMeshBuildSource> sources;
        internal Bounds sourceBounds;
        internal Vector3 position;
        internal Quaternion rotation;
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshData data;
    }

    public static class NavMesh
    {
        internal static readonly List<NavMeshData> added = new List<NavMeshData>();

        public const int AllAreas = -1;

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            // The data is only listed for SamplePosition to read; no surface is built or linked as
            // in Unity.
            added.Add(navMeshData);
            return new NavMeshDataInstance { data = navMeshData };
        }

        // The nearest point of a built box or mesh (its bounds) source of an area in the mask, within
        // maxDistance; area 1 (Not Walkable) sources cut the surface where they stand.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = float.PositiveInfinity };
            var sources = new List<NavMeshBuildSource>();
            foreach (NavMeshData data in added) sources.AddRange(data.sources);
            foreach (NavMeshBuildSource s in sources)
            {
                // Unity samples the baked triangles; here only Box sources and Mesh sources (by
                // their bounds) are tried, so sphere, capsule and terrain sources never match, and
                // the agent size from the build settings plays no part.
                if (s.area == 1 || (areaMask & (1 << s.area)) == 0 || !LocalBox(s, out Bounds box)) continue;
                Vector3 local = s.transform.inverse.MultiplyPoint(sourcePosition);
                var closest = new Vector3(Mathf.Clamp(local.x, box.min.x, box.max.x), Mathf.Clamp(local.y, box.min.y, box.max.y), Mathf.Clamp(local.z, box.min.z, box.max.z));
                Vector3 point = s.transform.MultiplyPoint(closest);
                float distance = Vector3.Distance(point, sourcePosition);
                if (distance > maxDistance || distance >= hit.distance) continue;
                if (sources.Exists(cut => cut.area == 1 && LocalBox(cut, out Bounds b) && Inside(b, cut.transform.inverse.MultiplyPoint(point)))) continue;
                hit = new NavMeshHit { position = point, distance = distance, hit = true, mask = 1 << s.area };
            }
            return hit.hit;
        }

        static bool LocalBox(NavMeshBuildSource s, out Bounds box)
        {
            box = s.shape == NavMeshBuildSourceShape.Box ? new Bounds(Vector3.zero, s.size) : s.sourceObject is Mesh m ? m.bounds : new Bounds();
            return s.shape == NavMeshBuildSourceShape.Box || s.sourceObject is Mesh;
        }

        static bool Inside(Bounds b, Vector3 p)
        {
            const float e = 1e-4f;
            return p.x >= b.min.x - e && p.y >= b.min.y - e && p.z >= b.min.z - e && p.x <= b.max.x + e && p.y <= b.max.y + e && p.z <= b.max.z + e;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
        public int mask { get; set; }
    }

    public static class NavMeshBuilder
    {
        // Sources from the live colliders (or mesh filters) under root whose layer is in the mask.
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            // The markups argument is ignored here; Unity uses markups to override areas or leave
            // objects out of the collected sources.
            results.Clear();
            if (geometry == NavMeshCollectGeometry.RenderMeshes)
            {
                foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>())
                    if (filter.sharedMesh != null && InMask(filter, includedLayerMask))
                        results.Add(Source(filter, NavMeshBuildSourceShape.Mesh, filter.sharedMesh, Vector3.zero, defaultArea, Matrix4x4.identity));
                return;
            }
            foreach (Collider c in root.GetComponentsInChildren<Collider>())
            {
                if (!c.IsLive || !InMask(c, includedLayerMask)) continue;
                if (c is MeshCollider mesh && mesh.sharedMesh != null)
                    results.Add(Source(c, NavMeshBuildSourceShape.Mesh, mesh.sharedMesh, Vector3.zero, defaultArea, Matrix4x4.identity));
                else if (c is BoxCollider box)
                    results.Add(Source(c, NavMeshBuildSourceShape.Box, null, box.size, defaultArea, Offset(box.center, Quaternion.identity)));
                else if (c is SphereCollider sphere)
                    results.Add(Source(c, NavMeshBuildSourceShape.Sphere, null, Vector3.one * (2f * sphere.radius), defaultArea, Offset(sphere.center, Quaternion.identity)));
                else if (c is CapsuleCollider capsule)
                {
                    Vector3 axis = capsule.direction == 0 ? Vector3.right : capsule.direction == 2 ? Vector3.forward : Vector3.up;
                    var size = new Vector3(2f * capsule.radius, capsule.height, 2f * capsule.radius);
                    results.Add(Source(c, NavMeshBuildSourceShape.Capsule, null, size, defaultArea, Offset(capsule.center, Quaternion.FromToRotation(Vector3.up, axis))));
                }
            }
        }

        static bool InMask(Component c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

        static Matrix4x4 Offset(Vector3 center, Quaternion rotation) { return Matrix4x4.TRS(center, rotation, Vector3.one); }

        static NavMeshBuildSource Source(Component c, NavMeshBuildSourceShape shape, Object sourceObject, Vector3 size, int area, Matrix4x4 local)
        {
            return new NavMeshBuildSource
            {
                shape = shape,
                sourceObject = sourceObject,
                size = size,
                area = area,
                transform = c.transform.localToWorldMatrix * local
            };
        }

        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            // Nothing is voxelized or baked as in Unity: the settings, bounds and pose are stored
            // as given and the source list is copied.
            return new NavMeshData
            {
                settings = buildSettings,
                sources = new List<NavMeshBuildSource>(sources),
                sourceBounds = localBounds,
                position = position,
                rotation = rotation
            };
        }
    }
}
