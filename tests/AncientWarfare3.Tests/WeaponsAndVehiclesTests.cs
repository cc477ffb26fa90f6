using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AncientWarfare3.AW3Aero;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Caliber = BulletDatabase.Caliber;
using ScopeSize = AttachmentDatabase.ScopeSize;

namespace AncientWarfare3.Tests
{
	// Weapons fitted from the attachment and bullet databases, the airdrop, vehicle colour schemes and the war plane's flight.
	public class WeaponsAndVehiclesTests
	{
		// A prefab asset, as the game's prefabs are: built once, outside the scene, no Awake or Update.
		static GameObject Prefab(string path, System.Action<GameObject> build)
		{
			Resources.RegisterPrefab(path, () =>
			{
				GameObject go = new GameObject(Path.GetFileName(path));
				build(go);
				return go;
			});
			return Resources.Load<GameObject>(path);
		}

		static AttachmentDatabase.AD_Object Entry<T>(int id, Unit.UnitEra era, ScopeSize size = ScopeSize.None, System.Action<T> set = null) where T : Attachment
		{
			GameObject prefab = Prefab("Attachments/" + id, go => { T attachment = go.AddComponent<T>(); set?.Invoke(attachment); });
			return new AttachmentDatabase.AD_Object { name = typeof(T).Name + id, id = id, prefab = prefab, era = era, scopeSize = size };
		}

		// The databases as GameManager's loading steps leave them.
		static void Databases(AttachmentDatabase.AD_Object[] attachments, Bullet[] defaultBullets = null, Bullet[] bullets = null)
		{
			GameManager.attachmentDatabase = ScriptableObject.CreateInstance<AttachmentDatabase>();
			GameManager.attachmentDatabase.attachments = attachments;
			GameManager.bulletDatabase = ScriptableObject.CreateInstance<BulletDatabase>();
			GameManager.bulletDatabase.defaultBullets = defaultBullets ?? new Bullet[0];
			GameManager.bulletDatabase.bullets = bullets ?? new Bullet[0];
		}

		static ModernWeapon Rifle(Unit.UnitEra era, ScopeSize scope)
		{
			GameObject go = new GameObject("Rifle");
			go.SetActive(false);
			ModernWeapon weapon = go.AddComponent<ModernWeapon>();
			weapon.ironSight = new GameObject("IronSight");
			weapon.ironSight.transform.SetParent(go.transform);
			weapon.era = era;
			weapon.scopeSize = scope;
			weapon.realCaliber = Caliber._7_62x51mm;
			weapon.damage = 30f;
			weapon.bulletAmount = 1;
			weapon.allowBarrelCustomization = weapon.allowGripCustomization = weapon.allowBayonetCustomization = true;
			weapon.recoilSettings.wvr = 2f;
			go.SetActive(true);
			return weapon;
		}

		[Fact]
		public void RifleFitsTheSightBarrelGripAndBayonetItsAttachmentIdsName()
		{
			EngineLoop.Reset();
			Databases(new[]
			{
				Entry<WeaponSight>(1, Unit.UnitEra.All, ScopeSize.Small),
				Entry<WeaponBarrel>(2, Unit.UnitEra.All, set: b => b.bulletSpeedMultiplier = 1.5f),
				Entry<WeaponGrip>(3, Unit.UnitEra.Modern, set: g => g.verticalRecoilMultiplier = 0.5f),
				Entry<WeaponBayonet>(4, Unit.UnitEra.Modern),
			});
			ModernWeapon rifle = Rifle(Unit.UnitEra.Modern, ScopeSize.Medium);
			rifle.bulletForce = 100f;

			// As Armorizer hands a unit's weapon its attachment ids (sight, barrel, modification, grip, bayonet, round).
			rifle.attachmentStartData = new ModernWeapon.AttachmentStartData(1, 2, 0, 3, 4, 0);
			rifle.AttachmentSetup();

			Attachment[] fitted = { rifle.currentWeaponSight, rifle.currentWeaponBarrel, rifle.currentWeaponGrip, rifle.currentBayonet };
			for (int i = 0; i < fitted.Length; i++)
			{
				Assert.NotNull(fitted[i]);
				Assert.Same(rifle.transform, fitted[i].transform.parent);
				Assert.NotSame(GameManager.attachmentDatabase.attachments[i].prefab, fitted[i].gameObject);
			}
			Assert.False(rifle.ironSight.activeSelf);
			Assert.Equal(150f, rifle.bulletForce);
			Assert.Equal(1f, rifle.recoilSettings.wvr);
		}

