/*
 * Trap that closes once, on the first character, weapon or helper collider to enter its trigger
 * outside the custom battle editor. Closing ragdolls the root character, removes the trigger and
 * animates blend shape 0 shut. It then bakes the closed shape into a convex MeshCollider. The
 * object is destroyed after a random despawn delay, and OnDestroy releases the baked mesh.
 */
using System;
using System.Collections;
using UnityEngine;

public class SnapTrap : MonoBehaviour
{
    private SkinnedMeshRenderer skinnedMeshRenderer;

    private bool snapped;

    private Collider triggerCollider;

    private int[] allowedLayers;

    // Baked when the trap closes; released with the trap.
    private Mesh mesh;

    private void Awake()
    {
        // A missing layer name yields -1, which matches no object's layer.
        allowedLayers = new int[]
        {
            LayerMask.NameToLayer("Character_ArmatureCollider"),
            LayerMask.NameToLayer("Character_MovementCollider"),
            LayerMask.NameToLayer("Weapon_HelpCollider")
        };
    }

    private void Start()
    {
        skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
        triggerCollider = gameObject.GetComponent<Collider>();
    }

    private void OnTriggerEnter(Collider c)
    {
        if (GameManager.IsCustomBattleEditor)
            return;
        if (snapped)
            return;
        if (Array.IndexOf(allowedLayers, c.transform.gameObject.layer) == -1)
            return;
        snapped = true;
        StartCoroutine(Snap(c));
        // The despawn timer starts here; if it runs out first, the closing animation ends with the
        // object.
        Destroy(gameObject, UnityEngine.Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
    }

    private IEnumerator Snap(Collider c)
    {
        Destroy(triggerCollider);
        MeshCollider meshCollider = gameObject.AddComponent<MeshCollider>();
        if (c.gameObject.transform.root.GetComponent<CharacterBodyParts>() != null)
        {
            c.gameObject.transform.root.GetComponent<CharacterBodyParts>().CreateCompleteRagdoll();
        }
        // Lerping toward 100 only approaches it, so the loop stops at 99; from 0 at 60 frames per
        // second that takes about 26 frames.
        while (skinnedMeshRenderer.GetBlendShapeWeight(0) < 99f)
        {
            skinnedMeshRenderer.SetBlendShapeWeight(0, Mathf.Lerp(skinnedMeshRenderer.GetBlendShapeWeight(0), 100f, Time.deltaTime * 10f));
            yield return null;
        }
        mesh = new Mesh();
        skinnedMeshRenderer.BakeMesh(mesh);
        meshCollider.sharedMesh = mesh;
        meshCollider.convex = true;
        yield break;
    }

    private void OnDestroy()
    {
        Destroy(mesh);
    }
}
