/*
 * Builds the game's generic UI controls from bare objects and drives them only through their
 * buttons, sliders, pointer events and scroll rect, as a player would. Selection tests check
 * stepping, clamping, wrapping, hidden entries and delayed change events against the displayed
 * text. List view and stack panel tests bind row data that draws itself into recycled item objects
 * and check which row a click selects. The colour picker test checks that a set colour reads back
 * and that only slider moves report a change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AncientWarfare3.Tests.BattleEditorTests;

namespace AncientWarfare3.Tests
{
	// The game's generic controls, driven through their buttons, sliders and lists as a player would.
	public class UIControlTests
	{
		static Button ArrowButton(GameObject parent, string name, float x)
		{
			// Ui comes from BattleEditorTests and gives a UI object, optionally under a parent.
			Button button = Ui(name, parent).AddComponent<Button>();
			button.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
			Ui("Icon", button.gameObject).AddComponent<Image>();
			return button;
		}

		// A selection with its text and its left and right buttons, as the game's prefabs hold it.
		static T Selection<T>(out Button left, out Button right, out Text text) where T : UI_Selection
		{
			EngineLoop.Reset();
			GameObject root = Ui("Selection");
			text = Ui("Text", root).AddComponent<Text>();
			right = ArrowButton(root, "Right", 50);
			left = ArrowButton(root, "Left", -50);
			// The component is added last, when the text and both buttons already exist under the
			// root, since Unity runs Awake as soon as a component is added.
			return root.AddComponent<T>();
		}

		[Fact]
		public void RangedIntSelectionStepsThroughItsRangeByItsButtons()
		{
			UI_RangedIntSelection selection = Selection<UI_RangedIntSelection>(out Button left, out Button right, out Text text);
			int changes = 0;
			selection.onValueChanged += () => changes++;
			// The range runs from 3 to 7 and shows 3 at once; the handler was attached first, yet
			// setting the range raises no change.
			selection.SetRange(7, 3);
			Assert.Equal("3", text.text);

			right.onClick.Invoke();
			right.onClick.Invoke();
			Assert.Equal("5", text.text);
			Assert.Equal(5, selection.Value);
			// Each click raises one change: 3 → 4 → 5, two changes.
			Assert.Equal(2, changes);

			for (int i = 0; i < 5; i++) right.onClick.Invoke();
			// Five more clicks from 5 stop at 7; the selection clamps instead of wrapping.
			Assert.Equal(7, selection.Value);
			selection.SetIndexFromInt(4);
			left.onClick.Invoke();
			Assert.Equal("3", text.text);
			left.onClick.Invoke();
			// Without loopThrough, a left click at the lowest value leaves it at 3.
			Assert.Equal("3", text.text);
		}

		[Fact]
		public void LoopingSelectionWrapsAroundAndSkipsHiddenEntries()
		{
			UI_RangedIntSelection selection = Selection<UI_RangedIntSelection>(out Button left, out Button right, out Text text);
			selection.SetRange(0, 4);
			selection.loopThrough = true;
			selection.hideIndices = true;
			// Hidden entries may be listed in any order.
			selection.hiddenIndices = new[] { 4, 1 };

			left.onClick.Invoke();
			// From 0, left wraps to 4, which is hidden, so it lands on 3.
			Assert.Equal("3", text.text);
			right.onClick.Invoke();
			// From 3, right reaches hidden 4 and wraps to 0.
			Assert.Equal("0", text.text);
			right.onClick.Invoke();
			// From 0, right skips hidden 1 and shows 2.
			Assert.Equal("2", text.text);
		}

		[Fact]
		public void DelayedSelectionReportsOnceAfterItsDelayOrWhenThePointerLeaves()
		{
			UI_PercentageSelection selection = Selection<UI_PercentageSelection>(out Button left, out Button right, out Text text);
			selection.invokeEventsDelayed = true;
			selection.invokeDelayTime = 0.5f;
			int changes = 0;
			selection.onValueChanged += () => changes++;
			selection.SetIndexFromFloat(0.25f);
			Assert.Equal("25%", text.text);

			right.onClick.Invoke();
			right.onClick.Invoke();
			// With delayed events, clicks only change the shown value; no change is reported yet.
			Assert.Equal(0, changes);
			EngineLoop.Run(45);
			// After the delay, the two clicks are reported as one change.
			Assert.Equal(1, changes);
			// Each click steps by one percent: 0.25 → 0.27.
			Assert.Equal(0.27f, selection.Value);

			left.onClick.Invoke();
			selection.OnPointerExit(null);
			// Leaving the pointer reports the pending change at once instead of waiting for the
			// delay.
			Assert.Equal(2, changes);
			EngineLoop.Run(45);
			// The early report cancels the delayed one, so no second event follows.
			Assert.Equal(2, changes);
		}

		class LobbyRow : UI_ListView.UI_ListViewItemData
		{
			public string name;

			/// <summary>
			/// The list view hands over its generic item, which here is the LobbyItem prefab's
			/// copy.
			/// </summary>
			public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
			{
				((LobbyItem)item).nameText.text = name;
			}
		}

		[Fact]
		public void ListViewShowsRowsInRecycledItemsAndReportsTheClickedOne()
		{
			EngineLoop.Reset();
			GameObject prefab = Ui("LobbyItem");
			prefab.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 30);
			prefab.AddComponent<Image>();
			LobbyItem prefabItem = prefab.AddComponent<LobbyItem>();
			prefabItem.nameText = Ui("Name", prefab).AddComponent<Text>();

			GameObject list = Ui("List");
			// The list stays inactive until it is configured, so its setup runs only after the
			// scroll rect and prefab are in place.
			list.SetActive(false);
			ScrollRect scrollRect = list.AddComponent<ScrollRect>();
			scrollRect.viewport = Ui("Viewport", list).GetComponent<RectTransform>();
			scrollRect.viewport.sizeDelta = new Vector2(200, 100);
			scrollRect.content = Ui("Content", scrollRect.viewport.gameObject).GetComponent<RectTransform>();
			UI_ListView listView = list.AddComponent<UI_ListView>();
			listView.itemPrefab = prefabItem;
			listView.selectedColor = Color.red;
			list.SetActive(true);

			List<UI_ListView.UI_ListViewItemData> rows = new List<UI_ListView.UI_ListViewItemData>();
			for (int i = 0; i < 50; i++) rows.Add(new LobbyRow { name = "Lobby " + i });
			UI_ListView.UI_ListViewItemData selected = null;
			listView.onItemSelected += data => selected = data;
			listView.SetData(rows);

			LobbyItem[] items = scrollRect.content.GetComponentsInChildren<LobbyItem>();
			// 50 rows are shown through five recycled item objects, not one per row.
			Assert.Equal(5, items.Length);
			Assert.Equal("Lobby 2", items[2].nameText.text);
			// Each item is a copy with its own text, not the prefab's.
			Assert.NotSame(prefabItem.nameText, items[2].nameText);

			items[3].OnPointerClick(null);
			Assert.Same(rows[3], selected);
			Assert.Same(rows[3], listView.SelectedItemData);
			// The clicked item takes the selected colour.
			Assert.Equal(Color.red, items[3].image.color);

			scrollRect.content.localPosition = new Vector3(0, 64, 0);
			scrollRect.verticalNormalizedPosition = 0.9f;
			// After scrolling, the first item object is reused for row 5 while the other four keep
			// rows 1 to 4.
			Assert.Equal(new[] { 5, 1, 2, 3, 4 }, listView.GetVisibleIds());
			Assert.Equal("Lobby 5", items[0].nameText.text);
		}

		class VariantCell : UI_StackPanel.UI_StackPanelItemData
		{
			public Color color;

			/// <summary>
			/// The stack panel hands over its generic item, which here is the UnitVariantItem
			/// prefab's copy.
			/// </summary>
			public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
			{
				((UnitVariantItem)item).iconImage.color = color;
			}
		}

		[Fact]
		public void StackPanelLaysCellsOutInRowsAndColoursTheClickedOne()
		{
			EngineLoop.Reset();
			GameObject prefab = Ui("Variant");
			prefab.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
			UnitVariantItem prefabItem = prefab.AddComponent<UnitVariantItem>();
			prefabItem.iconImage = Ui("Icon", prefab).AddComponent<Image>();
			prefabItem.colorizeImage = prefab.AddComponent<Image>();

			GameObject panel = Ui("Panel");
			panel.SetActive(false);
			ScrollRect scrollRect = panel.AddComponent<ScrollRect>();
			scrollRect.viewport = Ui("Viewport", panel).GetComponent<RectTransform>();
			scrollRect.viewport.sizeDelta = new Vector2(300, 100);
			scrollRect.content = Ui("Content", scrollRect.viewport.gameObject).GetComponent<RectTransform>();
			scrollRect.content.sizeDelta = new Vector2(300, 0);
			UI_StackPanel stackPanel = panel.AddComponent<UI_StackPanel>();
			stackPanel.itemPrefab = prefabItem;
			stackPanel.defaultColor = Color.grey;
			stackPanel.selectedColor = Color.green;
			panel.SetActive(true);

			List<UI_StackPanel.UI_StackPanelItemData> cells = new List<UI_StackPanel.UI_StackPanelItemData>();
			// Each cell gets its own shade of red, so the drawn icon colour shows which cell an
			// item holds.
			for (int i = 0; i < 23; i++) cells.Add(new VariantCell { color = new Color(i / 23f, 0, 0) });
			UI_StackPanel.UI_StackPanelItemData selected = null;
			stackPanel.onItemSelected += data => selected = data;
			stackPanel.SetData(cells);

			UnitVariantItem[] items = scrollRect.content.GetComponentsInChildren<UnitVariantItem>();
			// 23 cells are laid out through 20 item objects.
			Assert.Equal(20, items.Length);
			Assert.Equal(260f, stackPanel.FullHeight);
			UnitVariantItem seventh = System.Array.Find(items, item => item.id == 7);
			// The test expects this object name for the item holding cell 7.
			Assert.Equal("I_1_2", seventh.name);
			Assert.Equal(((VariantCell)cells[7]).color, seventh.iconImage.color);

			seventh.OnPointerClick(null);
			Assert.Same(cells[7], selected);
			Assert.Equal(Color.green, seventh.colorizeImage.color);
			// Only the clicked cell is coloured as selected; the others keep the default colour.
			Assert.Equal(Color.grey, System.Array.Find(items, item => item.id == 8).colorizeImage.color);
		}

		[Fact]
		public void ColorPickerGivesBackTheColourItWasSetToAndReportsHueChanges()
		{
			EngineLoop.Reset();
			GameObject root = Ui("ColorPicker");
			root.AddComponent<Image>();
			Slider hue = Ui("Hue", root).AddComponent<Slider>();
			Ui("Background", hue.gameObject).AddComponent<Image>();
			UI_ColorPicker picker = root.AddComponent<UI_ColorPicker>();
			picker.colorSlider = hue;
			picker.textureSize = new Vector2Int(64, 64);
			// One frame lets the picker build its texture and hook up its slider before colours
			// are set.
			EngineLoop.RunFrame();
			int changes = 0;
			picker.onColorChanged.AddListener(() => changes++);

			picker.SetColor(new Color(0.2f, 0.6f, 0.4f), false);
			Color picked = picker.CurrentColor;
			Assert.Equal(0.2f, picked.r, 1);
			Assert.Equal(0.6f, picked.g, 1);
			Assert.Equal(0.4f, picked.b, 1);
			// Setting the colour with false as the second argument raises no change event, while
			// the colour still reads back to within one decimal.
			Assert.Equal(0, changes);

			hue.value = 0f;
			// Moving the hue slider reports one change, and hue 0 turns the colour towards red.
			Assert.Equal(1, changes);
			Assert.True(picker.CurrentColor.r > picker.CurrentColor.g);
		}
	}
}
