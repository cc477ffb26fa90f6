/*
 * Bakes a realtime reflection probe into a cubemap RenderTexture and exposes the result through a
 * static instance set in Awake. Bake adds the probe on first use, fits it to the given bounds and
 * starts a scripted render. Update then polls the render id and turns the probe off once
 * FinishedRendering is true.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ReflectionBaker : MonoBehaviour
{
    public static ReflectionBaker instance;

    private RenderTexture reflectionTexture;
    private ReflectionProbe probe;

    private int currentRenderId = -1;

    public bool FinishedRendering
    {
        get
        {
            // Stays false before the first Bake, because the render id starts at -1.
            return (currentRenderId != -1 && probe != null && probe.IsFinishedRendering(currentRenderId));
        }
    }

    public RenderTexture Texture
    {
        get
        {
            return reflectionTexture;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    public void Bake(int resolution, Bounds bounds)
    {
        if (probe == null)
        {
            probe = gameObject.AddComponent<ReflectionProbe>();
        }

        transform.position = bounds.center;
        probe.size = bounds.size;
        probe.mode = ReflectionProbeMode.Realtime;
        probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
        probe.resolution = resolution;
        probe.farClipPlane = 2000;
        probe.enabled = true;

        reflectionTexture = new RenderTexture(resolution, resolution, 24);
        reflectionTexture.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        // FinishedRendering polls the id returned here.
        currentRenderId = probe.RenderProbe(reflectionTexture);
    }

    private void Update()
    {
        if (probe != null && FinishedRendering)
        {
            probe.enabled = false;
        }
    }

    [ContextMenu("BakeDefault")]
    void BakeDefault()
    {
        // Context-menu bake at 256 px per face over a 300 × 100 × 300 box centered at (150, 0,
        // 150).
        Bake(256, new Bounds(new Vector3(150, 0, 150), new Vector3(300, 100, 300)));
    }

    private void OnDestroy()
    {
        if (reflectionTexture != null)
        {
            Destroy(reflectionTexture);
        }
    }
}
