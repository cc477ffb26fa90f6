/*
 * A ScriptableObject asset that gathers shared sprites, materials, audio, prefabs, effects,
 * databases and highlight profiles, so scripts can reach them through one object. Each field is a
 * public reference assigned on the asset in the Inspector, and any field left unassigned stays
 * null. Header attributes only group fields in the Inspector and do not change how the fields are
 * stored.
 */
using UnityEngine;
using HighlightPlus;

/// <summary>
/// This script is for referencing all materials
/// </summary>
public class ResourceReferences : ScriptableObject
{
    //Locked
    public Sprite uiBetaLockedSprite;
    public Sprite uiNoneSprite;

    public Sprite uiBetaLockedSmallSprite;
    public Sprite playerIcon;

    //Underwater AudioClip
    public AudioClip underwaterAudioClip;
    public GameObject bloodParticleSystem;

    public Material waterMaskMaterial;
    public Material redBloodParticleMaterial;
    public Material blueBloodParticleMaterial;

    //BuildTool
    //Cancel icon
    public Sprite uiICancelSprite;
    public Material powerlineWireMaterial;

    //Coloring
    //Units
    public Material redUnitMaterial;
    /// <summary>
    /// Each team color is its own field, so adding a team means adding a field here and assigning
    /// it on the asset.
    /// </summary>
    public Material blueUnitMaterial;
    public Material zombieUnitMaterial;
    public Material whiteUnitMaterial;

    //Shield
    public Material redShieldMaterial;
    public Material blueShieldMaterial;
    public Material noneShieldMaterial;

    //Material of roads
    public Material roadDirtMaterial;
    public Material roadAsphaltMaterial;
    public Material roadRailMetalMaterial;
    public Material roadRailWoodMaterial;

    /// <summary>
    /// Entries keep the order assigned on the asset, so picking a crosshair by index depends on
    /// that order.
    /// </summary>
    public Sprite[] crosshairs;

    public ParticleSystem materialMeltingGunEffect;

    //Copy paste and addUnit icon
    public Sprite copySprite_x64;
    public Sprite pasteSprite_x64;
    public Sprite uiAddSprite_x64;

    //TerrainBrushIcons
    public Texture rectTerrainPaintTexture;
    public Texture circleTerrainPaintTexture;
    public Texture smoothCircleTerrainPaintTexture;
    public Texture circleNoiseTerrainPaintTexture;
    public Texture smoothCircleNoiseTerrainPaintTexture;
    public Texture gradientRampTerrainPaintTexture;

    //Vehicles
    public Material groundVehicle_MainMaterial_Default;
    public Material groundVehicle_MainMaterial_Desert;
    public Material groundVehicle_MainMaterial_Snow;
    public Material groundVehicle_MainMaterial_Forest;

    public GameObject parachutePrefab;

    [Header("CustomAssets")]
    public UnitDatabase unitDatabase;
    public EquipmentDatabase equipmentDatabase;
    public ObjectDatabase objectDatabase;
    public AttachmentDatabase attachmentDatabase;
    public EnvironmentDatabase environmentDatabase;
    public BulletImpactEffectPool bulletImpactEffectPool;
    public BulletDatabase bulletDatabase;

    //AllUnits
    [Header("UnitPrefabs")]
    public GameObject ut_Ancient;
    public GameObject ut_Modern;
    public GameObject ut_Grenade;
    public GameObject ut_Healer;
    public GameObject ut_Ladder;
    public GameObject ut_Thrower;
    public GameObject ut_Skeleton;
    public GameObject ut_Advanced;
    public GameObject ut_PassiveUnit;

    [Header("Selection Profiles")]
    public HighlightProfile selectedBlueUnitProfile;
    public HighlightProfile selectedRedUnitProfile;
    public HighlightProfile selectedZombieUnitProfile;
    public HighlightProfile selectedObjectProfile;
    public HighlightProfile selectedEquipmentProfile;
    public HighlightProfile selectedEnvironmentProfile;

    [Header("EndGameButtonSprites")]
    public Sprite eg_RetrySprite;
    public Sprite eg_EditorSprite;
    public Sprite eg_HomeSprite;
    public Sprite eg_NextRandomSprite;
}
