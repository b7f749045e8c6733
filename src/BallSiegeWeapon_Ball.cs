using UnityEngine;
using System.Collections.Generic;

public class BallSiegeWeapon_Ball : MonoBehaviour 
{
	HealthComponent hc;
	// Each unit the ball overlaps is crushed once, however many of its body parts it touches.
	HashSet<HealthComponent> crushed = new HashSet<HealthComponent>();
	public float damage = 120;
	void OnTriggerEnter(Collider col)
	{
		if(col.transform.tag != "BodyPart")
		{
			return;
		}
		hc = col.transform.root.GetComponent<HealthComponent>();
		if(hc != null && crushed.Add(hc))
		{
			hc.AddDamage(damage);
			hc = null;
			// The ball is removed 2 s after its first hit.
			Destroy(gameObject, 2);
		}
	}
}
