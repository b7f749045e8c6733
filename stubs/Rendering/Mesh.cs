// Stand-in for the engine's Mesh and CombineInstance (UnityEngine), written for this project: only what src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's Mesh and CombineInstance by keeping vertex channels and submesh index
    /// lists in plain arrays, copied on the way in and out. The vertices setter resizes non-empty
    /// channels to the new count, while channel setters take only an empty array or one of vertex
    /// length. The bounds box is worked out lazily and kept until the vertices change.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    // Vertex data with one index list per submesh. Arrays go in and out as copies, as in the engine;
    // a per-vertex channel is either empty or as long as the vertex array.
    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector3[] normalArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        Vector2[] uv2Array = new Vector2[0];
        Vector2[] uv3Array = new Vector2[0];
        Vector2[] uv4Array = new Vector2[0];
        Color[] colorArray = new Color[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        Bounds cachedBounds;
        bool boundsValid;

        public Mesh() { }

        /// <summary>
        /// No index format is kept here, so any vertex count is accepted, unlike the engine, whose
        /// meshes default to 16-bit indices and then cannot address more than 65535 vertices.
        /// </summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                Vector3[] v = value ?? new Vector3[0];
                if (MaxIndex() >= v.Length)
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                vertexArray = (Vector3[])v.Clone();
                normalArray = Resize(normalArray, v.Length);
                uvArray = Resize(uvArray, v.Length);
                uv2Array = Resize(uv2Array, v.Length);
                uv3Array = Resize(uv3Array, v.Length);
                uv4Array = Resize(uv4Array, v.Length);
                colorArray = Resize(colorArray, v.Length);
                boundsValid = false;
            }
        }

        public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = Channel(value, normalArray, "normals"); } }
        public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = Channel(value, uvArray, "uv"); } }
        public Vector2[] uv2 { get { return (Vector2[])uv2Array.Clone(); } set { uv2Array = Channel(value, uv2Array, "uv2"); } }
        public Vector2[] uv3 { get { return (Vector2[])uv3Array.Clone(); } set { uv3Array = Channel(value, uv3Array, "uv3"); } }
        public Vector2[] uv4 { get { return (Vector2[])uv4Array.Clone(); } set { uv4Array = Channel(value, uv4Array, "uv4"); } }
        public Color[] colors { get { return (Color[])colorArray.Clone(); } set { colorArray = Channel(value, colorArray, "colors"); } }

        // All submeshes joined; setting it leaves a single submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                if (!ValidTriangles(value)) return;
                subMeshes = new List<int[]> { (int[])value.Clone() };
            }
        }

        public int subMeshCount { get { return subMeshes.Count; } }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return (int[])subMeshes[submesh].Clone();
        }

        // The box around the vertices, in the mesh's own space.
        public Bounds bounds
        {
            get
            {
                if (boundsValid) return cachedBounds;
                cachedBounds = new Bounds();
                if (vertexArray.Length > 0)
                {
                    cachedBounds = new Bounds(vertexArray[0], Vector3.zero);
                    foreach (Vector3 v in vertexArray) cachedBounds.Encapsulate(v);
                }
                boundsValid = true;
                return cachedBounds;
            }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            normalArray = new Vector3[0];
            uvArray = uv2Array = uv3Array = uv4Array = new Vector2[0];
            colorArray = new Color[0];
            subMeshes = new List<int[]> { new int[0] };
            boundsValid = false;
        }

        // Each vertex gets the normalized sum of the face normals of the triangles using it, weighted by area.
        public void RecalculateNormals()
        {
            var sum = new Vector3[vertexArray.Length];
            foreach (int[] tris in subMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = vertexArray[tris[i]], b = vertexArray[tris[i + 1]], c = vertexArray[tris[i + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    sum[tris[i]] += n;
                    sum[tris[i + 1]] += n;
                    sum[tris[i + 2]] += n;
                }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            normalArray = sum;
        }

        // One submesh holding every instance's chosen submesh, its vertices and normals moved by the
        // instance's matrix; a channel missing from some instances is padded with zeros.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var parts = new List<CombineInstance>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) Debug.LogError("Combine mesh instance is null.");
                else parts.Add(ci);
            }
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uv0 = new List<Vector2>();
            var uv1 = new List<Vector2>();
            var uv2s = new List<Vector2>();
            var uv3s = new List<Vector2>();
            var cols = new List<Color>();
            var tris = new List<int>();
            bool hasNormals = parts.Exists(p => p.mesh.normalArray.Length > 0);
            bool hasUv = parts.Exists(p => p.mesh.uvArray.Length > 0);
            bool hasUv2 = parts.Exists(p => p.mesh.uv2Array.Length > 0);
            bool hasUv3 = parts.Exists(p => p.mesh.uv3Array.Length > 0);
            bool hasUv4 = parts.Exists(p => p.mesh.uv4Array.Length > 0);
            bool hasColors = parts.Exists(p => p.mesh.colorArray.Length > 0);
            foreach (CombineInstance ci in parts)
            {
                Mesh m = ci.mesh;
                Matrix4x4 normalMatrix = ci.transform.inverse;
                int offset = verts.Count;
                for (int i = 0; i < m.vertexArray.Length; i++)
                {
                    verts.Add(ci.transform.MultiplyPoint3x4(m.vertexArray[i]));
                    if (hasNormals)
                    {
                        Vector3 n = m.normalArray.Length > 0 ? m.normalArray[i] : Vector3.zero;
                        norms.Add(new Vector3(
                            normalMatrix.m00 * n.x + normalMatrix.m10 * n.y + normalMatrix.m20 * n.z,
                            normalMatrix.m01 * n.x + normalMatrix.m11 * n.y + normalMatrix.m21 * n.z,
                            normalMatrix.m02 * n.x + normalMatrix.m12 * n.y + normalMatrix.m22 * n.z).normalized);
                    }
                    if (hasUv) uv0.Add(m.uvArray.Length > 0 ? m.uvArray[i] : Vector2.zero);
                    if (hasUv2) uv1.Add(m.uv2Array.Length > 0 ? m.uv2Array[i] : Vector2.zero);
                    if (hasUv3) uv2s.Add(m.uv3Array.Length > 0 ? m.uv3Array[i] : Vector2.zero);
                    if (hasUv4) uv3s.Add(m.uv4Array.Length > 0 ? m.uv4Array[i] : Vector2.zero);
                    if (hasColors) cols.Add(m.colorArray.Length > 0 ? m.colorArray[i] : default(Color));
                }
                if (ci.subMeshIndex >= 0 && ci.subMeshIndex < m.subMeshes.Count)
                    foreach (int t in m.subMeshes[ci.subMeshIndex]) tris.Add(t + offset);
                else Debug.LogError("Submesh index " + ci.subMeshIndex + " is invalid for mesh " + m.name + ".");
            }
            Clear();
            vertexArray = verts.ToArray();
            normalArray = norms.ToArray();
            uvArray = uv0.ToArray();
            uv2Array = uv1.ToArray();
            uv3Array = uv2s.ToArray();
            uv4Array = uv3s.ToArray();
            colorArray = cols.ToArray();
            subMeshes = new List<int[]> { tris.ToArray() };
        }

        internal void CopyFrom(Mesh other)
        {
            vertexArray = other.vertexArray;
            normalArray = other.normalArray;
            uvArray = other.uvArray;
            uv2Array = other.uv2Array;
            uv3Array = other.uv3Array;
            uv4Array = other.uv4Array;
            colorArray = other.colorArray;
            subMeshes = new List<int[]>(other.subMeshes);
            boundsValid = false;
        }

        int MaxIndex()
        {
            int max = -1;
            foreach (int[] s in subMeshes)
                foreach (int t in s) max = Math.Max(max, t);
            return max;
        }

        bool ValidTriangles(int[] value)
        {
            if (value == null || value.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int t in value)
                if (t < 0 || t >= vertexArray.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            return true;
        }

        T[] Channel<T>(T[] value, T[] old, string channel)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != vertexArray.Length)
            {
                Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return old;
            }
            return (T[])value.Clone();
        }

        static T[] Resize<T>(T[] channel, int length)
        {
            if (channel.Length == 0 || channel.Length == length) return channel;
            Array.Resize(ref channel, length);
            return channel;
        }
    }
}
