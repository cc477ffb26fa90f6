using UnityEngine;

namespace AncientWarfare3.Host
{
	// The first scene: only the PreloadingSceneManager, which creates the Steam instance and loads the loading scene.
	public static class PreloadingSceneBuilder
	{
		public static void Build()
		{
			new GameObject("PreloadingSceneManager").AddComponent<PreloadingSceneManager>();
		}
	}
}
