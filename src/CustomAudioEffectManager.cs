/*
 * Plays one-shot 3D sounds through a fixed ring of 30 pooled AudioSources and holds bullet impact
 * sound sets loaded from Resources. Init must run before Play. It creates the sources hidden from
 * the hierarchy and kept across scene loads, parks them far away, and loads the clip sets. Play
 * takes the next source in turn, so a sound still playing on a reused source is cut off.
 */
using UnityEngine;
using System;

public static class CustomAudioEffectManager //Needed because AudioSource.PlayClipAtPoint(...) doesn't allow the use of 3D settings
{
    private const int precreatedSourceAmount = 30;

    private static AudioSource[] sources;
    private static Transform[] transforms;

    private static readonly Vector3 restPosition = new Vector3(10000, 10000, 10000);

    private static int index = 0;

    public static AudioClipResource bullet_BodyImpactSounds;
    public static AudioClipResource bullet_MetalImpactSounds;
    public static AudioClipResource bullet_ShieldImpactSounds;
    public static AudioClipResource bullet_SoftArmorImpactSounds;
    public static AudioClipResource bullet_StoneImpactSounds;
    public static AudioClipResource bullet_WoodImpactSounds;
    public static AudioClipResource bullet_DefaultImpactSounds;

    public static void Init()
    {
        sources = new AudioSource[precreatedSourceAmount];
        transforms = new Transform[precreatedSourceAmount];

        for (int i = 0; i < precreatedSourceAmount; i++)
        {
            sources[i] = new GameObject("AudioSource").AddComponent<AudioSource>();
            transforms[i] = sources[i].transform;
            // Hidden from the hierarchy so thirty pooled objects do not clutter the scene view
            // lists.
            sources[i].gameObject.hideFlags = HideFlags.HideInHierarchy;

            sources[i].playOnAwake = false; //Manual playing
            sources[i].loop = false; //Manual playing
            sources[i].rolloffMode = AudioRolloffMode.Linear; //Linear falloff
            sources[i].spatialBlend = 1f; //3D sound, so position, falloff and range apply

            // Sources start at a distant rest point; Play moves them, and nothing moves them back.
            transforms[i].position = restPosition;

            UnityEngine.Object.DontDestroyOnLoad(sources[i].gameObject);
        }

        bullet_BodyImpactSounds = Resources.Load<AudioClipResource>("CustomAssets/SoundData/Bullet_BodyImpactSounds");
        bullet_MetalImpactSounds = Resources.Load<AudioClipResource>("CustomAssets/SoundData/Bullet_MetalImpactSounds");
        bullet_ShieldImpactSounds = Resources.Load<AudioClipResource>("CustomAssets/SoundData/Bullet_ShieldImpactSounds");
        bullet_SoftArmorImpactSounds = Resources.Load<AudioClipResource>("CustomAssets/SoundData/Bullet_SoftArmorImpactSounds");
        bullet_StoneImpactSounds = Resources.Load<AudioClipResource>("CustomAssets/SoundData/Bullet_StoneImpactSounds");
        bullet_WoodImpactSounds = Resources.Load<AudioClipResource>("CustomAssets/SoundData/Bullet_WoodImpactSounds");
        bullet_DefaultImpactSounds = Resources.Load<AudioClipResource>("CustomAssets/SoundData/Bullet_DefaultImpactSounds");
    }

    public static void Play(AudioClip clip, Vector3 position, float volume, float range, bool useDefaultEffectVolume = true)
    {
        sources[index].clip = clip;
        transforms[index].position = position;
        // Scaled by the general sound effect volume, or by the melee one when
        // useDefaultEffectVolume is false.
        sources[index].volume = volume * (useDefaultEffectVolume ? Settings.soundEffectVolume : Settings.meleeSoundEffectVolume);
        // With linear rolloff the sound fades to silence at this distance.
        sources[index].maxDistance = range;
        sources[index].Play();

        // Round-robin step, wrapping from 29 back to 0.
        index++;
        if (index >= precreatedSourceAmount)
            index = 0;
    }
}
