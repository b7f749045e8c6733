/*
 * Merges many meshes into combined meshes grouped by material. Each vertex is scaled, rotated and
 * moved into a shared space before it is stored. A mesh given more than one material is split per
 * submesh by ExtractMesh, and each piece is added again as a single-material mesh. Each chunk is
 * kept below 65000 vertices, and a mesh that does not fit starts a new chunk. Result turns the
 * chunks into GameObjects only when it is read.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DynamicMeshBuilder
{
    private List<MeshChunk> chunks = new List<MeshChunk>();

    /// <summary>
    /// Every read creates a fresh set of GameObjects and meshes, so reading it twice duplicates the
    /// output.
    /// </summary>
    public List<GameObject> Result
    {
        get
        {
            List<GameObject> output = new List<GameObject>();

            for (int i = 0; i < chunks.Count; i++)
            {
                GameObject obj = new GameObject("CombinedMesh_" + i);
                obj.AddComponent<MeshFilter>().sharedMesh = chunks[i].data.ToMesh();
                obj.AddComponent<MeshRenderer>().sharedMaterial = chunks[i].material;

                // Recalculating replaces the normals that were copied from the source meshes.
                obj.GetComponent<MeshFilter>().sharedMesh.RecalculateNormals();
                output.Add(obj);
            }

            return output;
        }
    }

    /// <summary>
    /// Every vertex is scaled first, then rotated, then moved. For example, vertex (1,0,0) with
    /// scale (2,1,1) and rotation (0,90,0) becomes (2,0,0), then (0,0,-2), and then has position
    /// added. Normals are appended without being rotated.
    /// </summary>
    public void AddMesh(Vector3 position, Mesh mesh, Material[] materials, Vector3 scale, Vector3 rotation)
    {
        // Material i is paired with submesh i, so the materials array must have at least as many
        // entries as the mesh has submeshes.
        if (materials.Length > 1)
        {
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                Mesh splitMesh;
                splitMesh = ExtractMesh(mesh, mesh.GetTriangles(i), i);
                AddMesh(position, splitMesh, new Material[] { materials[i] }, scale, rotation);
                // The chunk holds copies of its data, so the extracted mesh is no longer needed.
                Object.Destroy(splitMesh);
            }

            return;
        }

        int index = FindChunkIndex(mesh.vertices.Length, materials[0]);
        Vector3[] verts = mesh.vertices;
        int[] tris = mesh.triangles;

        //Scale and Center mesh
        Quaternion quat = Quaternion.Euler(rotation);
        for (int t = 0; t < mesh.vertices.Length; t++)
        {
            verts[t] = new Vector3(verts[t].x * scale.x, verts[t].y * scale.y, verts[t].z * scale.z);
            verts[t] = quat * verts[t];

            verts[t] += position;
        }

        if (index == -1)
        {
            MeshData data = new MeshData();
            data.vertices = verts.ToList();
            data.triangles = tris.ToList();
            data.normals = mesh.normals.ToList();
            // A mesh without UVs gets zero UVs, so the chunk's UVs stay one per vertex.
            data.uv = (mesh.uv.Length > 0 ? mesh.uv : new Vector2[verts.Length]).ToList();

            chunks.Add(new MeshChunk(data, materials[0]));
        }
        else
        {
            // New triangle indices are shifted past the chunk's existing vertices. For example,
            // with 100 vertices already present, index 0 becomes 100.
            int vertexOffset = chunks[index].data.vertices.Count;
            for (int t = 0; t < mesh.triangles.Length; t++)
            {
                tris[t] += vertexOffset;
            }

            chunks[index].data.vertices.AddRange(verts);
            chunks[index].data.triangles.AddRange(tris);
            chunks[index].data.normals.AddRange(mesh.normals);
            chunks[index].data.uv.AddRange(mesh.uv.Length > 0 ? mesh.uv : new Vector2[verts.Length]);
        }
    }

    /// <summary>
    /// Returns the first chunk with the same material reference that can still take vertexCount
    /// more vertices without passing 65000, or -1 if none can.
    /// </summary>
    private int FindChunkIndex(int vertexCount, Material material)
    {
        for (int i = 0; i < chunks.Count; i++)
        {
            if (chunks[i].material == material && chunks[i].data.vertices.Count + vertexCount <= 65000)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Builds a standalone mesh from one submesh's triangles by renumbering the vertices in the
    /// order they are first used. For example, triangles [5,7,5] become vertices [v5,v7] and
    /// triangles [0,1,0]. The Contains and IndexOf calls each scan the list, so the cost grows with
    /// the square of the index count.
    /// </summary>
    private Mesh ExtractMesh(Mesh source, int[] subMeshTriangles, int subMeshIndex)
    {
        Mesh target = new Mesh();

        List<int> newTriangles = new List<int>();
        List<Vector3> newVertices = new List<Vector3>();
        List<Color> newColors = new List<Color>();
        List<Vector3> newNormals = new List<Vector3>();
        List<Vector2> newUvs = new List<Vector2>();

        List<int> indices = new List<int>();

        target.Clear();

        int vertexIndex = 0;
        int newIndex = 0;
        int index = 0;
        for (int i = 0; i < subMeshTriangles.Length; i++)
        {
            vertexIndex = subMeshTriangles[i];
            if (!indices.Contains(vertexIndex))
            {
                index = newIndex;
                indices.Add(vertexIndex);
                newVertices.Add(source.vertices[vertexIndex]);
                // Colors, normals and UVs are copied only when the source has them; if only some
                // vertices had them the lists would end up shorter than the vertex list.
                if (source.colors != null && source.colors.Length > vertexIndex)
                {
                    newColors.Add(source.colors[vertexIndex]);
                }
                if (source.normals.Length > vertexIndex)
                {
                    newNormals.Add(source.normals[vertexIndex]);
                }
                if (source.uv != null && source.uv.Length > vertexIndex)
                {
                    newUvs.Add(source.uv[vertexIndex]);
                }

                newIndex++;
            }
            else
            {
                index = indices.IndexOf(vertexIndex);
            }

            newTriangles.Add(index);
        }
        target.vertices = newVertices.ToArray();
        target.triangles = newTriangles.ToArray();
        // UVs and colors are set only when some were found, which leaves the mesh's own defaults
        // otherwise.
        target.normals = newNormals.ToArray();

        if (newUvs.Count > 0)
        {
            target.uv = newUvs.ToArray();
        }

        if (newColors.Count > 0)
        {
            target.colors = newColors.ToArray();
        }
        return target;
    }

    /// <summary>
    /// Pairs the accumulated geometry with the one material it is drawn with. FindChunkIndex
    /// compares materials by reference.
    /// </summary>
    private class MeshChunk
    {
        public MeshData data;
        public Material material;

        public MeshChunk(MeshData data, Material material)
        {
            this.data = data;
            this.material = material;
        }
    }
}
