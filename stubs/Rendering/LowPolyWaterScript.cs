// Stand-in for the low-poly water asset's LowPolyWaterScript (LPWAsset, a store asset), written for this project: only what src/ calls.
using UnityEngine;

namespace LPWAsset
{
    // Stores its settings; Generate builds the flat water grid (sizeX by sizeZ cells of one unit,
    // centred on the object) into the object's MeshFilter, if it has one.
    public class LowPolyWaterScript : MonoBehaviour
    {
        public Material material;
        public Light sun;
        public bool enableReflection;
        public bool receiveShadows;
        public int sizeX = 100;
        public int sizeZ = 100;

        public bool generated { get; private set; }

        public void Generate()
        {
            generated = true;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null) return;
            int nx = sizeX + 1, nz = sizeZ + 1;
            var vertices = new Vector3[nx * nz];
            var normals = new Vector3[vertices.Length];
            var uv = new Vector2[vertices.Length];
            for (int z = 0; z < nz; z++)
                for (int x = 0; x < nx; x++)
                {
                    int i = z * nx + x;
                    vertices[i] = new Vector3(x - sizeX * 0.5f, 0f, z - sizeZ * 0.5f);
                    normals[i] = Vector3.up;
                    uv[i] = new Vector2(sizeX > 0 ? (float)x / sizeX : 0f, sizeZ > 0 ? (float)z / sizeZ : 0f);
                }
            var triangles = new int[sizeX * sizeZ * 6];
            for (int z = 0, t = 0; z < sizeZ; z++)
                for (int x = 0; x < sizeX; x++, t += 6)
                {
                    int i = z * nx + x;
                    triangles[t] = i;
                    triangles[t + 1] = i + nx;
                    triangles[t + 2] = i + 1;
                    triangles[t + 3] = i + 1;
                    triangles[t + 4] = i + nx;
                    triangles[t + 5] = i + nx + 1;
                }
            var mesh = new Mesh { name = "LowPolyWater" };
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.normals = normals;
            mesh.uv = uv;
            filter.sharedMesh = mesh;
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (renderer != null) renderer.sharedMaterial = material;
        }
    }
}
