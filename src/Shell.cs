/*
 * Returns a spent casing to the GameManager pool list that matches its caliber. Each caliber in
 * the switch has its own list. An unlisted caliber only prints a message, and the object is added
 * nowhere. AddToPool only appends to the list; it does not deactivate or move the object.
 */
using UnityEngine;

public class Shell : MonoBehaviour
{
    public ModernWeapon.Caliber caliber;

    public void AddToPool()
    {
        switch (caliber)
        {
            case ModernWeapon.Caliber._556mm:
                GameManager.SHELLS_556_POOL.Add(gameObject);
                break;

            case ModernWeapon.Caliber._762mm:
                GameManager.SHELLS_762_POOL.Add(gameObject);
                break;

            case ModernWeapon.Caliber._127mm:
                GameManager.SHELLS_127_POOL.Add(gameObject);
                break;

            case ModernWeapon.Caliber._9mm:
                GameManager.SHELLS_9MM_POOL.Add(gameObject);
                break;

            case ModernWeapon.Caliber._Gauge12:
                GameManager.SHELLS_G12_POOL.Add(gameObject);
                break;

            case ModernWeapon.Caliber._45ACP:
                GameManager.SHELLS_45ACP_POOL.Add(gameObject);
                break;

            case ModernWeapon.Caliber._460mm:
                GameManager.SHELLS_460_POOL.Add(gameObject);
                break;

            case ModernWeapon.Caliber._44Magnum:
                GameManager.SHELLS_44MAGNUM_POOL.Add(gameObject);
                break;

            // A new Caliber value needs its own case and pool here, or its casings end up at this
            // message.
            default:
                print("Switch label missing!");
                break;
        }
    }
}
