/*
 * Holds mesh geometry in plain lists so it can be serialized and edited, converting to a Unity
 * Mesh with ToMesh and back with fromMesh; SubMeshData keeps only a triangle index list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[System.Serializable]
public class MeshData
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<int> triangles = new List<int>();
    public List<Vector3> normals = new List<Vector3>();
    public List<Vector2> uv = new List<Vector2>();

    public Mesh ToMesh()
    {
        // The object initializer assigns in the listed order, so the vertices exist before the
        // triangles index into them.
        return new Mesh
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray(),
            normals = normals.ToArray(),
            uv = uv.ToArray()
        };
    }

    public static MeshData fromMesh(Mesh mesh)
    {
        return new MeshData()
        {
            vertices = mesh.vertices.ToList(),
            triangles = mesh.triangles.ToList(),
            normals = mesh.normals.ToList(),
            uv = mesh.uv.ToList()
        };
    }
}

public class SubMeshData
{
    public List<int> triangles = new List<int>();
}
