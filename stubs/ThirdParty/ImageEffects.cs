// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): plain, holds what is set, renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour
    {
        public float bloomIntensity = 0.5f;
        public float bloomThreshold = 0.5f;
    }

    public class SunShafts : MonoBehaviour
    {
        public Transform sunTransform;
        public Color sunColor = Color.white;
    }

    public class ContrastEnhance : MonoBehaviour { }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity = 0.036f;
        public float chromaticAberration = 0.2f;
        public float blur = 0f;
        public float blurDistance = 2.5f;
    }

    public class ScreenOverlay : MonoBehaviour
    {
        public enum OverlayBlendMode { Additive = 0, ScreenBlend = 1, Multiply = 2, Overlay = 3, AlphaBlend = 4 }
    }

    public class CameraMotionBlur : MonoBehaviour { }

    public class BlurOptimized : MonoBehaviour
    {
        public float blurSize = 1f;
    }
}
