using UnityEngine;

// Opens the settings panel (SettingsButton) and closes it (SettingsPanel's close button), saving the settings.
public class SettingsPanelManager : MonoBehaviour
{
	public static SettingsPanelManager Instance { get; private set; }

	public GameObject settingsPanel;

	private void Awake()
	{
		SettingsPanelManager.Instance = this;
	}

	public void ShowPanel()
	{
		this.settingsPanel.SetActive(true);
	}

	public void HidePanel()
	{
		this.settingsPanel.SetActive(false);
		PlayerPrefs.Save();
	}
}
