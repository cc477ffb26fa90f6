/*
 * Keeps a UI_Selection index in PlayerPrefs and mirrors it into the public static Settings field
 * named settingsVariableName, looked up by reflection.
 */
using System.Reflection;
using UnityEngine;

public class IntSelectionPlayerPrefs : MonoBehaviour
{
	public string playerPrefsValue;

	public string settingsVariableName;

	private UI_Selection selection;

	private void Start()
	{
		selection = base.gameObject.GetComponent<UI_Selection>();
		// A missing key is seeded with the selection's current index, so the first run keeps the
		// scene's default.
		if (!PlayerPrefs.HasKey(playerPrefsValue))
		{
			PlayerPrefs.SetInt(playerPrefsValue, selection.Index);
		}
		selection.SetIndexWithoutEvent(PlayerPrefs.GetInt(playerPrefsValue));
		selection.onValueChanged += delegate
		{
			PlayerPrefs.SetInt(playerPrefsValue, selection.Index);
			typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Index);
		};
		typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Index);
	}
}
