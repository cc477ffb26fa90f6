/*
 * Cycles a button's child image and optional tooltip through a list of icon and text entries, one
 * step per click. onValueChanged is raised on every index change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class IconSwitchButton : MonoBehaviour
{
	[Serializable]
	public class SwitchButtonData
	{
		public Sprite icon;

		public string tooltipText;
	}

	public delegate void ValueChanged();

	public SwitchButtonData[] data;

	private TextTooltip tooltip;

	private Image image;

	private int index;

	public int Index => index;

	public event ValueChanged onValueChanged;

	private void Awake()
	{
		// Without an image or any data the component disables itself before the click listener is
		// added, so clicks never reach SetIndex.
		image = base.gameObject.GetComponentInFirstChildRow<Image>();
		if (image == null)
		{
			Debug.LogError("IconSwitchButton requires a child image to work!");
			base.enabled = false;
			return;
		}
		if (data.Length == 0)
		{
			Debug.LogError("IconSwitchButton requires a data to work!");
			base.enabled = false;
			return;
		}
		tooltip = base.gameObject.GetComponent<TextTooltip>();
		base.gameObject.GetComponent<Button>().onClick.AddListener(delegate
		{
			IncreaseIndex();
		});
		UpdateVisuals();
	}

	private void IncreaseIndex()
	{
		SetIndex(index + 1);
	}

	private void UpdateVisuals()
	{
		image.sprite = null;
		image.sprite = data[index].icon;
		if (tooltip != null)
		{
			tooltip.SetTextAndUpdate(data[index].tooltipText);
		}
	}

	public void SetIndex(int _i)
	{
		// Out-of-range values fall back to 0 rather than wrapping. With 3 entries, a click from
		// index 2 gives 0, and SetIndex(-1) also gives 0.
		index = _i;
		if (index >= data.Length)
		{
			index = 0;
		}
		if (index < 0)
		{
			index = 0;
		}
		UpdateVisuals();
		if (this.onValueChanged != null)
		{
			this.onValueChanged();
		}
	}
}
