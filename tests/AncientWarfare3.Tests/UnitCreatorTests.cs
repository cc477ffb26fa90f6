using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AncientWarfare3.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AncientWarfare3.Tests.BattleEditorTests;
using Slot = CustomUnitCreator.UIEquipmentPoint;

namespace AncientWarfare3.Tests
{
	// The unit creator from the start's main menu, its scene built as the Unity scene holds it.
	public class UnitCreatorTests
	{
		// The creator's scene: the orbit camera, the event system, the canvas with the creator (its panels and controls), its weapon, shoes
		// and face slots with the marker they copy, the characters it dresses and the unit it shows first.
		static CustomUnitCreator CreatorScene()
		{
			// Tagged MainCamera so Unity's Camera.main finds it.
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<OrbitCamera>();
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			GameObject canvas = Ui("Canvas");
			// The canvas is built inactive and activated at the end. The creator's and panels'
			// Awake then wait until their fields are set.
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			Make(typeof(MessageSystem), "Messages", canvas, 1);
			CustomUnitCreator creator = Ui("CustomUnitCreator", canvas).AddComponent<CustomUnitCreator>();
			// Each slot names the bone its equipment hangs from. The test checks shoes under
			// "FootLeft 1" and face paint under "Head 1".
			creator.uiEquipmentPoints = new[] { (Slot.SlotType.Weapon, "RightHand_end"), (Slot.SlotType.Shoes, "FootLeft 1"), (Slot.SlotType.Face, "Head 1") }
				.Select(s => new Slot { type = s.Item1, boneName = s.Item2 }).ToArray();
			creator.uiEquipmentPointPrefab = Ui("Slot", canvas).GetComponent<RectTransform>();
			Ui("Icon", creator.uiEquipmentPointPrefab.gameObject).AddComponent<Image>();
			creator.defaultUnitPrefab = Resources.Load<GameObject>("Character/CustomUnits/Character_CustomUnit_ForIconGeneration");
			creator.skeletonUnitPrefab = Resources.Load<GameObject>("Character/CustomUnits/Character_CustomUnit_Skeleton_AncientAI");
			creator.currentUnit = UnityEngine.Object.Instantiate(creator.defaultUnitPrefab);
			Fill(creator, 2);
			creator.listView.itemPrefab = (EquipmentPanelItem)Make(typeof(EquipmentPanelItem), "EquipmentItem", canvas, 1);
			foreach (GameObject panel in new[] { creator.unitEquipmentPanel, creator.unitSettingsPanel })
				panel.AddComponent<UI_Flyout>();
			creator.attackRangeProjector.material = new Material(Shader.Find("Standard"));
			//the side switch: its icon and a button for each side
			Ui("Icon", creator.unitTypeSwitch.gameObject).AddComponent<Image>();
			creator.unitTypeSwitch.gameObject.AddComponent<Button>();
			// One entry for each side.
			creator.unitTypeSwitch.data = new[] { new IconSwitchButton.SwitchButtonData(), new IconSwitchButton.SwitchButtonData() };
			//the selections' arrows with their images
			foreach (UI_Selection selection in canvas.GetComponentsInChildren<UI_Selection>())
				foreach (Button arrow in new[] { selection.leftButton, selection.rightButton }.Where(b => b != null))
					Ui("Image", arrow.gameObject).AddComponent<Image>();
			//the panels open when asked for, as in the scene
			foreach (MonoBehaviour panel in new MonoBehaviour[] { creator.steamWorkshopPanel, creator.loadSavePanel, creator.clothingColorPanel, creator.attachmentPanel })
				panel.gameObject.SetActive(false);
			canvas.SetActive(true);
			return creator;
		}

		// The slot's marker clicked, then the list's entry of that name.
		static void Pick(CustomUnitCreator creator, Slot.SlotType slot, string name)
		{
			// Clicking the slot's marker fills the list with that slot's items before the named
			// one is clicked.
			creator.uiEquipmentPoints.First(s => s.type == slot).uiRt.GetComponent<UIClickEvent>().OnPointerClick(null);
			creator.listView.ItemClicked(creator.listView.data.FindIndex(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.name == name));
			// One frame to show the re-dressed unit.
			EngineLoop.RunFrame();
		}

		[Fact]
		public void TheCreatorDressesItsUnitAtItsBonesAndItsSkeletonModeShowsTheSkeletonInItsSidesColour()
		{
			EngineLoop.Reset();
			// A fresh data folder for each run, deleted in the finally block.
			string data = Path.Combine(Path.GetTempPath(), "aw3-creator-" + Guid.NewGuid().ToString("N"));
			try
			{
				// The host starts on this folder for 40 frames and must exit with 0.
				Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "40" }));
				List<string> errors = Errors();
				// Loading by this name builds the scene with CreatorScene.
				SceneManager.RegisterScene("CustomUnitCreator", () => CreatorScene());
				SceneManager.LoadScene("CustomUnitCreator");
				EngineLoop.Run(2);
				CustomUnitCreator creator = CustomUnitCreator.Instance;
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));

				// Shoes, face paint and a sword: each pick shows the unit anew, dressed at its bones
				Pick(creator, Slot.SlotType.Shoes, "Shoes");
				Pick(creator, Slot.SlotType.Face, "Face Paint");
				Pick(creator, Slot.SlotType.Weapon, "Sword");
				Clothing shoes = Assert.Single(UnityEngine.Object.FindObjectsOfType<Clothing>(), c => c.name == "ShoesPiece(Clone)");
				Assert.Same(UnitArmorizer.GetBone(creator.currentUnit, "FootLeft 1"), shoes.transform.parent);
				Clothing paint = Assert.Single(UnityEngine.Object.FindObjectsOfType<Clothing>(), c => c.name == "FacePaintPiece(Clone)");
				Assert.Same(UnitArmorizer.GetBone(creator.currentUnit, "Head 1"), paint.transform.parent);

				// Skeleton mode: the skeleton character, coloured for the blue side
				creator.zombieToggleSelection.Index = 3;
				EngineLoop.RunFrame();
				// Skeleton mode swaps in the skeleton prefab's copy.
				Assert.Equal(creator.skeletonUnitPrefab.name + "(Clone)", creator.currentUnit.name);
				Assert.Same(creator.currentUnit.GetComponent<CharacterBodyParts>().combinedRenderer, creator.currentUnitRenderer);
				// The renderer shown is the skeleton's combined one, with the blue side's
				// material.
				Assert.Equal("BlueUnit", creator.currentUnitRenderer.sharedMaterial.name);
				EngineLoop.Run(5);
				Assert.NotNull(creator.currentUnit.GetComponent<Unit>()); //shown standing, not fallen
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
			}
			finally
			{
				// Leaves the creator scene and resets the loop, so the next test starts from the
				// main menu.
				SceneManager.LoadScene("MainMenu");
				EngineLoop.Reset();
				Directory.Delete(data, true);
			}
		}
	}
}
