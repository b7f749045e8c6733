using UnityEngine;

/// <summary>
/// Base of the items a character carries on its support rest transform and throws with the
/// grenade animation (grenades, Ammokit, Medikit).
/// </summary>
public class SupportEquipment : MonoBehaviour
{
    /// <summary>
    /// Set from the equipment database.
    /// </summary>
    [HideInInspector]
    public int id;

    [Header("Default Position")]
    /// <summary>
    /// The position relative to the left hand while held
    /// </summary>
    public Vector3 defaultPosition;
    public Vector3 defaultRotation;

    [Header("Rest Position")]
    /// <summary>
    /// The position relative to the support rest transform while carried
    /// </summary>
    public Vector3 restPosition;
    public Vector3 restRotation;

    public float throwForce = 10f;

    /// <summary>
    /// Called when the item leaves the hand; kits open their effect here before calling the base.
    /// </summary>
    public virtual void Drop()
    {
        gameObject.transform.SetParent(null);
    }

    /// <summary>
    /// Lets go of a carried item as a free physics object.
    /// </summary>
    public void ResetSupport()
    {
        gameObject.transform.SetParent(null);
        Rigidbody rb = gameObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.constraints = RigidbodyConstraints.None;
        }
    }
}
