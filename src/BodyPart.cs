/*
 * Holds per-bone ragdoll, dismemberment and damage settings; CreateCharacterJoint turns the bone
 * into a free physics body, optionally jointed to targetRigidbody, and damageMultiplier scales
 * incoming hits.
 */
using UnityEngine;

public class BodyPart : MonoBehaviour {
	Rigidbody thisRigidbody;

	[Header("Ragdoll")]
	public bool addCharacterJoint;
	public Rigidbody targetRigidbody;

	[Header("Dismemberment")]
	public bool removable = true;

	[Header("Damage")]
	[Range(0, 3)]
	public float damageMultiplier = 1;

	void Awake () {
		thisRigidbody = gameObject.GetComponent<Rigidbody>();
	}
	
	public void CreateCharacterJoint () {
        if (addCharacterJoint) {
            CharacterJoint joint = gameObject.AddComponent<CharacterJoint>();
            joint.enablePreprocessing = false;
            joint.connectedBody = targetRigidbody;
        }
        // These run whether or not a joint was added, so every part ends up simulated under
        // gravity with no constraints.
        thisRigidbody.isKinematic = false;
        thisRigidbody.useGravity = true;
        thisRigidbody.constraints = RigidbodyConstraints.None;
    }
}
