using UnityEngine;

namespace AncientWarfare3.Host
{
	// The main menu scene: the MainMenu script and the settings panel it holds (closed when the menu opens).
	public static class MainMenuSceneBuilder
	{
		public static void Build()
		{
			GameObject settings = new GameObject("SettingsPanel", typeof(RectTransform));
			settings.SetActive(false);
			new GameObject("MainMenu").AddComponent<MainMenu>().settingsPanel = settings;
		}
	}
}
