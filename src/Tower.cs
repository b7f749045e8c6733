/*
 * A breakable structure built from separate parts and driven by the required HealthComponent.
 * Start subscribes DestroyTower to its onKill event and, when combineObjects is set, merges the
 * parts through DynamicMeshCombiner while caching each part's Renderer by index. PrepareUnitsOnTop
 * and DestroyUnitsOnTop run the same box overlap over each placement collider: the first lengthens
 * the reach of units found there, the second turns them into ragdolls. DestroyTower turns the
 * parts into falling debris with delayed removal, then clears the units and the placement
 * colliders.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(HealthComponent))]
public class Tower : MonoBehaviour {

    public bool combineObjects;
    public GameObject[] parts;
    public Collider[] placementColliders;
    /// <summary>
    /// Read at the same index as placementColliders, so it needs at least as many entries.
    /// </summary>
    public float[] placementCollidersHeight;
    HealthComponent hc;
    List<Renderer> partRenderer = new List<Renderer>();
    GameObject[] combinedObjects;
    bool isDestroyed = false;

	// Use this for initialization
	void Start () {
        hc = gameObject.GetComponent<HealthComponent>();
        if(hc != null) {
            hc.onKill += DestroyTower;
        }
        if (combineObjects) {
            combinedObjects = DynamicMeshCombiner.CombineObjects(parts, gameObject, false, false, true, false, false);
            for(int i = 0;i < parts.Length;i++) {
                partRenderer.Add(parts[i].GetComponent<Renderer>());
            }
        }
    }

    public void PrepareUnitsOnTop()
    {
        Modern_AI unitAI = null;
        for (int i = 0; i < placementColliders.Length;i++) {
            if (placementColliders[i].GetType() == typeof(BoxCollider)) {
                // The box matches the collider in world space, lifted 0.1 up, with half extents of
                // size times lossy scale, halved. Example: size (4, 1, 4) at scale (2, 1, 2) gives
                // (4, 0.5, 4). Only the Character_MovementCollider layer is searched.
                Collider[] cols = Physics.OverlapBox(placementColliders[i].transform.TransformPoint(((BoxCollider)placementColliders[i]).center) + Vector3.up * 0.1f, Vector3.Scale(((BoxCollider)placementColliders[i]).size, placementColliders[i].transform.lossyScale) * 0.5f, placementColliders[i].transform.rotation, LayerMask.GetMask("Character_MovementCollider"));
                for (int j = 0; j < cols.Length; j++) {
                    unitAI = cols[j].GetComponent<Modern_AI>();
                    if(unitAI != null) {
                        // Example: a height of 3 adds 4 to attackDistance; each call adds again
                        // for every unit still inside.
                        unitAI.attackDistance += placementCollidersHeight[i] + 1;
                        unitAI.isOnTower = true;
                        unitAI = null;
                    }
                }
            } else {
                print("Collider type not supported!");
            }
        }
    }

    void DestroyTower () {
        // Guards against onKill firing more than once.
        if (isDestroyed) { return; }
        isDestroyed = true;
        Rigidbody rb = null;
        for (int i = 0;i < parts.Length;i++) {
            if (parts[i] != null) {
                rb = parts[i].GetComponent<Rigidbody>();
                if(rb == null) {
                    rb = parts[i].AddComponent<Rigidbody>();
                }
                rb.useGravity = true;
                rb.isKinematic = false;
                rb.constraints = RigidbodyConstraints.None;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                // partRenderer is filled only when combineObjects is set, so that test must come
                // first to keep the index valid.
                if(combineObjects && partRenderer[i] != null) {
                    partRenderer[i].enabled = true;
                }
                Destroy(parts[i], Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
            }
        }
        if (combinedObjects != null) {
            for (int i = 0; i < combinedObjects.Length; i++) {
                Destroy(combinedObjects[i]);
            }
        }
        DestroyUnitsOnTop();
        for (int i = 0; i < placementColliders.Length; i++) {
            // Removes only the Collider components, leaving their objects in place.
            Destroy(placementColliders[i]);
        }
    }

    void DestroyUnitsOnTop () {
        CharacterBodyParts characterBodyParts = null;
        for (int i = 0; i < placementColliders.Length; i++) {
            if (placementColliders[i].GetType() == typeof(BoxCollider)) {
                Collider[] cols = Physics.OverlapBox(placementColliders[i].transform.TransformPoint(((BoxCollider)placementColliders[i]).center) + Vector3.up * 0.1f, Vector3.Scale(((BoxCollider)placementColliders[i]).size, placementColliders[i].transform.lossyScale) * 0.5f, placementColliders[i].transform.rotation, LayerMask.GetMask("Character_MovementCollider"));
                for (int j = 0; j < cols.Length; j++) {
                    if(cols[j] != null) {
                        characterBodyParts = cols[j].GetComponent<CharacterBodyParts>();
                        if (characterBodyParts != null) {
                            characterBodyParts.CreateCompleteRagdoll();
                            characterBodyParts = null;
                        }
                    }
                }
            } else {
                print("Collider type not supported!");
            }
        }
    }
}
