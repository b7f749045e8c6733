/*
 * Compares a mesh terrain's current vertex heights with two stored height arrays, reports the
 * changed vertices and can write stored or supplied heights back into the mesh. Start fills each
 * array from the shared mesh's vertex y values only if a setter has not already supplied it. It
 * also shows or hides environment-layer children and places spawn points along opposite edges by
 * raycasting down onto the terrain plane.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomTerrain : MonoBehaviour
{
    private float[] originalHeights;
    private float[] rootHeights;

    private void Start()
    {
        // The null checks let arrays passed to SetOriginalHeights or SetRootHeights before Start
        // survive instead of being overwritten.
        if(this.originalHeights == null)
        {
            Vector3[] vertices = this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
            originalHeights = new float[vertices.Length];
            for(int i = 0; i < vertices.Length; i++)
            {
                originalHeights[i] = vertices[i].y;
            }
        }
        
        if (this.rootHeights == null)
        {
            Vector3[] vertices = this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
            rootHeights = new float[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                rootHeights[i] = vertices[i].y;
            }
        }
    }

    public void SetOriginalHeights(float[] heights)
    {
        originalHeights = heights;
    }

    public void SetRootHeights(float[] heights)
    {
        rootHeights = heights;
    }

    public CustomBattleData.CustomTerrainData.HeightmapPoint[] GetModifiedPoints()
    {
        List<CustomBattleData.CustomTerrainData.HeightmapPoint> result = new List<CustomBattleData.CustomTerrainData.HeightmapPoint>();
        Vector3[] vertices = this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
        for(int i = 0; i < vertices.Length; i++)
        {
            // Indexes rootHeights by vertex index, so it must hold at least as many entries as the
            // mesh has vertices.
            if(rootHeights[i] != vertices[i].y)
            {
                // Each point records the vertex index and its current height, not the stored one.
                result.Add(new CustomBattleData.CustomTerrainData.HeightmapPoint(i, vertices[i].y));
            }
        }

        return result.ToArray();
    }

    public void RevertToOriginal()
    {
        Vector3[] vertices = this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            // Only y is replaced; x and z keep their current mesh values.
            vertices[i].y = originalHeights[i];
        }
        // The edited array is assigned back to the mesh because changing the fetched array alone
        // does not update the mesh.
        this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices = vertices;
    }

    /// <summary>
    /// The parameter hides the field, so this overload uses the heights passed in and leaves the
    /// stored arrays untouched.
    /// </summary>
    public void RevertToOriginal(float[] originalHeights)
    {
        Vector3[] vertices = this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i].y = originalHeights[i];
        }
        this.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices = vertices;
    }

    public void HideChildren()
    {
        for(int i = 0; i < this.gameObject.transform.childCount; i++)
        {
            if(this.gameObject.transform.GetChild(i).gameObject.layer == LayerMask.NameToLayer("EnvironmentObjects"))
            {
                this.gameObject.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    public void ShowChildren()
    {
        for (int i = 0; i < this.gameObject.transform.childCount; i++)
        {
            if (this.gameObject.transform.GetChild(i).gameObject.layer == LayerMask.NameToLayer("EnvironmentObjects"))
            {
                this.gameObject.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    public Vector3[] GetSpawnPoints(int amount, Unit.UnitType type)
    {
        Bounds bounds = this.gameObject.GetComponent<Collider>().bounds;

        Vector3[] result = new Vector3[amount];

        for(int i  = 0; i < amount; i++)
        {
            // Rays start at y 100 and travel 300 down, so terrain between y 100 and -200 is found.
            Vector3 pos = new Vector3(0, 100, 0);

            if(type == Unit.UnitType.Blue)
            {
                pos.x = 3;
                // Positions use only the bounds size, not its position; with size.z 60 and amount
                // 4 the step is 10, giving z values 7, 17, 27 and 37.
                pos.z = 7 + ((bounds.size.z / (amount + 2)) * i);
            }
            else if(type == Unit.UnitType.Red)
            {
                pos.x = bounds.size.x - 3;
                pos.z = 7 + ((bounds.size.z / (amount + 2)) * i);
            }

            RaycastHit hit;
            if(Physics.Raycast(pos, Vector3.down, out hit, 300, LayerMask.GetMask("TerrainPlane")))
            {
                pos.y = hit.point.y;
            }
            else
            {
                // Without a hit the point drops to height zero.
                pos.y = 0;
            }

            result[i] = pos;
        }
        return result;
    }
}
