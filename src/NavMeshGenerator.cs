/*
 * Builds a NavMesh at runtime from colliders under the object tagged TerrainPlane plus every
 * WalkableObject in the scene, then adds the result to the active navigation data. The agent and
 * NavMesh fields are copied into the build settings. Terrain colliders on calculationLayer become
 * walkable sources. Each WalkableObject with a mesh or box collider is added as walkable or not
 * walkable according to its flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class NavMeshGenerator : MonoBehaviour
{
    [Header("Agent Settings")]
    public float agentHeight;
    public float agentRadius;
    public float agentClimb;
    public float agentSlope;

    [Header("NavMesh Settings")]
    public bool overrideTileSize;
    public int tileSize;
    public bool overrideVoxelSize;
    public float voxelSize;


    [Header("Layer Settings")]
    public LayerMask calculationLayer;
    public string[] notWalkableLayerNames;

    public void GenerateNavMesh() {
        NavMeshBuildSettings settings = new NavMeshBuildSettings {
            agentClimb = this.agentClimb,
            agentHeight = this.agentHeight,
            agentRadius = this.agentRadius,
            agentSlope = this.agentSlope,
            overrideTileSize = this.overrideTileSize,
            tileSize = this.tileSize,
            overrideVoxelSize = this.overrideVoxelSize,
            voxelSize = this.voxelSize
        };

        GameObject terrainPlane = GameObject.FindWithTag("TerrainPlane");

        List<NavMeshBuildMarkup> markups = new List<NavMeshBuildMarkup>();
        List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();

        // Markups stay empty, so every collected collider gets the default area 0.
        NavMeshBuilder.CollectSources(terrainPlane.transform, calculationLayer, NavMeshCollectGeometry.PhysicsColliders, 0, markups, sources);


        foreach (WalkableObject walkableObject in Object.FindObjectsOfType<WalkableObject>())
        {
            NavMeshBuildSource source = new NavMeshBuildSource();
            // Area 0 is Unity's built-in Walkable area and 1 its Not Walkable area.
            source.area = walkableObject.walkable==true?0:1;

            Collider collider = walkableObject.GetComponent<Collider>();
            // The exact type is compared, so only MeshCollider and BoxCollider themselves are
            // used; any other collider type, subclasses included, is skipped by the continue.
            if(collider.GetType()==typeof(MeshCollider))
            {
                source.shape = NavMeshBuildSourceShape.Mesh;
                source.sourceObject = ((MeshCollider)collider).sharedMesh;
            }
            else if (collider.GetType() == typeof(BoxCollider))
            {
                source.shape = NavMeshBuildSourceShape.Box;
                source.size = ((BoxCollider)collider).size;
            }
            else
            {
                continue;
            }
            source.transform = walkableObject.transform.localToWorldMatrix;

            sources.Add(source);
        }
        

        // The bounds are relative to the terrain plane's position and rotation and reach 500 units
        // each way in x and z and 50 in y; geometry outside them is not built.
        NavMesh.AddNavMeshData(NavMeshBuilder.BuildNavMeshData(settings, sources, new Bounds(new Vector3(0, 0, 0), new Vector3(1000, 100, 1000)), terrainPlane.transform.position, terrainPlane.transform.rotation));
    }

    /// <summary>
    /// ContextMenu lets the rebuild be started from the component's menu in the Inspector.
    /// </summary>
    [ContextMenu("UpdateNavMesh")]
    public void UpdateNavMesh() {
        GenerateNavMesh();
    }
}
