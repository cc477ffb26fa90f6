using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//lista endless ktora wyglada jak zwykly scroll
[RequireComponent(typeof(ScrollRect))]
public class UI_ListView : MonoBehaviour {
	public UI_ListViewItem itemPrefab;
	public Color defaultColor;
	public Color selectedColor;
	public float itemMargin = 2;
	public bool colorizeSelectedItem = true;
	public bool multiselect;
	public bool updateInUpdate;
	public bool allowItemResize; //allows items to resize themselfs (call UpdateItemSize with delta), but it costs performance

	public ScrollRect Sr { get { return sr; } }
	protected ScrollRect sr;
	protected RectTransform contentRt;
	protected List<UI_ListViewItem> items = new List<UI_ListViewItem>();

	public List<UI_ListViewItemData> data = new List<UI_ListViewItemData>();
	float height;
	protected float min, max;
	protected float lastNormalizedPos;
	float startYPos, xPos;
	protected int selectedId = -1;
	protected List<int> selectedIds = new List<int>();
	public int SelectedId { get { return selectedId; } }
	public event ItemSelected onItemSelected;
	public UI_ListViewItemData SelectedItemData { get { if (selectedId < 0 || multiselect) { return null; } return data[selectedId]; } }
	public UI_ListViewItemData[] SelectedItemDatas { get {
			UI_ListViewItemData[] d = new UI_ListViewItemData[selectedIds.Count];
			for (int i = 0; i < d.Length; i++) {
				d[i] = data[selectedIds[i]];
			}
			return d;
		} 
	}
	public abstract class UI_ListViewItemData {
		public abstract void DrawItem(UI_ListViewItem item, bool isSelected, int index);
	}
	public delegate void ItemSelected(UI_ListViewItemData data);
	protected bool init = false;

	protected virtual void Awake() {
		if (init) { return; }

		init = true;

		sr = gameObject.GetComponent<ScrollRect>();

		sr.onValueChanged.AddListener((a) => {
			if (updateInUpdate) { return; }

			// A falling normalized position means scrolling down. Items pushed above the top jump
			// forward by the pool size, and in the other branch items below the bottom jump back.
			if (lastNormalizedPos > sr.verticalNormalizedPosition) {
				for (int i = 0; i < items.Count; i++) {
					// The id bound keeps a recycled item inside data. min is the threshold where
					// the item's centre sits half an item height above the content top.
					if (items[i].id + items.Count < data.Count && items[i].rectTransform.localPosition.y + sr.content.localPosition.y > min) {
						if (allowItemResize) { items[i].ResetHeight(); }
						items[i].id += items.Count;
						PlaceItemToId(items[i]);
						Colorize();
					}
				}
			} else {
				for (int i = 0; i < items.Count; i++) {
					if (items[i].id - items.Count >= 0 && items[i].rectTransform.localPosition.y + sr.content.localPosition.y < max) {
						if (allowItemResize) { items[i].ResetHeight(); }
						items[i].id -= items.Count;
						PlaceItemToId(items[i]);
						Colorize();
					}
				}
			}

			lastNormalizedPos = sr.verticalNormalizedPosition;
		});

		// Centre of the first row, one margin below the top. For example, height 40 and margin 2
		// give -22.
		startYPos = -itemPrefab.GetComponent<RectTransform>().sizeDelta.y * .5f - itemMargin;
	}

	protected virtual void Update() {
		if (!updateInUpdate) { return; }

		for (int i = 0; i < items.Count; i++) {
			if (items[i].id + items.Count < data.Count && items[i].rectTransform.localPosition.y + sr.content.localPosition.y > min) {
				if (allowItemResize) { items[i].ResetHeight(); }
				items[i].id += items.Count;
				PlaceItemToId(items[i]);
				Colorize();
			}

			if (items[i].id - items.Count >= 0 && items[i].rectTransform.localPosition.y + sr.content.localPosition.y < max) {
				if (allowItemResize) { items[i].ResetHeight(); }
				items[i].id -= items.Count;
				PlaceItemToId(items[i]);
				Colorize();
			}
		}
	}