		[Fact]
		public void RifleRefusesAttachmentsOfAnotherEraCalibreOrALargerScope()
		{
			EngineLoop.Reset();
			Databases(new[]
			{
				Entry<WeaponSight>(1, Unit.UnitEra.All, ScopeSize.Large),
				Entry<WeaponBarrel>(2, Unit.UnitEra.All, set: b => { b.restrictedCalibers = true; b.allowedCalibers = new[] { Caliber._5_56x45mm }; }),
				Entry<WeaponGrip>(3, Unit.UnitEra.WWII),
				Entry<WeaponSight>(5, Unit.UnitEra.WWII, ScopeSize.Small, s => s.allowedEras = new[] { Unit.UnitEra.WWII }),
			});
			ModernWeapon rifle = Rifle(Unit.UnitEra.Modern, ScopeSize.Small);
			rifle.attachmentStartData = new ModernWeapon.AttachmentStartData(1, 2, 0, 3, 0, 0);
			rifle.AttachmentSetup();

			Assert.Null(rifle.currentWeaponSight);
			Assert.Null(rifle.currentWeaponBarrel);
			Assert.Null(rifle.currentWeaponGrip);
			Assert.True(rifle.ironSight.activeSelf);
			Assert.Equal(1, rifle.transform.childCount);
			Assert.False(rifle.AllowSight(GameManager.attachmentDatabase.GetAttachment(5)));
			Assert.Null(GameManager.attachmentDatabase.GetAttachment(99));
		}

		[Fact]
		public void RifleTakesItsCalibresDefaultRoundOrTheSpecialRoundItIsLoadedWith()
		{
			EngineLoop.Reset();
			Databases(new AttachmentDatabase.AD_Object[0],
				new[] { new Bullet(Caliber._5_56x45mm, 25f), new Bullet(Caliber._7_62x51mm, 40f, pen: 8f) },
				new[] { new Bullet(Caliber._7_62x51mm, 55f, projectileAmount: 3) { id = 7, name = "Buckshot" } });
			ModernWeapon rifle = Rifle(Unit.UnitEra.Modern, ScopeSize.None);
			rifle.allowBarrelCustomization = rifle.allowGripCustomization = rifle.allowBayonetCustomization = false;
			rifle.AttachmentSetup();
			Assert.Equal(40f, rifle.damage);
			// a special round of its calibre is a reason to show the attachment panel
			Assert.True(rifle.AllowCustomization);

			rifle.attachmentStartData = new ModernWeapon.AttachmentStartData(0, 0, 0, 0, 0, 7);
			rifle.AttachmentSetup();
			Assert.Equal(55f, rifle.damage);
			Assert.Equal(3, rifle.bulletAmount);

			// No default round for the calibre, or an id no round has: nothing replaces the weapon's own values.
			Bullet none = GameManager.bulletDatabase.GetDefaultBulletStruct(Caliber._44Magnum);
			Assert.Equal(Caliber._44Magnum, none.caliber);
			Assert.Equal(0f, none.damage);
			Assert.Equal(0f, GameManager.bulletDatabase.GetBulletStruct(99).damage);
			rifle.realCaliber = Caliber._44Magnum;
			Assert.False(rifle.AllowCustomization);
		}

		static EquipmentDatabase.ED_Object Equipment<T>(int id, Unit.UnitEra era, EquipmentDatabase.EquipmentType type, Weapon.WeaponAnimationType animation) where T : Weapon
		{
			GameObject prefab = Prefab("Equipment/" + id, go =>
			{
				go.AddComponent<Rigidbody>();
				go.AddComponent<T>().type = animation;
			});
			return new EquipmentDatabase.ED_Object { name = "Weapon" + id, id = id, prefab = prefab, era = era, type = type };
		}

