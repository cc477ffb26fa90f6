/*
 * Holds the player's graphics options as a serializable record that BaseSettings loads and saves
 * under the file name graphics, with the live instance in Current. Default builds a new instance
 * on every access from the current screen resolution, a fullscreen window, no vsync, 120 fps and
 * the highest listed shadow options. The extension class turns the stored enums into engine
 * values: shadow distances in world units and the engine's shadow resolution.
 */
using UnityEngine;

[System.Serializable]
public class GraphicSettings : BaseSettings {

    public Resolution resolution;
    public FullScreenMode screenMode;
    public bool vsync;
    public int targetFrameRate;
    public int qualityLevel;
    public ShadowResolution shadowResolution;
    public ShadowDistance shadowDistance;
    public bool bloom;
    public SSAOQuality ssao;
    public bool contrastEnhance;
    public bool sunShafts;
    public bool waterDepthEffects;
    public bool weaponParticleEffects;
    public bool bulletImpactEffects;

    public static GraphicSettings Current { get; set; }
    public static GraphicSettings Default { get { return GetDefaultSettings(); } }

    protected override string FileName => "graphics";

    private static GraphicSettings GetDefaultSettings () {
        GraphicSettings graphics = new GraphicSettings ();
        graphics.resolution = new Resolution (Screen.currentResolution.width, Screen.currentResolution.height);
        graphics.screenMode = FullScreenMode.FullScreenWindow;
        graphics.vsync = false;
        graphics.targetFrameRate = 120;
        graphics.qualityLevel = 5; //Ultra
        graphics.shadowResolution = ShadowResolution.High;
        graphics.shadowDistance = ShadowDistance.Ultra;
        graphics.bloom = true;
        graphics.ssao = SSAOQuality.Medium;
        graphics.contrastEnhance = true;
        graphics.sunShafts = true;
        graphics.waterDepthEffects = true;
        graphics.weaponParticleEffects = true;
        graphics.bulletImpactEffects = true;
        return graphics;
    }

    /// <summary>
    /// Both wrappers fix the generic type to GraphicSettings so callers need no type argument.
    /// </summary>
    public GraphicSettings Load () => Load<GraphicSettings> ();

    public void Save () => Save<GraphicSettings> (this);

    [System.Serializable]
    public struct Resolution {
        public int width;
        public int height;

        public Resolution (int width, int height) {
            this.width = width;
            this.height = height;
        }

        public override string ToString () {
            return width + "x" + height;
        }
    }

    public enum ShadowResolution {
        Low,
        Medium,
        High
    }

    public enum ShadowDistance {
        Low,
        Medium,
        High,
        Ultra
    }

    /// <summary>
    /// Off is the first value, so a zero-initialised field means SSAO off.
    /// </summary>
    public enum SSAOQuality {
        Off,
        VeryLow,
        Low,
        Medium,
        High
    }
}

public static class GraphicSettingsEnumExtensions {
    /// <summary>
    /// Maps each distance level to a shadow distance: Low 20, Medium 40, High 70 and Ultra 150; an
    /// unlisted value logs and returns 0.
    /// </summary>
    public static float ToFloat (this GraphicSettings.ShadowDistance distance) {
        switch (distance) {
        case GraphicSettings.ShadowDistance.Low:
            return 20F;
        case GraphicSettings.ShadowDistance.Medium:
            return 40F;
        case GraphicSettings.ShadowDistance.High:
            return 70F;
        case GraphicSettings.ShadowDistance.Ultra:
            return 150F;
        default:
            Debug.Log ("Missing switch label!");
            return 0F;
        }
    }

    /// <summary>
    /// Maps one to one onto the engine's enum; an unlisted value logs and falls back to Low.
    /// </summary>
    public static UnityEngine.ShadowResolution ToUnityEnum (this GraphicSettings.ShadowResolution res) {
        switch (res) {
        case GraphicSettings.ShadowResolution.Low:
            return UnityEngine.ShadowResolution.Low;
        case GraphicSettings.ShadowResolution.Medium:
            return UnityEngine.ShadowResolution.Medium;
        case GraphicSettings.ShadowResolution.High:
            return UnityEngine.ShadowResolution.High;
        default:
            Debug.Log ("Missing switch label!");
            return UnityEngine.ShadowResolution.Low;
        }
    }
}
