/*
 * Forwards the arm animation's event to the parent Catapult's Shoot.
 */
using UnityEngine;

public class CatapultMechanics : MonoBehaviour {
	Catapult catapult;

	void Awake () {
		catapult = gameObject.GetComponentInParent<Catapult>();
	}

	public void AnimEvent () {
		catapult.Shoot();
	}
}