	/// <summary>
	/// Triggers item selected event
	/// </summary>
	/// <param name="data"></param>
	public void InvokeOnItemSelected(UI_ListViewItemData data) {
		onItemSelected?.Invoke(data);
	}

	/// <summary>
	/// Sets data to listview, clears everything if null
	/// </summary>
	/// <param name="data"></param>
	public virtual void SetData(List<UI_ListViewItemData> data) {
		// SetData may run before Unity calls Awake, and setup must happen first.
		if (!init) { Awake(); }

		this.data = data;

		//Remove everything
		for (int i = items.Count-1; i >= 0; i--) {
			Destroy(items[i].gameObject);
		}
		items.Clear();

		selectedId = -1;
		selectedIds.Clear();

		// A null list is swapped for an empty one, so later code can always read data.Count.
		if (data == null) {
			this.data = new List<UI_ListViewItemData>();
		}

		PrepareDrawing();
	}

	protected virtual void PrepareDrawing() {
		float itemHeight = itemPrefab.GetComponent<RectTransform>().rect.height;

		xPos = itemPrefab.GetComponent<RectTransform>().localPosition.x;

		min = itemHeight * .5f;
		// max mirrors min: half an item height below the bottom edge of the viewport.
		max = -sr.viewport.rect.height - itemHeight * .5f;

		// For example, 10 rows of height 40 with margin 2 give 2 + 10 * 42 = 422.
		height = itemMargin + data.Count * (itemHeight + itemMargin);
		sr.content.sizeDelta = new Vector2(sr.content.sizeDelta.x, height);

		//Instantiate objects
		int itemsToInstantiate = Mathf.FloorToInt(sr.viewport.rect.height / (itemPrefab.GetComponent<RectTransform>().sizeDelta.y + itemMargin)) + 2;
		for (int i = 0; i < itemsToInstantiate && i < data.Count; i++) {
			UI_ListViewItem item = Instantiate(itemPrefab.gameObject).GetComponent<UI_ListViewItem>();
			item.rectTransform.SetParent(sr.content);
			item.rectTransform.localScale = new Vector3(1, 1, 1);
			items.Add(item);
		}

		//Update all
		sr.verticalNormalizedPosition = 1;
		lastNormalizedPos = 1;

		UpdateAllItems();

		Colorize();
	}

	/// <summary>
	/// Updates all items, content must be visible for all of them
	/// </summary>
	protected virtual void UpdateAllItems() {
		float currentY = startYPos;
		
		//Update all
		for (int i = 0; i < items.Count; i++) {
			items[i].rectTransform.anchoredPosition = new Vector2(xPos, currentY);
			currentY -= items[i].rectTransform.sizeDelta.y + itemMargin;
			data[i].DrawItem(items[i], IsItemSelected(items[i]), items[i].id);
			items[i].id = i;
			items[i].listView = this;
		}
	}

	/// <summary>
	/// Update all visible item datas. (visible only)
	/// </summary>
	public virtual void ForceDrawAllItems() {
		for (int i = 0; i < items.Count; i++) {
			// data is indexed by pooled ids, so every item id must be below data.Count.
			data[items[i].id].DrawItem(items[i], IsItemSelected(items[i]), items[i].id);
		}
	}

	/// <summary>
	/// Update all visible item datas.
	/// </summary>
	public virtual void ForceDrawVisibleItems() {
		for (int i = 0; i < items.Count; i++) {
			data[items[i].id].DrawItem(items[i], IsItemSelected(items[i]), items[i].id);
		}
	}

	protected virtual void PlaceItemToId(UI_ListViewItem item) {
		float offset = 0;

		//Calculate all height changes
		if (allowItemResize) {
			for (int i = 0; i < items.Count; i++) {
				if (items[i].id < item.id) {
					offset += items[i].CurrentHeightDelta;
				}
			}
		}

		// The position comes from the id and this item's own height. With resizing on, offset adds
		// height deltas from pooled items with smaller ids only.
		item.rectTransform.anchoredPosition = new Vector2(xPos, startYPos - (item.rectTransform.rect.height + itemMargin) * item.id - offset);
		data[item.id].DrawItem(item, IsItemSelected(item), item.id);
	}

