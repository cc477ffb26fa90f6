using UnityEngine;
using UnityEngine.UI;

namespace AncientWarfare3.Host
{
	// The main menu scene: the MainMenu script, the settings panel it holds (closed when the menu opens) and the
	// workshop loaders it starts, each with the text showing how many items are left.
	public static class MainMenuSceneBuilder
	{
		public static void Build()
		{
			GameObject settings = new GameObject("SettingsPanel", typeof(RectTransform));
			settings.SetActive(false);
			MainMenu menu = new GameObject("MainMenu").AddComponent<MainMenu>();
			menu.settingsPanel = settings;
			menu.customUnitWorkshopLoader = Loader<CustomUnitWorkshopLoader>(out Text unitsLeft);
			menu.customUnitWorkshopLoader.leftAmountText = unitsLeft;
			menu.customPrefabWorkshopLoader = Loader<CustomPrefabWorkshopLoader>(out Text prefabsLeft);
			menu.customPrefabWorkshopLoader.leftPrefabAmount = prefabsLeft;
		}

		static T Loader<T>(out Text leftAmount) where T : Component
		{
			GameObject loader = new GameObject(typeof(T).Name, typeof(RectTransform));
			loader.SetActive(false);
			leftAmount = new GameObject("LeftAmount", typeof(RectTransform)).AddComponent<Text>();
			leftAmount.transform.SetParent(loader.transform, false);
			return loader.AddComponent<T>();
		}
	}
}
