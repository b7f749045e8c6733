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
        // A zero velocity gives LookRotation a zero vector, which leaves the rotation as identity.
        gameObject.transform.rotation = Quaternion.LookRotation(rb.velocity);
    }
}
