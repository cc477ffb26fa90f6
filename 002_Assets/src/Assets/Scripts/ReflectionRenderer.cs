/*
 * Context-menu helper that makes the +Y face, mip 0, of the baked reflection cubemap the active
 * render target; it needs ReflectionBaker.instance to be set.
 */
using UnityEngine;

public class ReflectionRenderer : MonoBehaviour {

    [ContextMenu("Setup")]
    void Setup()
    {
        var reflectionTexture = ReflectionBaker.instance.Texture;

        RenderTexture ren = new RenderTexture(reflectionTexture.width, reflectionTexture.height, reflectionTexture.depth);

        Graphics.SetRenderTarget(reflectionTexture, 0, CubemapFace.PositiveY);
    }
}
