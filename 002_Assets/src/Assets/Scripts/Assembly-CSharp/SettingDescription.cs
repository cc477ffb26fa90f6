/*
 * Shows description in the assigned SettingDescriptionPanel while the pointer hovers this element
 * and hides it on exit; with no panel assigned, both do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SettingDescription : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		if (this.panel != null)
		{
			this.panel.Show(this.description);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (this.panel != null)
		{
			this.panel.Hide();
		}
	}

	/// <summary>
	/// Run from the inspector's context menu, this fills description from a TextTooltip on the same
	/// object, if there is one.
	/// </summary>
	[ContextMenu("CopyFromTooltip")]
	private void CopyFromTooltip()
	{
		TextTooltip component = base.gameObject.GetComponent<TextTooltip>();
		if (component != null)
		{
			this.description = component.text;
		}
	}

	public SettingDescriptionPanel panel;

	[TextArea(5, 5)]
	public string description;
}
