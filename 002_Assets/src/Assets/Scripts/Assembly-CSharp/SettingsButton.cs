/*
 * Opens the settings panel through SettingsPanelManager's shared instance when this object's
 * Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour
{
	private void Awake()
	{
		base.gameObject.GetComponent<Button>().onClick.AddListener(delegate()
		{
			SettingsPanelManager.Instance.ShowPanel();
		});
	}
}
