/*
 * Holds six bone transforms assigned in the Inspector and has no behaviour.
 */
using UnityEngine;

public class CharacterArmorBones : MonoBehaviour
{
	public Transform head_end;
	public Transform middle;

	public Transform rightArm;
	public Transform leftArm;

	public Transform rightLeg;
	public Transform leftLeg;
}
