/*
 * Holds the settings for one procedurally generated environment. These cover materials, gravity,
 * clouds, water, snow, weather, fog and a screen overlay, along with what grass, stones, trees and
 * other objects to scatter and how. They also cover which animals to spawn, which sounds to play,
 * and switches that override the generated environment. Because the class is
 * [System.Serializable], Unity stores its public fields inside whatever component or asset holds
 * it, and the initializers here are the values a new entry starts with.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[System.Serializable]
public class RandomEnvironmentData
{
    //Materials
    public Material terrainMaterial;

    //CoastGeneration
    public bool generateCoast = true;

    //Gravity
    public float gravity = -9.81f;

    //Clouds
    public Material cloudMaterial;
    public Material darkCloudMaterial;

    //Water
    public Material overrideWaterMaterial;
    public Material overrideWaterSidePlaneMaterial;

    //Snow
    public Material snowLayerMaterial;
    public bool generateSnowLayer;

    //Weather
    public Material weatherSkyboxOverrideMaterial;
    public GameObject weatherPrefab;
    public bool weatherDarkensEnvironment;

    //Fog
    public float fogMultiplier = 1f;

    //Velocity texture for water and ice blit
    public bool createUV;
    public bool waterIsIce;
    public bool waterIsLava;

    //Screen space overlay
    [Header("ScreenSpaceOverlay")]
    public bool drawScreenSpaceOverlay;
    public bool drawScreenSpaceOverlayWithoutWeather;
    public float screenSpaceOverlayIntensity = 0.5f;
    public Texture2D screenSpaceOverlayTexture;
    /// <summary>
    /// Typed by the Standard Assets ScreenOverlay image effect, so any blend mode it defines can be
    /// picked; new entries start at Overlay with intensity 0.5.
    /// </summary>
    public ScreenOverlay.OverlayBlendMode blendMode = ScreenOverlay.OverlayBlendMode.Overlay;

    /// <summary>
    /// Describes one placeable prefab and how each copy is varied: per-axis random rotation, random
    /// per-axis or uniform scale, a height offset, an anchor rule, a spawn chance, ground alignment
    /// and an X rotation flag. Each DrawIfTrue attribute names the toggle field that its field
    /// belongs to.
    /// </summary>
    [System.Serializable]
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
        [DrawIfTrue("randomScale")]
        public Vector3 minScale;
        [DrawIfTrue("randomScale")]
        public Vector3 maxScale;

        //Overwrite scale
        [Space]
        [Tooltip("This is a value with which the scale will be multiplied")]
        [LeftToggle]
        public bool randomUniformScale;
        [DrawIfTrue("randomUniformScale")]
        public float minUniformScale;
        [DrawIfTrue("randomUniformScale")]
        public float maxUniformScale;

        //HeightModifier
        [Space]
        public float heightModifier;

        /// <summary>
        /// As the first member of PlacementType, OriginPlacement is what a new entry holds until
        /// changed.
        /// </summary>
        public PlacementType placementType;
        public enum PlacementType
        {
            OriginPlacement,
            BoundsPlacement,
        }
     
        [Space]
        [LeftToggle]
        public bool useProbability;
        [DrawIfTrue("useProbability")]
        [Tooltip("0-1")]
        public float probability = 1;

        [Space]
        [LeftToggle]
        public bool alignToGround;

        //Fix X-90 euler angle
        [LeftToggle]
        public bool fixXNeg90Rot;
    }

    //Gras
    [Header("Grass")]
    public int grassAmount;
    /// <summary>
    /// Grass, stones and trees each use a count, an EnvironmentObject list and a material override
    /// as separate fields, rather than an EnvironmentObjectCollection like the entries in others.
    /// </summary>
    public EnvironmentObject[] grassObjects;
    public Material overrideGrassMaterial;
    public Material wavingGrassMaterial;

    //Stones
    [Header("Stones")]
    public int stoneAmount;
    public EnvironmentObject[] stoneObjects;
    public Material overrideStoneMaterial;

    //Trees
    [Header("Trees")]
    public int treeAmount;
    public EnvironmentObject[] treeObjects;
    public Material overrideTreeMaterial;

    /// <summary>
    /// Groups a count, a prefab list, material overrides and obstacle and collider flags for one
    /// extra category of objects; useFoliageSystem starts true for new entries.
    /// </summary>
    [System.Serializable]
    public class EnvironmentObjectCollection
    {
        public int amountToPlace;
        public EnvironmentObject[] objectPrefabs;

        //Material
        public Material overrideMaterial;
        public Material wavingMaterial;

        //Obstacle detection
        public bool detectObstacles;
        public bool addCollider;

        public bool useFoliageSystem = true;
    }

    //Others
    [Header("Others")]
    public EnvironmentObjectCollection[] others;

    //Animals
    [System.Serializable]
    public class AnimalSpawnData
    {
        /// <summary>
        /// The spawn count is given as two separate bounds, and placementType picks ground, water
        /// or air.
        /// </summary>
        public int minAmountToPlace;
        public int maxAmountToPlace;

        public AnimalPlacementType placementType;
        public enum AnimalPlacementType
        {
            Ground,
            Water,
            Air,
        }

        //Other
        public GameObject prefab;
    }

    [Header("Animals")]
    public AnimalSpawnData[] animals;

    //SoundEffects
    [Header("Sound")]
    public AudioClip ambientEffect;
    public float ambientVolume;

    //Weather sound
    public AudioClip weatherEffect;
    public float weatherVolume;

    //Environment overwrites
    [Header("Environment overwrite")]
    public bool overwriteEnvironment;

    public bool noWater;
    public bool noWeather;
    public bool noClouds;
    public Material overrideSkybox;

    /// <summary>
    /// From here each overwrite bool is followed by the value it switches on, for example
    /// overwriteFogColor and fogColor; a value keeps what it holds even while its bool is off.
    /// </summary>
    public bool overwriteEnvironmentColors;
    public Color[] environmentColors;

    public bool overwriteFogColor;
    public Color fogColor;

    public bool overwriteSunColor;
    public Color sunColor;

    public bool overwriteStarIntensity;
    public float starIntensity;

    public bool overwriteTime;
    public float fixedTime;
}
