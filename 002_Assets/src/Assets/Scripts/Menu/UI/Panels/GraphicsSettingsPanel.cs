/*
 * Lets the player edit graphics options through selection widgets, then saves them and applies
 * them to Unity's screen and quality settings. Awake fills every widget's choices, subscribes
 * ValueChanged to each and applies the stored settings. Start loads the stored values into the
 * widgets. Any change reads all widgets back into GraphicSettings.Current, saves, and reapplies
 * them through the static UpdateVisuals. Widget indices map directly to enum values, booleans and
 * list positions, so the order of choices must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class GraphicsSettingsPanel : MonoBehaviour {
    [Header("Window")]
    public UI_Selection windowModeSelection;
    public UI_Selection resolutionSelection;
    public UI_Selection vSyncSelection;
    public UI_RangedIntSelection targetFrameRateSelection;

    [Header("Quality")]
    public UI_Selection qualitySelection;
    public UI_Selection shadowResolutionSelection;
    public UI_Selection shadowDistanceSelection;
    public UI_Selection bloomSelection;
    public UI_Selection ssaoSelection;
    public UI_Selection hqContrastSelection;
    public UI_Selection sunShaftsSelection;
    public UI_Selection waterDepthEffectsSelection;

    [Header("Effects")]
    public UI_Selection weaponParticleEffectsSelection;
    public UI_Selection bulletImpactEffectsSelection;

    /// <summary>
    /// Distinct width and height pairs. The resolution widget's index is a position in this list.
    /// </summary>
    private List<GraphicSettings.Resolution> resolutions;


    /// <summary>
    /// Applies the stored settings before any Start runs; the widgets are filled with values in
    /// Start.
    /// </summary>
    public void Awake() {
        SetUIData();
        UpdateVisuals(GraphicSettings.Current);
    }

    /// <summary>
    /// An exception while loading values into the widgets is caught and printed. Widgets set before
    /// the failure keep their values.
    /// </summary>
    void Start() {
        try {
            UpdateUI(GraphicSettings.Current);
        }
        catch {
            print("An error occured while loading the graphics settings in the UI!");
        }
    }

    private void SetUIData() {
        //window mode
        windowModeSelection.SetData(new string[] { "Exclusive Fullscreen", "Fullscreen Window", "Maximized Window", "Windowed" });

        resolutions = new List<GraphicSettings.Resolution>();
        // Screen.resolutions can list one size at several refresh rates. Only width and height are
        // kept, and IndexOf skips pairs already in the list, so 1920x1080 at 60 and 144 Hz becomes
        // one entry.
        foreach (UnityEngine.Resolution res in Screen.resolutions) {
            GraphicSettings.Resolution customRes = new GraphicSettings.Resolution(res.width, res.height);
            if (resolutions.IndexOf(customRes) == -1) {
                resolutions.Add(customRes);
            }
        }

        resolutionSelection.SetData(resolutions.Select(n => n.ToString()).ToArray());
        SetBoolValues(vSyncSelection);
        targetFrameRateSelection.SetRange(30, 300);

        // The index is used directly as the Unity quality level, so these six labels assume six
        // quality levels in this order.
        qualitySelection.SetData(new string[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" });
        SetEnumValues(shadowResolutionSelection, typeof(GraphicSettings.ShadowResolution));
        SetEnumValues(shadowDistanceSelection, typeof(GraphicSettings.ShadowDistance));

        SetBoolValues(bloomSelection);

        SetEnumValues(ssaoSelection, typeof(GraphicSettings.SSAOQuality));

        SetBoolValues(hqContrastSelection);
        SetBoolValues(sunShaftsSelection);
        SetBoolValues(waterDepthEffectsSelection);

        //effects
        SetBoolValues(weaponParticleEffectsSelection);
        SetBoolValues(bulletImpactEffectsSelection);

        windowModeSelection.onValueChanged += ValueChanged;
        resolutionSelection.onValueChanged += ValueChanged;
        vSyncSelection.onValueChanged += ValueChanged;
        targetFrameRateSelection.onValueChanged += ValueChanged;
        qualitySelection.onValueChanged += ValueChanged;
        shadowResolutionSelection.onValueChanged += ValueChanged;
        shadowDistanceSelection.onValueChanged += ValueChanged;
        bloomSelection.onValueChanged += ValueChanged;
        ssaoSelection.onValueChanged += ValueChanged;
        hqContrastSelection.onValueChanged += ValueChanged;
        sunShaftsSelection.onValueChanged += ValueChanged;
        waterDepthEffectsSelection.onValueChanged += ValueChanged;
        weaponParticleEffectsSelection.onValueChanged += ValueChanged;
        bulletImpactEffectsSelection.onValueChanged += ValueChanged;
    }

    /// <summary>
    /// GetEnumValues orders the labels by underlying value. UpdateSettings casts the index back,
    /// which assumes values 0, 1, 2 and so on without gaps.
    /// </summary>
    private void SetEnumValues(UI_Selection selection, Type enumType) {
        List<string> list = new List<string>();
        foreach (object item in enumType.GetEnumValues())
        {
            list.Add(item.ToString());
        }
        selection.SetData(list.ToArray());
    }

    private void SetBoolValues(UI_Selection selection) {
        // Off is index 0 and On is index 1, matching the Index == 1 checks in UpdateSettings.
        selection.SetData(new string[] { "Off", "On" });
    }

    /// <summary>
    /// Every widget change saves and applies all settings at once. The frame-rate widget is
    /// disabled while vsync is on, because UpdateVisuals only applies targetFrameRate with vsync
    /// off.
    /// </summary>
    private void ValueChanged() {
        UpdateSettings();

        targetFrameRateSelection.Interactable = !GraphicSettings.Current.vsync;
    }

    public void UpdateUI(GraphicSettings s) {
        windowModeSelection.SetIndexWithoutEvent((int)s.screenMode);
        int index = resolutions.IndexOf(s.resolution);
        // A saved resolution that is not in the list falls back to the last entry.
        if (index == -1) {
            index = resolutions.Count - 1;
        }
        resolutionSelection.SetIndexWithoutEvent(index);
        vSyncSelection.SetIndexWithoutEvent(s.vsync ? 1 : 0);
        targetFrameRateSelection.SetIndexFromInt(s.targetFrameRate);
        targetFrameRateSelection.Interactable = !s.vsync;

        qualitySelection.SetIndexWithoutEvent(s.qualityLevel);
        shadowResolutionSelection.SetIndexWithoutEvent((int)s.shadowResolution);
        shadowDistanceSelection.SetIndexWithoutEvent((int)s.shadowDistance);
        bloomSelection.SetIndexWithoutEvent(s.bloom ? 1 : 0);
        ssaoSelection.SetIndexWithoutEvent((int)s.ssao);
        hqContrastSelection.SetIndexWithoutEvent(s.contrastEnhance ? 1 : 0);
        sunShaftsSelection.SetIndexWithoutEvent(s.sunShafts ? 1 : 0);
        waterDepthEffectsSelection.SetIndexWithoutEvent(s.waterDepthEffects ? 1 : 0);

        weaponParticleEffectsSelection.SetIndexWithoutEvent(s.weaponParticleEffects ? 1 : 0);
        bulletImpactEffectsSelection.SetIndexWithoutEvent(s.bulletImpactEffects ? 1 : 0);
    }

    /// <summary>
    /// Requires SetUIData to have run first, since the resolution index is looked up in
    /// resolutions.
    /// </summary>
    public void UpdateSettings() {
        GraphicSettings settings = GraphicSettings.Current;

        settings.screenMode = (FullScreenMode)windowModeSelection.Index;
        settings.resolution = resolutions[resolutionSelection.Index];
        settings.vsync = vSyncSelection.Index == 1;
        settings.targetFrameRate = targetFrameRateSelection.Value;

        settings.qualityLevel = qualitySelection.Index;
        settings.shadowResolution = (GraphicSettings.ShadowResolution)shadowResolutionSelection.Index;
        settings.shadowDistance = (GraphicSettings.ShadowDistance)shadowDistanceSelection.Index;
        settings.bloom = bloomSelection.Index == 1;
        settings.ssao = (GraphicSettings.SSAOQuality)ssaoSelection.Index;
        settings.contrastEnhance = hqContrastSelection.Index == 1;
        settings.sunShafts = sunShaftsSelection.Index == 1;
        settings.waterDepthEffects = waterDepthEffectsSelection.Index == 1;

        settings.weaponParticleEffects = weaponParticleEffectsSelection.Index == 1;
        settings.bulletImpactEffects = bulletImpactEffectsSelection.Index == 1;

        // Writes back to Current, then saves, before the values are applied.
        GraphicSettings.Current = settings;
        GraphicSettings.Current.Save();

        UpdateVisuals(GraphicSettings.Current);
    }

    /// <summary>
    /// Static, so Awake can apply the saved settings without reading any widgets.
    /// </summary>
    public static void UpdateVisuals(GraphicSettings settings) {
        Screen.SetResolution(settings.resolution.width, settings.resolution.height, settings.screenMode);

        QualitySettings.SetQualityLevel(settings.qualityLevel);
        QualitySettings.vSyncCount = settings.vsync ? 1 : 0;
        // Unity ignores targetFrameRate while vSyncCount is above zero, so it is only set with
        // vsync off.
        if (!settings.vsync) {
            Application.targetFrameRate = settings.targetFrameRate;
        }

        QualitySettings.SetQualityLevel(settings.qualityLevel);
        QualitySettings.vSyncCount = settings.vsync ? 1 : 0;
        // Shadow resolution and distance are set after SetQualityLevel, which resets them to that
        // level's defaults.
        QualitySettings.shadowResolution = settings.shadowResolution.ToUnityEnum();
        QualitySettings.shadowDistance = settings.shadowDistance.ToFloat();

        //check all effects
        CameraImageEffects imgEffects = FindObjectOfType<CameraImageEffects>();
        if (imgEffects != null) imgEffects.SetupEffects();
    }
}
