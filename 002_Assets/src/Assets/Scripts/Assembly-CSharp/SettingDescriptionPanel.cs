using UnityEngine;
using UnityEngine.UI;

// Shows the description of the setting under the mouse (SettingDescription).
public class SettingDescriptionPanel : MonoBehaviour
{
	public Text descriptionText;

	public void Show(string description)
	{
		descriptionText.text = description;
		base.gameObject.SetActive(true);
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}
}
