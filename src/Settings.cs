/*
 * Process-wide settings in static fields that any code can read and write. They cover audio
 * toggles and volumes, gore and health display, mouse sensitivity, post-processing and water
 * effects, despawn options and the player's unit type, each starting at the default given here.
 */
using UnityEngine;

public static class Settings
{
    public static bool music = true;

    public static bool soundEffects = true;

    public static bool blood = true;

    public static bool dismemberment = true;

    public static bool displayUnitHealth = true;

    public static float musicVolume = 1f;

    public static float soundEffectVolume = 1f;

    public static float meleeSoundEffectVolume = 0.75f;

    /// <summary>
    /// SmoothFlyCamera multiplies mouse input by this value when turning.
    /// </summary>
    public static float mouseSensitivity = 5f;

    public static bool bloom = true;

    public static bool screenSpaceAmbientOcclusion = true;

    public static bool highQualityContrast = true;

    public static bool sunShafts = true;

    public static bool motionBlur = true;

    public static bool waterReflections = true;

    public static bool waterDepthEffect = true;

    public static bool noDespawn = false;

    public static bool noRagdollCulling = false;

    /// <summary>
    /// No initializer, so both unit types start at the enum's default value.
    /// </summary>
    public static Unit.UnitType playerType;
    public static Unit.UnitType originalPlayerType;
    public static DespawnData.DespawnSpeed despawnSpeed = DespawnData.DespawnSpeed.Slow;
}
