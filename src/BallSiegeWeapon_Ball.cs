using UnityEngine;

public class BallSiegeWeapon_Ball : MonoBehaviour 
{
	HealthComponent hc;
	public float damage = 120;
	void OnTriggerEnter(Collider col)
	{
		if(col.transform.tag != "BodyPart")
		{
			return;
		}
		hc = col.transform.root.GetComponent<HealthComponent>();
		if(hc != null)
		{
			hc.AddDamage(damage);
			hc = null;
			// This removes the component, not the ball, after 2 s. Until then another body part
			// can trigger more damage.
			Destroy(this, 2);
		}
	}
}