		[Fact]
		public void AirdropPlaneFliesToItsDropPositionAndItsPackageHoldsOnlyWhatTheBattleAllows()
		{
			EngineLoop.Reset();
			GameManager.equipmentDatabase = ScriptableObject.CreateInstance<EquipmentDatabase>();
			GameManager.equipmentDatabase.objects = new[]
			{
				Equipment<ModernWeapon>(1, Unit.UnitEra.Modern, EquipmentDatabase.EquipmentType.Rpg, Weapon.WeaponAnimationType.Rifle),
				Equipment<AncientWeapon>(2, Unit.UnitEra.WWII, EquipmentDatabase.EquipmentType.PrimaryWeapon, Weapon.WeaponAnimationType.OneHandMeleeWeapon),
				Equipment<AncientWeapon>(3, Unit.UnitEra.All, EquipmentDatabase.EquipmentType.SecondaryWeapon, Weapon.WeaponAnimationType.OneHandMeleeWeapon),
				Equipment<AncientWeapon>(4, Unit.UnitEra.Modern, EquipmentDatabase.EquipmentType.Support, Weapon.WeaponAnimationType.OneHandMeleeWeapon),
			};
			GameManager.equipmentDatabase.objects[3].hide = true;
			GameObject package = Prefab("Prefabs/AirdropPackage", go =>
			{
				go.AddComponent<Rigidbody>();
				go.AddComponent<BoxCollider>();
				go.AddComponent<AirdropPackage>().parachute = new GameObject("Parachute");
				go.GetComponent<AirdropPackage>().parachute.transform.SetParent(go.transform);
			});
			Prefab("Prefabs/AC-130", go => go.AddComponent<AC130>().airdropPackagePrefab = package);
			new GameObject("Player").AddComponent<CharacterMovementController>();

			// As CustomBattleRuntime starts a battle with airdrops every 30 seconds: melee weapons of the modern era or of every era.
			CustomBattleRuntime.SimulateLoaded();
			new GameObject("AirdropController").AddComponent<AirdropController>().Init(CustomBattleData.AirdropInterval._30s,
				new CustomBattleData.AirdropSettings
				{
					allowedEras = new[] { new Tuple<Unit.UnitEra, bool>(Unit.UnitEra.Modern, true), new Tuple<Unit.UnitEra, bool>(Unit.UnitEra.WWII, false) },
					allowMeleeType = true,
				});
			EngineLoop.Run(60);
			Assert.Null(Object.FindObjectOfType<AC130>());

			AC130 plane = null;
			for (int i = 0; i < 900 && plane == null; i++)
			{
				EngineLoop.RunFrame();
				plane = Object.FindObjectOfType<AC130>();
			}
			Assert.NotNull(plane);
			Vector3 drop = plane.dropPosition;
			AirdropPackage dropped = null;
			for (int i = 0; i < 900 && dropped == null; i++)
			{
				EngineLoop.RunFrame();
				dropped = Object.FindObjectOfType<AirdropPackage>();
			}
			Assert.NotNull(dropped);
			Assert.True(Vector3.Distance(drop - Vector3.up * 5f, dropped.transform.position) < 0.01f);
			// Ranged, of a disallowed era, hidden: none of these is packed.
			foreach (var type in new[] { EquipmentDatabase.EquipmentType.Rpg, EquipmentDatabase.EquipmentType.PrimaryWeapon, EquipmentDatabase.EquipmentType.Support })
				Assert.Null(dropped.equipment.GetItem(new[] { type }));

			// The plane leaves at its target; the player opens the package.
			EngineLoop.Run(900);
			Assert.Null(Object.FindObjectOfType<AC130>());
			dropped.Interact();
			EngineLoop.RunFrame();
			Assert.Null(Object.FindObjectOfType<AirdropPackage>());
			Weapon[] given = Object.FindObjectsOfType<Weapon>();
			Assert.Single(given);
			Assert.Equal("3(Clone)", given[0].name);
		}

		static Button UiButton(string name, GameObject parent)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			new GameObject("Icon", typeof(RectTransform)).AddComponent<Image>().transform.SetParent(go.transform, false);
			return go.AddComponent<Button>();
		}

		// The editor's settings panel as its prefab holds it: copy, delete-copy and merge buttons, error panel, the colour selection.
		static VehicleColorPanel ColorPanel(out Button right, out Button merge, out GameObject errorPanel)
		{
			GameObject root = new GameObject("VehicleColorPanel", typeof(RectTransform));
			root.SetActive(false);
			VehicleColorPanel panel = root.AddComponent<VehicleColorPanel>();
			Button copy = UiButton("Copy", root);
			copy.gameObject.AddComponent<TextTooltip>();
			errorPanel = new GameObject("ErrorPanel", typeof(RectTransform));
			errorPanel.transform.SetParent(root.transform, false);
			merge = UiButton("Merge", errorPanel);
			var serialized = new Dictionary<string, object>
			{
				{ "copySettingsButton", copy }, { "deleteCopySettingsButton", UiButton("DeleteCopy", root) },
				{ "errorPanel", errorPanel }, { "mergeButton", merge },
			};
			foreach (var field in serialized)
				typeof(EditorObjectSettingsPanel).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, field.Value);

