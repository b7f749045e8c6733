using UnityEngine;

public class CatapultMechanics : MonoBehaviour {
	Catapult c;

	void Awake () {
		c = gameObject.GetComponentInParent<Catapult>();
	}

	/// <summary>
	/// Called from the throw animation at the release frame.
	/// </summary>
	public void AnimEvent () {
		c.Shoot();
	}
}