	/// <summary>
	/// Invokes on item selected event
	/// </summary>
	/// <param name="id"></param>
	public virtual void ItemClicked(int id) {
		// selectedId is always replaced while selectedIds toggles. Clicking the same id twice
		// removes it from the multi set but keeps it as selectedId.
		selectedId = id;
		
		//Adds or removes entry in selected items
		if (selectedIds.Contains(id)) {
			selectedIds.Remove(id);
		} else {
			selectedIds.Add(id);
		}

		if (onItemSelected != null) {
			onItemSelected(data[id]);
		}

		Colorize();
	}

	protected virtual void Colorize() {
		if (!colorizeSelectedItem) { return; }

		for (int i = 0; i < items.Count; i++) {
			if (!multiselect ? (items[i].id == selectedId) : (selectedIds.Contains(items[i].id))) {
				items[i].image.color = selectedColor;
			} else {
				items[i].image.color = defaultColor;
			}

			data[items[i].id].DrawItem(items[i], IsItemSelected(items[i]), items[i].id);
		}
	}

	/// <summary>
	/// Selects given list item, if item is null it selects nothing
	/// </summary>
	/// <param name="data"></param>
	public virtual void SelectItem(UI_ListViewItemData data) {
		if (data == null) {
			selectedId = -1;
			Colorize();
			return;
		}

		//Get given item id
		for (int i = 0; i < this.data.Count; i++) {
			// Matches by reference. When nothing matches, the previous selection stays.
			if (data == this.data[i]) {
				selectedId = i;
				Colorize();

				return;
			}
		}
	}

	/// <summary>
	/// Selects given list items (only when multiselection is enabled)
	/// </summary>
	/// <param name="data"></param>
	public virtual void SelectItems(UI_ListViewItemData[] data) {
		if (!multiselect) { print("Cant select multiple items without multiselection enabled!"); return; }

		if (data == null) {
			selectedIds.Clear();
			Colorize();
			return;
		}

		selectedIds.Clear();
		//Get given item id
		for (int i = 0; i < data.Length; i++) {
			for (int j = 0; j < this.data.Count; j++) {
				// Only the first matching row is taken, and entries not in data are skipped.
				if (data[i] == this.data[j]) {
					selectedIds.Add(j);
					break;
				}
			}
		}

		Colorize();
	}

	/// <summary>
	/// Selects item at given index (if index is -1 it selects nothing)
	/// </summary>
	/// <param name="index"></param>
	public virtual void SelectIndex(int index) {
		// Only the upper bound is checked, so -1 clears the single selection.
		if (index >= data.Count) { return; }
		selectedId = index;
		Colorize();
	}

	/// <summary>
	/// Returns visible item ids (clicking will not work)
	/// </summary>
	/// <returns></returns>
	public int[] GetVisibleIds() {
		int[] visibleIds = new int[items.Count];
		for (int i = 0; i < items.Count; i++) {
			visibleIds[i] = items[i].id;
		}
		return visibleIds;
	}

	protected bool IsItemSelected(UI_ListViewItem item) {
		return multiselect ? selectedIds.Contains(item.id) : item.id == selectedId;
	}

	/// <summary>
	/// Updates item size, and refreshes the rest. Only during UpdateAllItems
	/// </summary>
	/// <param name="index">Calling item id</param>
	/// <param name="sizeDelta">Size change</param>
	public virtual void UpdateItemSize(int index, float sizeDelta) {
		//Move down (or up) the rest of items
		for (int i = 0; i < items.Count; i++) {
			if (items[i].id > index) {
				// A positive delta moves every later row down by that amount.
				items[i].rectTransform.anchoredPosition -= Vector2.up * sizeDelta;
			}
		}
	}

	public void SizeChanged() {
		// Recomputes the thresholds and height only. The content size and the pool are left as
		// they were.
		float itemHeight = itemPrefab.GetComponent<RectTransform>().rect.height;

		xPos = itemPrefab.GetComponent<RectTransform>().localPosition.x;

		min = itemHeight * .5f;
		max = -sr.viewport.rect.height - itemHeight * .5f;

		height = itemMargin + data.Count * (itemHeight + itemMargin);
	}
}
