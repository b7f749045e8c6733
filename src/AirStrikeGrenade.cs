/*
 * When the Grenade component on this object raises onExplode, a Jet prefab is loaded from
 * Resources, instantiated and initialised with the grenade's position.
 */
using UnityEngine;

public class AirStrikeGrenade : MonoBehaviour
{
    private void Awake()
    {
        gameObject.GetComponent<Grenade>().onExplode += () =>
        {
            GameObject jet = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Jet"));

            jet.GetComponent<Jet>().Init(gameObject.transform.position);
        };
    }
}
