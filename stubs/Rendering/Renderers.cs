// Stand-in for the engine's Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, LineRenderer and ParticleSystemRenderer (UnityEngine), written for this project: only what src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LineAlignment { View, TransformZ }

    // Stores its materials; nothing is drawn. bounds is the world-space box of what it would draw.
    public class Renderer : Component
    {
        Material[] materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set
            {
                if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                materials = value == null ? new Material[0] : (Material[])value.Clone();
            }
        }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // The world box around a box given in the space of matrix m.
        internal static Bounds WorldBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 e = local.extents;
            var extents = new Vector3(
                Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(local.center), extents * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? base.bounds : WorldBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }
    }

    // No skinning is done: the mesh is taken in its bind pose, in the renderer's own space.
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        List<float> blendShapeWeights = new List<float>();

        public override Bounds bounds
        {
            get { return sharedMesh == null ? base.bounds : WorldBounds(sharedMesh.bounds, transform.localToWorldMatrix); }
        }

        public float GetBlendShapeWeight(int index) { return index >= 0 && index < blendShapeWeights.Count ? blendShapeWeights[index] : 0f; }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            while (blendShapeWeights.Count <= index) blendShapeWeights.Add(0f);
            blendShapeWeights[index] = value;
        }

        // Copies the current shape (here the unskinned mesh) into the given mesh.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null) mesh.Clear();
            else mesh.CopyFrom(sharedMesh);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] Mesh ownMesh;

        // The first read makes this filter its own copy of the shared mesh, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh();
                if (!ReferenceEquals(sharedMesh, ownMesh))
                {
                    string meshName = sharedMesh.name;
                    ownMesh = Instantiate(sharedMesh);
                    ownMesh.name = meshName + " Instance";
                    sharedMesh = ownMesh;
                }
                return ownMesh;
            }
            set { sharedMesh = ownMesh = value; }
        }
    }

    // Stores the line; bounds is the box around its points.
    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, Vector3.forward };

        public float startWidth = 1f;
        public float endWidth = 1f;
        public bool useWorldSpace = true;
        public bool loop;
        public LineAlignment alignment = LineAlignment.View;
        public Gradient colorGradient = new Gradient();

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }

        public void SetPositions(Vector3[] newPositions)
        {
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }

        public override Bounds bounds
        {
            get
            {
                if (positions.Length == 0) return base.bounds;
                Matrix4x4 m = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(positions[0]), Vector3.zero);
                foreach (Vector3 p in positions) b.Encapsulate(m.MultiplyPoint3x4(p));
                return b;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
