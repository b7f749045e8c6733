/*
 * Drives a falling supply crate: it sheds its parachute once it stops moving vertically and hands
 * out random loot when the controlled player touches it. Landing is checked in Update, but only
 * after a one-second delay set in Awake. OnTriggerStay hands this package to the player's
 * CharacterMovementController, and Interact is the call that spawns the loot. Interact then
 * schedules the crate's own despawn and removes this component, so the loot is handed out once.
 */
using UnityEngine;

public class AirdropPackage : MonoBehaviour
{
    public GameObject parachute;
    private Rigidbody rb;

    private bool doUpdate;

	private void Awake ()
    {
        rb = gameObject.GetComponent<Rigidbody>();

        // Landing checks wait one second, so the zero vertical velocity a freshly spawned body can
        // have does not strip the parachute before the fall begins.
        this.SuperInvoke(delegate { doUpdate = true; }, 1f);
	}

    private void Update ()
    {
        if(!doUpdate)
        {
            return;
        }

        // An exact zero vertical speed counts as landed; dropping drag to 0 lets the crate settle
        // normally once the parachute is gone.
        if(rb.velocity.y == 0)
        {
            Destroy(parachute);
            rb.drag = 0f;
        }
    }

    private void OnTriggerStay(Collider col)
    {
        if(col.tag == "ControlledPlayer")
        {
            col.transform.gameObject.GetComponent<CharacterMovementController>().InteractAirdropPackage(this);
        }
    }

    public void Interact()
    {
        // These give a 50% chance of a support item and a 20% chance of a shield, rolled
        // separately, so both or neither can appear.
        bool hasSupport = Random.value < 0.5f;
        bool hasShield = Random.value < 0.2f;

        // The integer overload of Random.Range excludes its upper bound, so amount is always 1 and
        // the loop spawns one weapon.
        int amount = Random.Range(1, 2);

        for (int i = 0; i < amount; i++)
        {
            GameObject go = Instantiate(GameManager.equipmentDatabase.GetRandomEquipment(EquipmentDatabase.EquipmentType.PrimaryWeapon, EquipmentDatabase.EquipmentType.SecondaryWeapon, EquipmentDatabase.EquipmentType.Rpg));
            go.transform.position = (gameObject.transform.position + (Vector3.up * 2.0f));
            if (go.GetComponent<Weapon>() != null)
            {
                if (go.GetComponent<ModernWeapon>() != null)
                {
                    // ModernWeapon.Start is called directly so its setup runs before ResetWeapon
                    // in the same frame; Unity would otherwise call Start later.
                    go.GetComponent<ModernWeapon>().Start();
                }
                go.GetComponent<Weapon>().ResetWeapon();
            }
        }

        if (hasSupport)
        {
            GameObject go = Instantiate(GameManager.equipmentDatabase.GetRandomEquipment(EquipmentDatabase.EquipmentType.Support));
            go.transform.position = (gameObject.transform.position + (Vector3.up * 2.0f));
            if (go.GetComponent<SupportEquipment>() != null)
            {
                go.GetComponent<SupportEquipment>().ResetSupport();
                go.GetComponent<SupportEquipment>().Drop();
            }
        }

        if (hasShield)
        {
            GameObject go = Instantiate(GameManager.equipmentDatabase.GetRandomEquipment(EquipmentDatabase.EquipmentType.Shield));
            go.transform.position = (gameObject.transform.position + (Vector3.up * 2.0f));
            if (go.GetComponent<Shield>() != null)
            {
                go.GetComponent<Shield>().ResetShield();
            }
        }

        // The crate despawns after a random delay between DespawnData.minObjectTime and
        // DespawnData.maxObjectTime.
        Destroy(gameObject, Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));


        Destroy(gameObject.GetComponentInChildren<ParticleSystem>().gameObject);

        // Removing this component stops OnTriggerStay from calling Interact again, so each crate
        // is looted only once.
        Destroy(this);
    }
}
