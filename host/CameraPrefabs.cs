using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace AncientWarfare3.Host
{
	// The camera settings CameraImageEffects blends between by day and night (their bloom), the day one also the camera the
	// unit creator copies to draw unit icons: a main camera with the image effects CameraImageEffects sets up.
	public static class CameraPrefabs
	{
		public static void Register()
		{
			Resources.RegisterPrefab("Prefabs/CameraSettings/Main Camera", MainCamera);
			Resources.RegisterPrefab("Prefabs/CameraSettings/NightCamera", NightCamera);
		}

		static GameObject MainCamera()
		{
			GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener), typeof(HBAO), typeof(Bloom), typeof(ContrastEnhance), typeof(SunShafts));
			camera.tag = "MainCamera";
			return camera;
		}

		static GameObject NightCamera()
		{
			GameObject camera = new GameObject("NightCamera", typeof(Camera), typeof(Bloom));
			camera.GetComponent<Bloom>().bloomIntensity = 1f;
			return camera;
		}
	}
}
