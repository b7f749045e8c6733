/*
 * Deals one hit of damage through a trigger collider during a short window that Activate opens.
 * Awake caches the root and builds a 3D audio source for the bite sound. A trigger contact outside
 * the editor that is not armor, a shield, a weapon or its own body damages that root's
 * HealthComponent, plays the sound and closes the window.
 */
using UnityEngine;

public class ZombieBiteWeapon : MonoBehaviour
{
    public float damage;
    [HideInInspector]
    public bool deactivated = true;
    Transform thisRoot;
    HealthComponent hc;
    public AudioClip biteAudioClip;
    AudioSource audioSource;

    private void Awake()
    {
        thisRoot = gameObject.transform.root;
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 1f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.maxDistance = 20f;
        // Volume is read from Settings only once, in Awake.
        audioSource.volume = 1f * Settings.soundEffectVolume;
        audioSource.clip = biteAudioClip;
    }

    private void OnTriggerEnter(Collider col)
    {
        if (deactivated)
            return;
        if (GameManager.IsCustomBattleEditor)
            return;
        if (col.tag == "Armor")
            return;
        if (col.tag == "Shield")
            return;
        if (col.tag == "Weapon")
            return;
        // Colliders under the same root belong to the biting body, so it never bites itself.
        if (col.transform.root == thisRoot)
            return;
        hc = col.transform.root.GetComponent<HealthComponent>();
        if (hc != null)
        {
            hc.AddDamage(damage);
            audioSource.Play();
            Deactivate();
            hc = null;
        }
    }

    public void Activate(float time = 0.75f)
    {
        deactivated = false;
        // A pending close from an earlier window must not end this one.
        CancelInvoke("Deactivate");
        // Example: Activate() with its default keeps the bite live for 0.75 seconds, unless a hit
        // closes it sooner.
        Invoke("Deactivate", time);
    }

    void Deactivate()
    {
        deactivated = true;
    }
}
