/*
 * Binds a ranged-int UI selection to a PlayerPrefs key and to a static field of Settings that is
 * found by name through reflection. On first run it seeds the key from the selection's current
 * value.
 */
using UnityEngine;

public class SelectionRangedIntPlayerPrefs : MonoBehaviour
{
	private void Start()
	{
		this.selection = base.gameObject.GetComponent<UI_RangedIntSelection>();
		this.selection.invokeEventsIfHolding = true;
		if (!PlayerPrefs.HasKey(this.playerPrefsValue))
		{
			PlayerPrefs.SetInt(this.playerPrefsValue, this.selection.Value);
		}
		{
			this.selection.SetIndexFromInt(PlayerPrefs.GetInt(this.playerPrefsValue));
			this.selection.onValueChanged += delegate()
			{
				PlayerPrefs.SetInt(this.playerPrefsValue, this.selection.Value);
				// settingsVariableName must name a public static field of Settings that can hold
				// an int.
				typeof(Settings).GetField(this.settingsVariableName).SetValue(null, this.selection.Value);
			};
		}
		typeof(Settings).GetField(this.settingsVariableName).SetValue(null, this.selection.Value);
	}

	public string playerPrefsValue;

	public string settingsVariableName;

	private UI_RangedIntSelection selection;
}
