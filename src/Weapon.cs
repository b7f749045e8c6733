using System.Xml.Serialization.Configuration;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;

/// <summary>
/// Base class for held weapons, holding placement, rest pose and pickup state.
/// </summary>
public abstract class Weapon : MonoBehaviour
{
    /// <summary>
    /// The display name of this weapon
    /// </summary>
    [Header("Weapon")]
    public string displayName;
    /// <summary>
    /// The type of this weapon
    /// </summary>
    public WeaponAnimationType type;
    /// <summary>
    /// If true, a shield can be equipped with this weapon
    /// </summary>
    public bool allowShield;
    /// <summary>
    /// If true, units can not pickup this weapon
    /// </summary>
    public bool forbitPickup;
    /// <summary>
    /// The default position of this weapon relative to an unit
    /// </summary>
    [Header("Default Position")]
    /// <summary>
    /// The weapon position relative to unit model (in meters)
    /// </summary>
    public Vector3 defaultPosition;
    /// <summary>
    /// The weapon rotation relative to unit model (in degrees)
    /// </summary>
    public Vector3 defaultRotation;
    /// <summary>
    /// The rest position of this weapon when stored on back
    /// </summary>
    [Header("Rest Position")]
    public bool restAtPrimary;
    public Vector3 restPosition;
    public Vector3 restRotation;

    [HideInInspector]
    public bool isAncientWeapon;

    [HideInInspector]
    public Rigidbody rb;
    [HideInInspector]
    public Transform lastOwner;
    [HideInInspector]
    public bool deactivated;
    [HideInInspector]
    public bool isPlayerWeapon;

    private void OnEnable()
    {
        // Only pickable weapons get the Weapon tag.
        if(!forbitPickup)
            tag = "Weapon";
        isAncientWeapon = GetComponent<AncientWeapon>() != null;
        rb = GetComponent<Rigidbody>();

        // Stops the weapon's own colliders from colliding with those on its first child.
        if (this.gameObject.transform.childCount > 0)
        {
            Collider[] thisCols = GetComponents<Collider>();
            Collider[] gunCols = this.gameObject.transform.GetChild(0).GetComponents<Collider>();

            foreach(Collider thisCol in thisCols)
            {
                foreach(Collider gunCol in gunCols)
                {
                    Physics.IgnoreCollision(thisCol, gunCol);
                }
            }
        }
    }

    /// <summary>
    /// Drops the weapon as a free physics body and schedules its destruction 60 seconds later
    /// unless that is cancelled.
    /// </summary>
    public virtual void ResetWeapon()
    {
        this.gameObject.transform.SetParent(null);
        this.rb.isKinematic = false;
        this.rb.useGravity = true;
        this.rb.constraints = RigidbodyConstraints.None;
        deactivated = true;
        isPlayerWeapon = false;
        DestroyWeaponDelayed();
    }

    public void DestroyWeaponDelayed()
    {
        Invoke("Internal_DestroyWeapon", 60f);
    }

    public void CancelWeaponDestroyDelayed()
    {
        CancelInvoke("Internal_DestroyWeapon");
    }

    void Internal_DestroyWeapon()
    {
        Destroy(this.gameObject);
    }

    public enum WeaponAnimationType
    {
        OneHandMeleeWeapon,

        TwoHandMeleeWeapon,

        SpearMeleeWeapon,

        Pistol,

        Rifle,

        Bow,

        Crossbow,

        Blowpipe,

        Sling,

        RPG,

    }
}
