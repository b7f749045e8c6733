/*
 * Plays random impact sounds while the user holds the mouse on a slider, using the slider value as
 * the volume. Update detects press and release through the input module's pointer data and calls
 * OnDrag on each held frame. OnDrag starts a new clip only when none is playing and the cooldown
 * has run out.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class PlayEffectsOnChangeSlider : MonoBehaviour {

    private Slider slider;
    private AudioSource source;

    private StandaloneInputModule module;
    private PointerEventData eventData;
    private MethodInfo getPointerDataMethod;

    public bool isAncient;
    public AncientWeaponSoundDataAsset soundAsset;
    private float currentAncientVolume;

    public AudioClip[] modernSounds;

    private float cooldown = 0;
    private bool isUsingSlider;

    private void Start() {
        slider = gameObject.GetComponent<Slider>();

        // A separate source with spatialBlend 0, so it plays as 2D sound at the same level
        // wherever it sits.
        source = new GameObject("AudioSource").AddComponent<AudioSource>();
        source.loop = false;
        source.playOnAwake = false;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.maxDistance = 50;
        source.spatialBlend = 0;

        module = EventSystem.current.GetComponent<StandaloneInputModule>();
        // GetPointerData is not public on the input module, so it is found once by reflection and
        // then invoked every frame.
        getPointerDataMethod = module.GetType().GetMethod("GetPointerData", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    }

    private void Update() {
        source.transform.position = Camera.main.transform.position + Vector3.forward * 2;
        // Ancient clips are also scaled by the volume of the clip last chosen.
        source.volume = isAncient ? slider.value * currentAncientVolume : slider.value;
        if(cooldown > 0) {
            cooldown -= Time.deltaTime;
        }

        // The arguments are pointer id -1 for the left mouse button, the out slot, and true to
        // create the data if it is missing. The filled out value is read back from args[1].
        object[] args = new object[] { -1, eventData, true };
        getPointerDataMethod.Invoke(module, args);
        eventData = args[1] as PointerEventData;
        if(eventData.hovered.Contains(slider.gameObject) && Input.GetKey(KeyCode.Mouse0)) {
            isUsingSlider = true;
        }

        if(isUsingSlider) {
            if(Input.GetKeyUp(KeyCode.Mouse0)) {
                isUsingSlider = false;
                source.Stop();
                return;
            }
            OnDrag();
        }
    }

    public void OnDrag() {
        if(!source.isPlaying && cooldown <= 0) {
            if(isAncient) {
                GameManager.AncientWeaponSoundData wsd = soundAsset.data[UnityEngine.Random.Range(0, soundAsset.data.Length)];
                AncientWeapon.AudioData ad = wsd.bodyHitData[UnityEngine.Random.Range(0, wsd.bodyHitData.Length)];
                source.clip = ad.clip;
                currentAncientVolume = ad.volume;
            }
            else {
                source.clip = modernSounds[UnityEngine.Random.Range(0, modernSounds.Length)];
            }

            // A 1.5 s modern clip gives a cooldown of 1.55 to 1.6 s. Ancient clips count for at
            // most 0.2 s, so a 0.8 s one gives 0.25 to 0.3 s.
            cooldown = (isAncient ? Mathf.Min(source.clip.length, 0.2f) : source.clip.length) + UnityEngine.Random.Range(0.05f, 0.1f);
            source.Play();
            print("Play");
        }
    }
}
