/*
 * Serializable settings for one terrain type: materials for terrain, clouds and optional water, an
 * optional weather prefab, and screen overlay options. Grass, stones and trees each get a count, a
 * prefab list and an optional material override, and further groups go in others, each with its
 * own count, prefabs and flags. Each prefab entry carries its own rotation, scale, height,
 * placement and probability options.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[Serializable]
public class RandomEnvironmentData
{
    public TerrainType type;

    public Material terrainMaterial;

    public Material cloudMaterial;

    public Material darkCloudMaterial;

    public Material overrideWaterMaterial;

    public GameObject weatherPrefab;

    [Header("ScreenSpaceOverlay")]
    public bool drawScreenSpaceOverlay;

    public bool drawScreenSpaceOverlayWithoutWeather;

    public Texture2D screenSpaceOverlayTexture;

    public float screenSpaceOverlayIntensity = 0.5f;

    public ScreenOverlay.OverlayBlendMode blendMode = ScreenOverlay.OverlayBlendMode.Overlay;

    [Header("Grass")]
    public int grassAmount;

    public EnvironmentObject[] grassObjects;

    public Material overrideGrassMaterial;

    [Header("Stones")]
    public int stoneAmount;

    public EnvironmentObject[] stoneObjects;

    public Material overrideStoneMaterial;

    [Header("Trees")]
    public int treeAmount;

    public EnvironmentObject[] treeObjects;

    public Material overrideTreeMaterial;

    [Header("Others")]
    public EnvironmentObjectCollection[] others;

    /// <summary>
    /// Options for one prefab. The DrawIfTrue arguments are field names of this class written as
    /// strings, so they must be changed if randomRotation, randomScale, randomUniformScale or
    /// useProbability is renamed.
    /// </summary>
    [Serializable]
    public class EnvironmentObject
    {
        public GameObject prefab;

        [Space]
        [LeftToggle]
        public bool randomRotation;

        [DrawIfTrue("randomRotation")]
        public bool rXRot;

        [DrawIfTrue("randomRotation")]
        public bool rYRot;

        [DrawIfTrue("randomRotation")]
        public bool rZRot;

        [Space]
        [LeftToggle]
        public bool randomScale;

        /// <summary>
        /// minScale and maxScale bound each axis separately, unlike the single-float uniform range
        /// below.
        /// </summary>
        [DrawIfTrue("randomScale")]
        public Vector3 minScale;

        [DrawIfTrue("randomScale")]
        public Vector3 maxScale;

        [Space]
        [Tooltip("This is a value with which the scale will be multiplied")]
        [LeftToggle]
        public bool randomUniformScale;

        [DrawIfTrue("randomUniformScale")]
        public float minUniformScale;

        [DrawIfTrue("randomUniformScale")]
        public float maxUniformScale;

        [Space]
        public float heightModifier;

        public PlacementType placementType;

        [Space]
        [LeftToggle]
        public bool useProbability;

        [Space]
        [LeftToggle]
        public bool alignToGround;

        [DrawIfTrue("useProbability")]
        [Tooltip("0-1")]
        public float probability = 1f;

        public enum PlacementType
        {
            OriginPlacement,
            BoundsPlacement
        }
    }

    /// <summary>
    /// A group of prefabs beyond grass, stones and trees, placed with its own count and options.
    /// </summary>
    [Serializable]
    public class EnvironmentObjectCollection
    {
        public int amountToPlace;

        public EnvironmentObject[] objectPrefabs;

        public Material overrideMaterial;

        public bool detectObstacles;

        public bool addCollider;
    }
}
