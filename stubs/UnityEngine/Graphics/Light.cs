// Stand-in for the Unity engine (UnityEngine.Light, LightType, RenderSettings, FogMode, Projector, ReflectionProbe): plain, hold what is set, light and project nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum FogMode { Exponential = 2, ExponentialSquared = 3 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
    }

    public static class RenderSettings
    {
        static Light s_Sun;

        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);

        // The light set as the sun, else (as Unity's lighting does) a directional light of the scene.
        public static Light sun
        {
            get
            {
                if (s_Sun != null) return s_Sun;
                foreach (Light l in Object.FindObjectsOfType<Light>())
                    if (l.type == LightType.Directional) return l;
                return null;
            }
            set { s_Sun = value; }
        }
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public float aspectRatio { get; set; } = 1f;
        public int ignoreLayers { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
        int m_Renders;

        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public int resolution { get; set; } = 128;
        public float farClipPlane { get; set; } = 1000f;

        // Nothing is rendered, so every render is finished at once.
        public int RenderProbe(RenderTexture targetTexture = null) => ++m_Renders;
        public bool IsFinishedRendering(int renderId) => true;
    }
}
