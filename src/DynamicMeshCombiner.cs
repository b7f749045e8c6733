/*
 * Merges many scene objects' meshes into fewer new objects under a given parent, one combined mesh
 * per material and per batch cut near 60000 vertices. CombineObjects runs four passes in order: it
 * drops multi-material objects, lists the distinct materials, groups objects by material, then
 * cuts each group into vertex batches while keeping a material list aligned one-to-one with the
 * batches. CombineObjectsComplex first turns multi-material objects into one object per submesh
 * through SplitSubmeshes and ExtractMesh, then passes the result to CombineObjects.
 * CombineMeshCollidersComplex batches MeshCollider meshes the same way, ignoring materials, into
 * collider-only objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class DynamicMeshCombiner
{

    public DynamicMeshCombiner() { }

    /// <summary>
    /// Sources without a MeshRenderer or MeshFilter, or with more than one material, end up in no
    /// batch, and the destroy and deactivate flags never touch them. Each returned object is one
    /// batch, named by its batch index. With no usable sources the result is an empty array.
    /// </summary>
    public static GameObject[] CombineObjects(GameObject[] sourceObjects, GameObject parent, bool destroySource, bool deactivateSource = false, bool deactivateRenderer = false, bool deactivateCollider = false, bool addCollider = false)
    {
        //Remove gameobjects with multiple materials
        for (int i = sourceObjects.Length - 1; i >= 0; --i)
        {
            // Null entries are skipped here and stay in the array; the grouping passes below skip
            // them too.
            if (sourceObjects[i] != null)
            {
                if (sourceObjects[i].GetComponent<MeshRenderer>() != null && sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterials.Length > 1)
                {
                    // The loop runs from the end, so removing index i shifts only entries already
                    // checked and none is skipped.
                    List<GameObject> tempList = sourceObjects.ToList();
                    tempList.RemoveAt(i);
                    sourceObjects = tempList.ToArray();
                }
            }
        }

        //Separate source objects by material
        List<Material> materials = new List<Material>();

        for (int i = 0; i < sourceObjects.Length; ++i)
        {
            if (sourceObjects[i] != null && sourceObjects[i].GetComponent<MeshRenderer>() != null)
            {
                // Materials are kept in first-seen order, and this order fixes the group order and
                // so the order of the returned batches.
                if (!materials.Contains(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterial))
                {
                    materials.Add(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterial);
                }
            }
        }

        //Generate grouped source objects
        List<GameObject[]> groupedObjects = new List<GameObject[]>();

        // Each material scans the whole source array, so grouping costs materials times sources;
        // matching objects keep their source order.
        for (int i = 0; i < materials.Count; ++i)
        {
            List<GameObject> tempList = new List<GameObject>();

            for (int j = 0; j < sourceObjects.Length; ++j)
            {
                if (sourceObjects[j] != null && sourceObjects[j].GetComponent<MeshRenderer>() != null)
                {
                    if (sourceObjects[j].GetComponent<MeshRenderer>().sharedMaterial == materials[i])
                    {
                        tempList.Add(sourceObjects[j]);
                    }
                }
            }

            groupedObjects.Add(tempList.ToArray());
        }

        //Separate grouped source objects at vertex limit
        List<MeshFilter[]> splittedMeshFilters = new List<MeshFilter[]>();

        // Vertex counts are summed per group to find batch boundaries; objects without a
        // MeshFilter are left out here.
        for (int i = 0; i < groupedObjects.Count; ++i)
        {
            int batchVertexCount = 0;
            List<MeshFilter> tempList = new List<MeshFilter>();

            for (int j = 0; j < groupedObjects[i].Length; ++j)
            {
                if (groupedObjects[i][j].GetComponent<MeshFilter>() != null)
                {
                    batchVertexCount += groupedObjects[i][j].GetComponent<MeshFilter>().sharedMesh.vertices.Length;

                    // Example: meshes of 40000 and 30000 vertices sum to 70000 after the second,
                    // so a batch holding only the first is closed and the count restarts at 30000.
                    // Closed batches stay under 60000 unless one mesh alone reaches it, below the
                    // 65535 vertices a new Mesh allows with its default 16-bit index format.
                    if (batchVertexCount >= 60000)
                    {
                        // The new batch's count starts with the mesh that crossed the limit.
                        batchVertexCount = groupedObjects[i][j].GetComponent<MeshFilter>().sharedMesh.vertices.Length;
                        splittedMeshFilters.Add(tempList.ToArray());

                        // Each split duplicates this group's material at the index of the batch
                        // just closed, so the material list stays one entry per batch in the same
                        // order.
                        materials.Insert(splittedMeshFilters.Count - 1, materials[splittedMeshFilters.Count - 1]);

                        tempList = new List<MeshFilter>();
                    }

                    tempList.Add(groupedObjects[i][j].GetComponent<MeshFilter>());
                }
            }

            // The last, possibly partial, batch of every group is closed here, so each group gives
            // at least one batch.
            splittedMeshFilters.Add(tempList.ToArray());
        }


        //Create combined objects
        List<GameObject> combinedObjects = new List<GameObject>();

        // Example: with materials A and B where A's group splits once, the insert turns [A, B]
        // into [A, A, B], so batches 0 and 1 get A and batch 2 gets B.
        for (int i = 0; i < splittedMeshFilters.Count; ++i)
        {
            CombineInstance[] combine = new CombineInstance[splittedMeshFilters[i].Length];
            bool hasCollider = false;

            for (int j = 0; j < splittedMeshFilters[i].Length; ++j)
            {
                CombineInstance tempCI = new CombineInstance();
                tempCI.mesh = splittedMeshFilters[i][j].sharedMesh;
                // Each mesh is placed in the space of its own hierarchy root. The new object below
                // sits at identity under parent, so the result lines up with the sources when
                // parent's space matches that root's.
                tempCI.transform = (splittedMeshFilters[i][j].transform.root.worldToLocalMatrix * splittedMeshFilters[i][j].transform.localToWorldMatrix);

                combine[j] = tempCI;

                // A batch gets a collider with addCollider when any of its sources has a
                // MeshCollider.
                if (!hasCollider)
                {
                    hasCollider = splittedMeshFilters[i][j].GetComponent<MeshCollider>();
                }

                if (destroySource)
                {
                    // Object.Destroy takes effect only at the end of the current frame, so this
                    // filter and its GameObject can still be used by the steps below and when
                    // building this batch.
                    Object.Destroy(splittedMeshFilters[i][j].gameObject);
                }

                if (deactivateSource)
                {
                    splittedMeshFilters[i][j].gameObject.SetActive(false);
                }

                if (deactivateRenderer)
                {
                    if (splittedMeshFilters[i][j].GetComponent<MeshRenderer>() != null)
                    {
                        splittedMeshFilters[i][j].GetComponent<MeshRenderer>().enabled = false;
                    }
                }

                if (deactivateCollider)
                {
                    if (splittedMeshFilters[i][j].GetComponent<Collider>() != null)
                    {
                        splittedMeshFilters[i][j].GetComponent<Collider>().enabled = false;
                    }
                }
            }

            GameObject tempGO = new GameObject("CombinedObject_" + i);
            tempGO.transform.SetParent(parent.transform);
            tempGO.transform.localScale = new Vector3(1, 1, 1);
            tempGO.transform.localPosition = new Vector3(0, 0, 0);
            tempGO.transform.localRotation = Quaternion.Euler(0, 0, 0);
            // CombineMeshes called with only the array merges all parts into one submesh and
            // applies each CombineInstance transform.
            tempGO.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            tempGO.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine);
            tempGO.AddComponent<MeshRenderer>().sharedMaterial = materials[i];

            if (addCollider)
            {
                if (hasCollider)
                {
                    // The collider mesh is combined separately from the same instances rather than
                    // sharing the render mesh.
                    tempGO.AddComponent<MeshCollider>().sharedMesh = new Mesh();
                    tempGO.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(combine);
                    tempGO.GetComponent<MeshCollider>().convex = true;
                    tempGO.GetComponent<MeshCollider>().convex = false;
                }
            }

            combinedObjects.Add(tempGO);
        }


        return combinedObjects.ToArray();
    }

    /// <summary>
    /// Batches every non-null source that has a MeshCollider, across all materials, and builds one
    /// collider-only object per batch; the sources are left unchanged. With no such source the
    /// single batch is empty, and one object with an empty collider mesh is still returned.
    /// </summary>
    public static GameObject[] CombineMeshCollidersComplex(GameObject[] sourceObjects, GameObject parent)
    {
        //Create combined objects
        List<GameObject> combinedObjects = new List<GameObject>();

        //Separate grouped source objects at vertex limit
        List<GameObject[]> splittedObjects = new List<GameObject[]>();
        int batchVertexCount = 0;
        List<GameObject> tempList = new List<GameObject>();

        for (int i = 0; i < sourceObjects.Length; ++i)
        {
            if (sourceObjects[i] != null && sourceObjects[i].GetComponent<MeshCollider>() != null)
            {
                batchVertexCount += sourceObjects[i].GetComponent<MeshCollider>().sharedMesh.vertices.Length;

                // Same 60000-vertex batching as CombineObjects. The counter restarts with the
                // crossing mesh, which starts the new batch.
                if (batchVertexCount >= 60000)
                {
                    splittedObjects.Add(tempList.ToArray());
                    batchVertexCount = sourceObjects[i].GetComponent<MeshCollider>().sharedMesh.vertices.Length;
                    tempList = new List<GameObject>();
                }

                tempList.Add(sourceObjects[i]);
            }
        }

        splittedObjects.Add(tempList.ToArray());

        for (int i = 0; i < splittedObjects.Count; ++i)
        {
            CombineInstance[] combine = new CombineInstance[splittedObjects[i].Length];

            for (int j = 0; j < splittedObjects[i].Length; ++j)
            {
                CombineInstance tempCI = new CombineInstance();
                tempCI.mesh = splittedObjects[i][j].GetComponent<MeshCollider>().sharedMesh;
                // Uses the same root-space placement as CombineObjects.
                tempCI.transform = (splittedObjects[i][j].transform.root.worldToLocalMatrix * splittedObjects[i][j].transform.localToWorldMatrix);

                combine[j] = tempCI;
            }

            GameObject tempGO = new GameObject("CombinedColliderObject_" + i);
            tempGO.transform.SetParent(parent.transform);
            tempGO.transform.localScale = new Vector3(1, 1, 1);
            tempGO.transform.localPosition = new Vector3(0, 0, 0);
            tempGO.transform.localRotation = Quaternion.Euler(0, 0, 0);
            tempGO.AddComponent<MeshCollider>().sharedMesh = new Mesh();
            tempGO.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(combine);
            tempGO.GetComponent<MeshCollider>().convex = true;
            tempGO.GetComponent<MeshCollider>().convex = false;

            combinedObjects.Add(tempGO);
        }

        return combinedObjects.ToArray();
    }

    /// <summary>
    /// First splits multi-material objects into one object per submesh, so they are merged too
    /// instead of dropped.
    /// </summary>
    public static GameObject[] CombineObjectsComplex(GameObject[] sourceObjects, GameObject parent, bool destroySource, bool deactivateSource, bool deactivateRenderer, bool deactivateCollider, bool addCollider)
    {
        List<GameObject> tempObjects = new List<GameObject>();

        for (int i = 0; i < sourceObjects.Length; ++i)
        {
            // Sources that are null or have no MeshRenderer are dropped here. The destroy and
            // deactivate flags later act on the split submesh objects, while SplitSubmeshes
            // destroys the multi-material original either way.
            if (sourceObjects[i] != null && sourceObjects[i].GetComponent<MeshRenderer>() != null)
            {
                if (sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterials.Length > 1)
                {
                    tempObjects.AddRange(SplitSubmeshes(sourceObjects[i]));
                }
                else
                {
                    tempObjects.Add(sourceObjects[i]);
                }
            }
        }

        return CombineObjects(tempObjects.ToArray(), parent, destroySource, deactivateSource, deactivateRenderer, deactivateCollider, addCollider);
    }

    /// <summary>
    /// Makes one child object per submesh, with matching material and local transform, then
    /// destroys the source. Returns no objects when there is no MeshFilter.
    /// </summary>
    private static GameObject[] SplitSubmeshes(GameObject source)
    {
        if (source.GetComponent<MeshFilter>() != null)
        {
            List<GameObject> splittedObjects = new List<GameObject>();

            for (int i = 0; i < source.GetComponent<MeshFilter>().sharedMesh.subMeshCount; ++i)
            {
                Mesh newMesh;
                Mesh sourceMesh = source.GetComponent<MeshFilter>().sharedMesh;
                // GetTriangles(i) gives submesh i's indices into the shared vertex arrays;
                // ExtractMesh copies only the vertices those indices use.
                newMesh = ExtractMesh(sourceMesh, sourceMesh.GetTriangles(i), i);

                GameObject tempObject = new GameObject("Submesh_" + i);
                tempObject.AddComponent<MeshFilter>().sharedMesh = newMesh;
                // Material i goes with submesh i, so the renderer needs at least as many shared
                // materials as the mesh has submeshes.
                tempObject.AddComponent<MeshRenderer>().sharedMaterial = source.GetComponent<MeshRenderer>().sharedMaterials[i];
                // SetParent keeps the world placement and may change the local values, so copying
                // the source's local scale, position and rotation afterwards gives the piece the
                // source's exact placement under the same parent.
                tempObject.transform.SetParent(source.transform.parent);
                tempObject.transform.localScale = source.transform.localScale;
                tempObject.transform.localPosition = source.transform.localPosition;
                tempObject.transform.localRotation = source.transform.localRotation;

                splittedObjects.Add(tempObject);
            }

            Object.Destroy(source.gameObject);

            return splittedObjects.ToArray();
        }
        else
        {
            return new GameObject[0];
        }
    }

    /// <summary>
    /// Builds a compact mesh from one submesh's triangle list: each old vertex index gets a new
    /// index in order of first use. Example: triangles [5, 2, 7, 2, 7, 9] give oldVertices [5, 2,
    /// 7, 9] and new triangles [0, 1, 2, 1, 2, 3]. The Contains and IndexOf lookups are linear, so
    /// time grows with the square of the index count.
    /// </summary>
    private static Mesh ExtractMesh(Mesh source, int[] subMeshTriangles, int subMeshIndex)
    {
        Mesh extractedMesh = new Mesh();

        List<int> oldVertices = new List<int>();
        List<Vector3> vertices = new List<Vector3>();
        List<Color> colors = new List<Color>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector2> uv0 = new List<Vector2>();
        List<Vector2> uv1 = new List<Vector2>();
        List<Vector2> uv2 = new List<Vector2>();
        List<Vector2> uv3 = new List<Vector2>();
        List<int> newTriangles = new List<int>();

        // Here oldVertices holds the old vertex indices already copied, so the position in that
        // list is the new index.
        extractedMesh.Clear();

        int oldVertex = 0;
        int newVertex = 0;
        int currentVertex = 0;

        for (int i = 0; i < subMeshTriangles.Length; ++i)
        {
            oldVertex = subMeshTriangles[i];

            if (!oldVertices.Contains(oldVertex))
            {
                newVertex = currentVertex;
                oldVertices.Add(oldVertex);
                // Unity's Mesh array properties such as vertices, colors, normals and uv return a
                // copy on each read, so every new vertex copies these whole arrays.
                vertices.Add(source.vertices[oldVertex]);
                // Colors and UV channels are copied only where the source array covers this index.
                // A channel the source lacks stays empty and is not assigned at the end.
                if (source.colors != null)
                {
                    if (source.colors.Length > oldVertex)
                    {
                        colors.Add(source.colors[oldVertex]);
                    }
                }
                // Normals are copied only when the source has them.
                if (source.normals.Length > oldVertex)
                {
                    normals.Add(source.normals[oldVertex]);
                }
                if (source.uv != null)
                {
                    if (source.uv.Length > oldVertex)
                    {
                        uv0.Add(source.uv[oldVertex]);
                    }
                }
                if (source.uv2 != null)
                {
                    if (source.uv2.Length > oldVertex)
                    {
                        uv1.Add(source.uv2[oldVertex]);
                    }
                }
                if (source.uv3 != null)
                {
                    if (source.uv3.Length > oldVertex)
                    {
                        uv2.Add(source.uv3[oldVertex]);
                    }
                }
                if (source.uv4 != null)
                {
                    if (source.uv4.Length > oldVertex)
                    {
                        uv3.Add(source.uv4[oldVertex]);
                    }
                }

                ++currentVertex;
            }
            else
            {
                newVertex = oldVertices.IndexOf(oldVertex);
            }

            newTriangles.Add(newVertex);
        }

        // Vertices are set before triangles, so every new index already refers to an existing
        // vertex when the triangles are assigned.
        extractedMesh.vertices = vertices.ToArray();
        extractedMesh.triangles = newTriangles.ToArray();
        extractedMesh.normals = normals.ToArray();
        if (uv0.Count > 0)
        {
            extractedMesh.uv = uv0.ToArray();
        }
        if (uv1.Count > 0)
        {
            extractedMesh.uv2 = uv1.ToArray();
        }
        if (uv2.Count > 0)
        {
            extractedMesh.uv3 = uv2.ToArray();
        }
        if (uv3.Count > 0)
        {
            extractedMesh.uv4 = uv3.ToArray();
        }
        if (colors.Count > 0)
        {
            extractedMesh.colors = colors.ToArray();
        }

        return extractedMesh;
    }
}
