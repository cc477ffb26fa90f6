/*
 * Fills a tooltip with a row of tag labels cloned from tagPrefab, each sized to its padded text
 * and placed side by side, then sets the tooltip's width to the row's total width.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitVariationCustomTooltip : CustomTooltipContent
{
	public RectTransform tagPrefab;

	private RectTransform thisRt;

	private void Awake()
	{
		thisRt = base.gameObject.GetComponent<RectTransform>();
	}

	public override void SetData(object data)
	{
		// data must be a string array. For example, labels 40 and 60 wide get their centers at 20
		// and 70, and the tooltip becomes 100 wide.
		string[] tags = (string[])data;
		float x = 0f;
		for (int i = 0; i < tags.Length; i++)
		{
			RectTransform component = Object.Instantiate(tagPrefab.gameObject, tagPrefab.parent).GetComponent<RectTransform>();
			Text componentInChildren = component.gameObject.GetComponentInChildren<Text>();
			componentInChildren.text = " " + tags[i] + " ";
			component.sizeDelta = new Vector2(componentInChildren.preferredWidth, component.sizeDelta.y);
			component.anchoredPosition = new Vector2(x + component.sizeDelta.x * 0.5f, (0f - component.sizeDelta.y) * 0.5f);
			x += component.sizeDelta.x;
			component.gameObject.SetActive(value: true);
		}
		thisRt.sizeDelta = new Vector2(x, thisRt.sizeDelta.y);
	}
}
