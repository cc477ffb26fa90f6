// Stand-in for the Unity engine (UnityEngine.Rendering enums): plain values, nothing renders.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity also has TwoSided = 2; this stub does not.
    /// </summary>
    public enum ShadowCastingMode { Off = 0, On = 1, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum GraphicsDeviceType { Null = 4, Metal = 16 }
    public enum RenderingThreadingMode { Direct = 0, SingleThreaded = 1, MultiThreaded = 2, Jobified = 3, NativeGraphicsJobs = 4, NativeGraphicsJobsWithoutRenderThread = 5 }
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1 }
    public enum ReflectionProbeRefreshMode { OnAwake = 0, ViaScripting = 2 }
    public enum TextureDimension { Tex2D = 2, Cube = 4 }
}
