/*
 * Shield that can be dropped as a loose physics object. Start caches the Rigidbody and tags the
 * object "Shield". ResetShield unparents it, turns on gravity and free motion, and schedules its
 * destruction in 60 seconds, which CancelShieldDestroyDelayed can call off.
 */
using UnityEngine;

public class Shield : MonoBehaviour
{
    [Header("Position")]
    public Vector3 defaultPosition;

    public Vector3 defaultRotation;

    [Header("Rest Position")]
    public Vector3 restPosition;

    public Vector3 restRotation;

    [HideInInspector]
    public Rigidbody rb;

    private void Start()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        gameObject.tag = "Shield";
    }

    public void ResetShield()
    {
        // ResetShield can run before Start has cached the body.
        if(rb == null)
        {
            rb = gameObject.GetComponent<Rigidbody>();
        }
        gameObject.transform.SetParent(null);
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.constraints = RigidbodyConstraints.None;
        DestroyShieldDelayed();
    }

    public void DestroyShieldDelayed()
    {
        // The method is invoked by name, so this string must match Internal_DestroyShield.
        Invoke("Internal_DestroyShield", 60f);
    }

    public void CancelShieldDestroyDelayed()
    {
        CancelInvoke("Internal_DestroyShield");
    }

    private void Internal_DestroyShield()
    {
        Destroy(gameObject);
    }
}
