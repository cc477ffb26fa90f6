/*
 * Builds one clickable row per entry of objects inside the ScrollRect content when Start runs,
 * then highlights the selected row. Clicking a row passes that entry's id to SelectItem, which
 * finds its position, recolours the rows and raises onSelectionChanged. CurrentId turns the stored
 * position back into an id. objects must be assigned before Start, because DrawList reads it then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class EquipmentPanelScrollView : MonoBehaviour
{
	public GameObject itemPrefab;
	public Color highlightedColor;
	ScrollRect scrollRect;
	List<RectTransform> items = new List<RectTransform>();

	[HideInInspector]
	public EquipmentDatabase.ED_Object[] objects;
	/// <summary>
	/// Position in objects and items, not an id; starting at 0 highlights the first row.
	/// </summary>
	int index = 0;


	void Start()
	{
		scrollRect = gameObject.GetComponent<ScrollRect>();
		DrawList();
		UpdateVisuals();
	}

	void DrawList()
	{
		items.Clear();
		for (int i = 0; i < objects.Length; i++)
		{
			RectTransform rt = GameObject.Instantiate(itemPrefab).GetComponent<RectTransform>();
			rt.transform.SetParent(scrollRect.content);
			// Rows stack downward 2 units apart: with a row height of 30, row 2 sits 64 below the
			// prefab's position.
			rt.localPosition = itemPrefab.GetComponent<RectTransform>().localPosition + new Vector3(0, -(i) * (rt.sizeDelta.y + 2));
			rt.localScale = new Vector3(1, 1, 1);

			rt.GetChild(0).GetComponent<Image>().sprite = null;
			rt.GetChild(0).GetComponent<Image>().sprite = objects[i].icon;
			rt.GetComponentInChildren<Text>().text = objects[i].name;
			// Copies i so each click handler keeps its own row.
			int ii = i;

            rt.GetComponent<Button>().onClick.AddListener(() =>
			{
				SelectItem(objects[ii].id);
			});
			items.Add(rt);
		}
		// Content height covers every row, e.g. 5 rows of height 30 give 160.
		scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, objects.Length * (itemPrefab.GetComponent<RectTransform>().sizeDelta.y + 2));
	}

	void UpdateVisuals()
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (i != index)
			{
				items[i].GetComponent<Image>().color = itemPrefab.GetComponent<Image>().color;
			}
			else
            {
                items[i].GetComponent<Image>().color = highlightedColor;
			}
		}
	}

	public void SelectItem(int id)
	{
		for (int i = 0; i < objects.Length; i++)
		{
			if (objects[i].id == id)
			{
				index = i;
				UpdateVisuals();
				if (onSelectionChanged != null)
				{
					onSelectionChanged();
				}
                // Stops at the first match, so with duplicate ids the earliest entry is selected.
                break;
			}
		}
	}

	public delegate void SelectionChanged();
	public event SelectionChanged onSelectionChanged;

	public int CurrentId
	{
		get
        {
            // Returns -1 when the stored position is past the end, for example when objects is
            // empty.
            if (index >= objects.Length)
            {
                return -1;
            }
            return objects[index].id;
		}
	}
}
