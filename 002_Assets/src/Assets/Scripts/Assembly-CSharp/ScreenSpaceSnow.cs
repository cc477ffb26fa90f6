/*
 * A camera image effect that runs each rendered frame through a snow material. It passes the
 * material a texture, a tint, a tiling scale, the camera-to-world matrix and two 0–1 thresholds.
 * OnEnable builds the material and asks the camera for a depth-normals texture, then pushes the
 * parameters through ValueChanged. OnRenderImage pushes the same parameters again every frame
 * before blitting.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ScreenSpaceSnow : MonoBehaviour
{
	public Texture2D snowTexture;
	public float snowTextureScale = 1.0f;
	public Color snowColor = Color.white;
	[Range(0, 1)]
	public float topThreshold = 0.6f;
	[Range(0, 1)]
	public float bottomThreshold = 0.0f;

	Material material;

	Camera cam;

	void OnEnable()
	{
		material = new Material(Shader.Find("Custom/ImageEffects/ScreenSpaceSnow"));
		cam = gameObject.GetComponent<Camera>();
		// OR-ing keeps any depth texture modes that other components have already requested.
		cam.depthTextureMode |= DepthTextureMode.DepthNormals;

		ValueChanged();
	}

	public void ValueChanged()
	{
		material.SetTexture("_SnowTexture", snowTexture);
		material.SetFloat("_SnowTextureScale", snowTextureScale);
		material.SetMatrix("_CamToWorld", cam.cameraToWorldMatrix);
		material.SetColor("_SnowColor", snowColor);
		material.SetFloat("_BottomThreshold", bottomThreshold);
		material.SetFloat("_TopThreshold", topThreshold);
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetTexture("_SnowTexture", snowTexture);
		material.SetFloat("_SnowTextureScale", snowTextureScale);
		material.SetMatrix("_CamToWorld", cam.cameraToWorldMatrix);
		material.SetColor("_SnowColor", snowColor);
		material.SetFloat("_BottomThreshold", bottomThreshold);
		material.SetFloat("_TopThreshold", topThreshold);
		Graphics.Blit(source, destination, material);
	}
}
