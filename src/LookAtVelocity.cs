using UnityEngine;

public class LookAtVelocity : MonoBehaviour
{
    Rigidbody rb;

    void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();

        // Without a Rigidbody the component removes itself, so Update never runs with a null rb.
        if (rb == null)
        {
            Destroy(this);
        }
    }

    void Update()
    {
        // At rest there is no direction to face, so the last facing is kept.
        if (rb.velocity != Vector3.zero)
        {
            gameObject.transform.rotation = Quaternion.LookRotation(rb.velocity);
        }
    }
}
