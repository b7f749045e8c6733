/*
 * Replays the object's required Animation each time the object is enabled.
 */
using UnityEngine;

[RequireComponent (typeof(Animation))]
public class UIAnimationOnEnable : MonoBehaviour {

	void OnEnable () {
        GetComponent<Animation>().Play();
	}
}