			GameObject selection = new GameObject("ColorSelection", typeof(RectTransform));
			selection.transform.SetParent(root.transform, false);
			Text text = new GameObject("Text", typeof(RectTransform)).AddComponent<Text>();
			text.transform.SetParent(selection.transform, false);
			right = UiButton("Right", selection);
			right.GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 0);
			UiButton("Left", selection).GetComponent<RectTransform>().anchoredPosition = new Vector2(-50, 0);
			panel.colorSelection = selection.AddComponent<UI_Selection>();
			panel.colorSelection.displayText = text;
			root.SetActive(true);
			return panel;
		}

		[Fact]
		public void VehicleColorPanelRepaintsTheSelectedVehiclesAndMergesDifferingSchemes()
		{
			EngineLoop.Reset();
			string root = Resources.Root;
			Resources.Root = Directory.CreateTempSubdirectory("aw3-resources").FullName;
			try
			{
				string[] themes = { "Default", "Desert", "Snow", "Forest" };
				Directory.CreateDirectory(Path.Combine(Resources.Root, "Materials"));
				Directory.CreateDirectory(Path.Combine(Resources.Root, "CustomAssets"));
				foreach (string theme in themes) File.WriteAllText(Path.Combine(Resources.Root, "Materials", theme + ".mat"), "");
				File.WriteAllText(Path.Combine(Resources.Root, "CustomAssets", "ResourceReferences.json"),
					"{" + string.Join(",", themes.Select(n => "\"groundVehicle_MainMaterial_" + n + "\":\"Materials/" + n + "\"")) + "}");

				List<GameObject> selected = new List<GameObject>();
				for (int i = 0; i < 4; i++)
				{
					GameObject vehicle = new GameObject("Vehicle" + i);
					vehicle.AddComponent<CustomBattleEditorUnit>();
					if (i < 3) vehicle.AddComponent<ColorChangeableVehicle>().renderers = new Renderer[] { vehicle.AddComponent<MeshRenderer>() };
					selected.Add(vehicle);
				}
				VehicleColorPanel panel = ColorPanel(out Button right, out Button merge, out GameObject errorPanel);
				EngineLoop.RunFrame();

				panel.InternalActivate(selected);
				Assert.False(errorPanel.activeSelf);
				right.onClick.Invoke();
				for (int i = 0; i < 3; i++)
				{
					Assert.Equal(1, selected[i].GetComponent<CustomBattleEditorUnit>().vehicleColorSettings.materialIndex);
					Assert.Equal("Desert", selected[i].GetComponent<MeshRenderer>().sharedMaterial.name);
				}

				// One vehicle loaded with another scheme, as CustomBattleEditor applies it: the panel offers to merge to the most used one.
				selected[0].GetComponent<CustomBattleEditorUnit>().vehicleColorSettings.materialIndex = 2;
				selected[0].GetComponent<ColorChangeableVehicle>().SetMaterial(VehicleColorPanel.GetMaterial(2));
				Assert.Equal("Snow", selected[0].GetComponent<MeshRenderer>().sharedMaterial.name);
				panel.InternalActivate(selected);
				Assert.True(errorPanel.activeSelf);
				merge.onClick.Invoke();
				Assert.False(errorPanel.activeSelf);
				Assert.Equal(1, selected[0].GetComponent<CustomBattleEditorUnit>().vehicleColorSettings.materialIndex);
				Assert.Equal("Desert", selected[0].GetComponent<MeshRenderer>().sharedMaterial.name);
				Assert.Equal("Desert", panel.colorSelection.DisplayData[panel.colorSelection.Index]);
			}
			finally
			{
				Directory.Delete(Resources.Root, true);
				Resources.Root = root;
			}
		}

		[Fact]
		public void WarPlaneStartedForTheBattleTurnsAroundAndFliesOverItsTarget()
		{
			EngineLoop.Reset();
			GameObject go = new GameObject("WarPlane");
			go.SetActive(false);
			go.transform.position = new Vector3(0f, 35f, 0f);
			go.AddComponent<Rigidbody>();
			go.AddComponent<HealthComponent>();
			go.AddComponent<WarPlaneController>();
			go.AddComponent<WarPlaneAIControl>();
			WarPlane plane = go.AddComponent<WarPlane>();
			plane.requiredUnitIndex = -1;
			GameObject propeller = new GameObject("Propeller");
			propeller.transform.SetParent(go.transform, false);
			plane.rotors = new[] { propeller.AddComponent<PlaneRotor>() };
			go.SetActive(true);
			EngineLoop.RunFrame();
			Assert.False(plane.rotors[0].enabled);

			plane.EnableForRuntime();
			Assert.True(plane.rotors[0].enabled);
			EngineLoop.Run(60);
			Assert.True(go.transform.position.z > 40f);
			Assert.NotEqual(Quaternion.identity, propeller.transform.localRotation);

			// A ground target behind it and to the right, as WarPlane hands its AI control.
			Vector3 target = new Vector3(400f, 35f, -300f);
			plane.wpAIControl.SetTarget(target);
			float closest = float.MaxValue;
			for (int i = 0; i < 3600; i++)
			{
				EngineLoop.RunFrame();
				closest = Mathf.Min(closest, Vector3.Distance(go.transform.position, target));
			}
			Assert.True(closest < 15f, "closest " + closest);
			Assert.Equal(go.transform.forward * plane.wpController.ForwardSpeed, go.GetComponent<Rigidbody>().velocity);
		}
	}
}
