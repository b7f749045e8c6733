/*
 * A dropped ammo crate that refills nearby characters' bullets. Drop builds a spherical trigger of
 * the given radius, a 3D audio source and a 60-second lifetime, and starts the tick timer. While
 * the timer is running, OnTriggerStay does nothing. Once it expires, the first character inside
 * the trigger that has a CharacterWeaponTracker is served. Up to ten rounds for its primary
 * weapon's calibre, or else its secondary's, move from content into the tracker's ammunition. The
 * sound, HUD message and ammo HUD then update, and the timer restarts.
 */
using System.Linq;
using UnityEngine;

public class Ammokit : SupportEquipment
{
    /// <summary>
    /// The crate's remaining stock for each calibre; pickups subtract from these amounts, so a
    /// calibre with amount 0 gives nothing more.
    /// </summary>
    public Item[] content;

    /// <summary>
    /// Radius of the pickup trigger; the audio source is heard linearly out to twice this distance.
    /// </summary>
    public float radius = 5f;
    /// <summary>
    /// Seconds between pickups, shared by every character in range, since there is only one timer.
    /// </summary>
    public float tickRate = 1.5f;

    private AudioSource audioSource;
    public AudioClip[] getBulletsSounds;

    [System.Serializable]
    public class Item
    {
        public ModernWeapon.Caliber caliber;
        public int amount;
    }

    /// <summary>
    /// Adds a trigger child on the SupportEquipment layer, centred on the crate, then runs the base
    /// drop.
    /// </summary>
    public override void Drop()
    {
        GameObject trigger = new GameObject("Trigger");
        trigger.transform.SetParent(gameObject.transform);
        trigger.transform.localPosition = new Vector3(0,0,0);

        SphereCollider col = trigger.AddComponent<SphereCollider>();
        col.isTrigger = true;
        col.center = new Vector3(0,0,0);
        col.radius = radius;
        trigger.layer = LayerMask.NameToLayer("SupportEquipment");
        
        base.Drop();

        // The crate removes itself 60 seconds after it is dropped, whatever stock it has left.
        Destroy(gameObject, 60);

        // Starting the timer here means the first pickup happens one tickRate after the drop.
        timer = tickRate;

        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.maxDistance = radius * 2;
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.volume = Settings.soundEffectVolume;
    }

    private float timer;
    /// <summary>
    /// Maximum rounds per pickup; the crate gives fewer when its stock of that calibre is lower.
    /// </summary>
    private const int defaultAmountToAdd = 10;

    private void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    private CharacterWeaponTracker cwt = null;

    private void OnTriggerStay(Collider col)
    {
        if (timer > 0)
        {
            return;
        }

        else
        {
            // Any collider without a CharacterWeaponTracker is ignored and leaves the timer
            // expired, so the next collider can still be served in the same tick.
            cwt = col.GetComponent<CharacterWeaponTracker>();

            if (cwt != null)
            {
                bool hasItemPickedUp = false;
                int amountPickedUp = 0;
                ModernWeapon.Caliber itemCaliber = ModernWeapon.Caliber._556mm;

                // The exact type must be ModernWeapon; subclasses of it fail this GetType
                // comparison and get no ammo.
                if (cwt.primaryWeapon != null && cwt.primaryWeapon.GetType() == typeof(ModernWeapon))
                {
                    // Both lookups must succeed: the character must already have an ammunition
                    // entry for the calibre, and the crate must hold that calibre.
                    Tuple<ModernWeapon.Caliber, int> bulletData = cwt.ammunition.bullets.FirstOrDefault(n => n.item1 == ((ModernWeapon)cwt.primaryWeapon).caliber);
                    Item itemData = content.FirstOrDefault(n => n.caliber == ((ModernWeapon)cwt.primaryWeapon).caliber);

                    if (bulletData != null && itemData != null && itemData.amount > 0)
                    {
                        // For example, with 7 rounds left the character gets 7 and the stock drops
                        // to 0; with 25 left it gets 10 and 15 remain.
                        int amountToAdd = defaultAmountToAdd;
                        if(itemData.amount < amountToAdd)
                            amountToAdd = itemData.amount;
                        itemData.amount -= amountToAdd;
                        // bulletData is the entry from the character's ammunition list, so raising
                        // item2 adds to their stock directly.
                        bulletData.item2 += amountToAdd;
                        hasItemPickedUp = true;
                        amountPickedUp = amountToAdd;
                        itemCaliber = itemData.caliber;
                    }
                }
                
                // The secondary weapon is refilled only when the primary got nothing in this tick.
                if (!hasItemPickedUp)
                {
                    if (cwt.secondaryWeapon != null && cwt.secondaryWeapon.GetType() == typeof(ModernWeapon))
                    {
                        Tuple<ModernWeapon.Caliber, int> bulletData = cwt.ammunition.bullets.FirstOrDefault(n => n.item1 == ((ModernWeapon)cwt.secondaryWeapon).caliber);
                        Item itemData = content.FirstOrDefault(n => n.caliber == ((ModernWeapon)cwt.secondaryWeapon).caliber);
                        
                        if (bulletData != null && itemData != null && itemData.amount > 0)
                        {
                            int amountToAdd = defaultAmountToAdd;
                            if(itemData.amount < amountToAdd)
                                amountToAdd = itemData.amount;
                            itemData.amount -= amountToAdd;
                            bulletData.item2 += amountToAdd;
                            hasItemPickedUp = true;
                            amountPickedUp = amountToAdd;
                            itemCaliber = itemData.caliber;
                            
                        }
                    }
                }

                if (hasItemPickedUp)
                {
                    audioSource.clip = getBulletsSounds[Random.Range(0, getBulletsSounds.Length)];
                    audioSource.Play();
                    HUD.Instance.ShowItem(3, "Picked up " + amountPickedUp + " bullets of type " + Arsenal.CaliberToString(itemCaliber));
                    // The HUD line is hidden after 80% of tickRate (1.2 seconds by default),
                    // before the next pickup can show a new one.
                    this.SuperInvoke(delegate { HUD.Instance.HideItem(3); }, tickRate * 0.8f);

                    CharacterHelpComponent helpComp = cwt.GetComponent<CharacterHelpComponent>();
                    // The ammo HUD is refreshed so the new bullet count shows at once.
                    helpComp.UpdateModernHud(helpComp.currentModernWeapon, cwt.support);
                }

                // The timer restarts after any tracked character is checked, even when nothing was
                // given, which limits checks to one per tick.
                timer = tickRate;
                cwt = null;
            }
        }
        
    }
}
