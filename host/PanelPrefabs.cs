using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static AncientWarfare3.Host.PrefabBuilders;
using static AncientWarfare3.Host.ScreenPrefabs;

namespace AncientWarfare3.Host
{
	// The player's equipment panel and the campaign's arsenal inventory, which the campaign's prepare panel loads
	// when its scene has none: one category panel (with its list) per category button, the filter, the character
	// preview and, for the equipment panel, the animal, siege weapon and vehicle choices and the attachment and
	// clothing colour panels. No file browser: the equipment panel then hides its load and save buttons.
	public static class PanelPrefabs
	{
		public static void Register()
		{
			Resources.RegisterPrefab("Prefabs/EquipmentPanel", EquipmentPanel);
			Resources.RegisterPrefab("Prefabs/ArsenalInventoryPanel", ArsenalInventoryPanel);
		}

		// The category panels follow the lists' order (primary weapon 0 ... backpack 15, tertiary, quaternary).
		static GameObject EquipmentPanel()
		{
			GameObject root = Ui("EquipmentPanel", null);
			Transform templates = Templates(root);
			EquipmentPanel panel = root.AddComponent<EquipmentPanel>();
			panel.categoryPanels = Categories(panel, root.transform, Row<EquipmentPanelItem>(templates, 40), out panel.categorySwitch);
			panel.loadButton = Button("Load", root.transform);
			panel.saveButton = Button("Save", root.transform);
			panel.additionlWeaponSlotButtons = new[] { Button("WeaponSlot3", root.transform), Button("WeaponSlot4", root.transform) };
			panel.animalSelection = Selection("Animal", root.transform, "None", "Horse", "Elephant");
			panel.siegeWeaponSelection = Selection("SiegeWeapon", root.transform, global::EquipmentPanel.SiegeWeaponNames);
			panel.vehicleSelection = Selection("Vehicle", root.transform);
			(panel.resetFilterButton, panel.filterPanel, panel.eraEnumSelection, panel.searchInputField, panel.weaponTypeFilter) = Filter(root.transform);
			AttachmentPanel attachments = Add<AttachmentPanel>("AttachmentPanel", root.transform);
			attachments.sightSelection = Selection("Sight", attachments.transform);
			attachments.barrelSelection = Selection("Barrel", attachments.transform);
			attachments.modificationSelection = Selection("Modification", attachments.transform);
			attachments.gripSelection = Selection("Grip", attachments.transform);
			attachments.bayonetSelection = Selection("Bayonet", attachments.transform);
			attachments.bulletSelection = Selection("Bullet", attachments.transform);
			attachments.closeButton = Button("Close", attachments.transform);
			attachments.gameObject.SetActive(false);
			panel.attachmentPanel = attachments;
			panel.clothingColorPanel = Add<ClothingColorPanel>("ClothingColorPanel", root.transform);
			panel.clothingColorPanel.listView = List("Colors", panel.clothingColorPanel.transform, ColorRow(templates));
			panel.clothingColorPanel.gameObject.SetActive(false);
			panel.characterPreviewImage = Add<CharacterPreview>("CharacterPreview", root.transform);
			return root;
		}

		// The inventory's six categories: weapons, shields, support, helmets, chest plates, arm plates; each panel
		// holds its list and the text shown when the list is empty.
		static GameObject ArsenalInventoryPanel()
		{
			GameObject root = Ui("ArsenalInventoryPanel", null);
			Transform templates = Templates(root);
			ArsenalInventoryPanel panel = root.AddComponent<ArsenalInventoryPanel>();
			panel.categoryPanels = Categories(panel, root.transform, Row<ArsenalInventoryPanelItem>(templates, 60), out panel.categorySwitch);
			panel.categoryPanelTexts = panel.categoryPanels.Select(n => Add<Text>("Empty", n.transform).gameObject).ToArray();
			panel.characterPreviewImage = Add<CharacterPreview>("CharacterPreview", root.transform);
			(panel.resetFilterButton, panel.filterPanel, panel.eraEnumSelection, panel.searchInputField, panel.weaponTypeFilter) = Filter(root.transform);
			return root;
		}

		// A clothing colour row: its controls, the colour picker's image and hue slider (with the "Background" image the
		// picker paints), and the bookmarked colours' list copying a colour item.
		static ClothingColorPanelItem ColorRow(Transform templates)
		{
			ClothingColorPanelItem row = Row<ClothingColorPanelItem>(templates, 200);
			row.colorPicker.gameObject.AddComponent<Image>();
			row.colorPicker.textureSize = new Vector2Int(16, 16);
			row.colorPicker.colorSlider = Add<Slider>("Hue", row.colorPicker.transform);
			Add<Image>("Background", row.colorPicker.colorSlider.transform);
			Viewport(row.stackPanel.GetComponent<ScrollRect>());
			row.stackPanel.itemPrefab = Row<ColorItem>(templates, 30);
			return row;
		}

		// A panel with a list for each of the screen's list fields, and the switch with a button for each panel.
		static GameObject[] Categories(Component screen, Transform parent, UI_ListViewItem row, out ToggleButtonSwitch categorySwitch)
		{
			FieldInfo[] lists = screen.GetType().GetFields().Where(f => f.FieldType == typeof(UI_ListView)).ToArray();
			GameObject[] panels = new GameObject[lists.Length];
			for (int i = 0; i < lists.Length; i++)
			{
				panels[i] = Ui(lists[i].Name, parent);
				lists[i].SetValue(screen, List("List", panels[i].transform, row));
			}
			categorySwitch = Add<ToggleButtonSwitch>("Categories", parent);
			Transform buttons = categorySwitch.transform;
			categorySwitch.buttons = lists.Select(f => Button(f.Name, buttons)).ToArray();
			return panels;
		}

		// The filter: its reset button, its panel with the era (a selection of Unit.UnitEra), the search field and the
		// weapon kind (all, modern, classic, melee, ranged).
		static (Button, RectTransform, UI_EnumSelection, InputField, UI_Selection) Filter(Transform parent)
		{
			RectTransform panel = Ui("Filter", parent).GetComponent<RectTransform>();
			UI_Selection era = Selection("Era", panel);
			UI_EnumSelection eras = era.gameObject.AddComponent<UI_EnumSelection>();
			eras.targetEnum = "Unit+UnitEra";
			eras.startValue = Unit.UnitEra.All.ToString();
			eras.selection = era;
			return (Button("ResetFilter", parent), panel, eras, Add<InputField>("Search", panel),
				Selection("WeaponType", panel, "All", "Modern", "Classic", "Melee", "Ranged"));
		}
	}
}
