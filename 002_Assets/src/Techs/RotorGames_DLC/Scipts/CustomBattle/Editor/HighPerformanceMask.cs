/*
 * Shows only the children of the first child whose world y lies inside this RectTransform's
 * vertical extent, widened by half an item height on each side. Each frame it switches them on or
 * off. Awake measures the extent once from the world corners, so moving the mask later does not
 * update it. Start collects the items after a 0.25 second delay, so only rows that exist by then
 * are managed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class HighPerformanceMask : MonoBehaviour
{
	private RectTransform rt;
	List<RectTransform> items = new List<RectTransform>();
	List<CanvasRenderer> itemRenderer = new List<CanvasRenderer>();
	private Vector3[] corners = new Vector3[4];
	private float min;
	private float max;

	private void Awake()
    {
		rt = gameObject.GetComponent<RectTransform>();
        rt.GetWorldCorners(corners);
		// Takes the lowest and highest y of the four world corners.
		min = corners[0].y;
		max = min;
		for(int i = 1; i < corners.Length; i++)
        {
			if (corners[i].y < min)
			{
				min = corners[i].y;
			}
			if (corners[i].y > max)
			{
				max = corners[i].y;
			}
		}
    }

	private void Start()
	{
		this.SuperInvoke(() =>
		{
			for (int i = 0; i < gameObject.transform.GetChild(0).childCount; i++)
			{
				items.Add(gameObject.transform.GetChild(0).GetChild(i) as RectTransform);
				itemRenderer.Add(gameObject.transform.GetChild(0).GetChild(i).GetComponent<CanvasRenderer>());
			}
			if(items != null && items.Count > 0)
            {
				// Pads the band by half the first item's height on each side; with 40-high rows it
				// grows by 20 on each side, so partly visible rows stay active.
				min -= items[0].rect.height * 0.5f;
				max += items[0].rect.height * 0.5f;
			}
		},
		0.25f);
    }

	private void Update()
    {
        for(int i = 0; i < items.Count; i++)
        {
			if (items[i].position.y < min || items[i].position.y > max)
			{
				if (items[i].gameObject.activeInHierarchy)
				{
					items[i].gameObject.SetActive(false);
				}
			}
			else
            {
				if (!items[i].gameObject.activeInHierarchy)
				{
					items[i].gameObject.SetActive(true);
				}
			}
		}
    }
}
