using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AncientWarfare3.AW3Aero;
using AncientWarfare3.ShipMovement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Caliber = BulletDatabase.Caliber;
using ScopeSize = AttachmentDatabase.ScopeSize;
using ShipBehaviourType = CustomBattleData.CustomBattleObject.ShipBehaviour.ShipBehaviourType;

namespace AncientWarfare3.Tests
{
	// Weapons fitted from the attachment and bullet databases, the airdrop, vehicle colour schemes, the war plane's flight and
	// ships at sea.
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
			AncientWarfare3.Host.Program.Register(); //the shipped AC-130 and its package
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
				Assert.Equal("GroundVehicle_Desert", selected[i].GetComponent<MeshRenderer>().sharedMaterial.name);
			}

			// One vehicle loaded with another scheme, as CustomBattleEditor applies it: the panel offers to merge to the most used one.
			selected[0].GetComponent<CustomBattleEditorUnit>().vehicleColorSettings.materialIndex = 2;
			selected[0].GetComponent<ColorChangeableVehicle>().SetMaterial(VehicleColorPanel.GetMaterial(2));
			Assert.Equal("GroundVehicle_Snow", selected[0].GetComponent<MeshRenderer>().sharedMaterial.name);
			panel.InternalActivate(selected);
			Assert.True(errorPanel.activeSelf);
			merge.onClick.Invoke();
			Assert.False(errorPanel.activeSelf);
			Assert.Equal(1, selected[0].GetComponent<CustomBattleEditorUnit>().vehicleColorSettings.materialIndex);
			Assert.Equal("GroundVehicle_Desert", selected[0].GetComponent<MeshRenderer>().sharedMaterial.name);
			Assert.Equal("Desert", panel.colorSelection.DisplayData[panel.colorSelection.Index]);
		}

		[Fact]
		public void WarPlaneStartedForTheBattleTurnsAroundAndFliesOverItsTarget()
		{
			EngineLoop.Reset();
			AncientWarfare3.Host.Program.Register();
			GameObject go = Object.Instantiate(Resources.Load<GameObject>("Objects/Fighter"));
			WarPlane plane = go.GetComponent<WarPlane>();
			GameObject propeller = plane.rotors[0].gameObject;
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

		// The sea as CustomBattleRuntime makes it: MovementGrid2D generated from the terrain's heightmap (3 m cells;
		// deeper than 3 m is water, shallower is land for the ships, above -1.55 m its coast). Its worker finds the paths.
		static void Sea(int cells, System.Func<int, int, float> height)
		{
			var verts = new List<Vector3>();
			for (int x = 0; x <= cells; x++)
				for (int z = 0; z <= cells; z++)
					verts.Add(new Vector3(x, height(x, z) / 3f, z));
			TerrainHeightmap heightmap = new TerrainHeightmap(verts, cells);
			MovementGrid2D.GenerateGrid(ref heightmap);
		}

		static Transform Part(string name, Transform parent, Vector3 local)
		{
			Transform part = new GameObject(name).transform;
			part.SetParent(parent, false);
			part.localPosition = local;
			return part;
		}

		// The shipped ship placed by CustomBattleRuntime in loading mode with the editor's behaviour.
		static Ship Warship(Unit.UnitType side, Vector3 position, ShipBehaviourType behaviour)
		{
			AncientWarfare3.Host.Program.Register();
			GameObject ship = Object.Instantiate(Resources.Load<GameObject>("Objects/Galleon"));
			ship.GetComponent<Unit>().unitType = side;
			ship.transform.position = position;
			Ship s = ship.GetComponent<Ship>();
			s.isLoadingMode = true;
			s.behaviourType = behaviour;
			return s;
		}

		// CustomBattleRuntime's last loading step: the ship target manager, the ships leave loading mode.
		static void SetSail()
		{
			ShipTargetManager.Create();
			foreach (Ship ship in Ship.AllShips) ship.isLoadingMode = false;
		}

		static void EndBattle()
		{
			// The flag stands for the runtime scene; no later test runs in it
			typeof(GameManager).GetField("isCustomBattleRuntime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			EngineLoop.Reset();
		}

		[Fact]
		public void LandingShipSailsAroundTheReefToTheCoastAndLetsItsCrewOff()
		{
			EngineLoop.Reset();
			GameManager.SimulateCustomBattleRuntime();
			try
			{
				// Open water, a reef across the straight course (x 48..72 m, z 51..57 m) in its shoal, the coast from z 108 m.
				Sea(40, (x, z) => z >= 36 ? 1f : x >= 16 && x <= 24 && z >= 17 && z <= 19 ? -2f : x >= 15 && x <= 25 && z >= 16 && z <= 20 ? -6f : -12f);
				new GameObject("UnitManager").AddComponent<UnitManagerV2>(); //the ship's gunners join it
				Ship ship = Warship(Unit.UnitType.Blue, new Vector3(60f, 0f, 15f), ShipBehaviourType.Landing);
				EngineLoop.RunFrame();
				MovementAgent sailor = new GameObject("Sailor").AddComponent<MovementAgent>();
				sailor.transform.position = ship.transform.position + Vector3.up;
				sailor.SetGrid(ship.GetComponent<MovementGrid>());
				ship.EnablePathfindingIfNotEnabled(sailor);
				SetSail();

				Vector3 coast = new Vector3(60f, 0f, 108f);
				bool overReef = false;
				for (int i = 0; i < 60 * 90 && sailor.enabled; i++)
				{
					EngineLoop.RunFrame();
					Thread.Sleep(1);
					Vector3 p = ship.transform.position;
					overReef |= p.x > 48f && p.x < 72f && p.z > 51f && p.z < 57f;
				}
				Assert.True(ship.HasCoastTarget);
				Assert.Equal(coast, ship.CoastTargetNode.GlobalPosition);
				Assert.False(overReef);
				Assert.False(sailor.enabled);
				Assert.True(Mathp.FlatDistance(ship.transform.position, coast) < ship.rotationRadius * 0.5f, "at " + ship.transform.position);
				// landed: it stays
				Vector3 landed = ship.transform.position;
				EngineLoop.Run(60);
				Assert.Equal(landed.x, ship.transform.position.x);
				Assert.Equal(landed.z, ship.transform.position.z);
			}
			finally
			{
				EndBattle();
			}
		}

		[Fact]
		public void ShipFiresTheBroadsideFacingTheEnemyShipOnlyOnceReloaded()
		{
			EngineLoop.Reset();
			GameManager.SimulateCustomBattleRuntime();
			try
			{
				Sea(40, (x, z) => -12f);
				new GameObject("UnitManager").AddComponent<UnitManagerV2>();
				// Sailing side by side 35 m apart: the red ship is on the blue one's left, the blue on the red one's right.
				Ship blue = Warship(Unit.UnitType.Blue, new Vector3(80f, 0f, 20f), ShipBehaviourType.Attack);
				Ship red = Warship(Unit.UnitType.Red, new Vector3(45f, 0f, 20f), ShipBehaviourType.Attack);
				blue.experience = red.experience = 1f;
				EngineLoop.RunFrame();
				SetSail();

				// the balls each ship fired (they stay at the muzzle: physics is plain)
				System.Func<Unit.UnitType, Rigidbody[]> balls = side => Object.FindObjectsOfType<Rigidbody>().Where(n => n.name == "CannonBall(Clone)"
					&& Vector3.Distance(n.transform.position, blue.transform.position) < Vector3.Distance(n.transform.position, red.transform.position) == (side == Unit.UnitType.Blue)).ToArray();
				EngineLoop.Run(60);
				Assert.Single(balls(Unit.UnitType.Blue));
				Assert.Single(balls(Unit.UnitType.Red));
				Assert.All(balls(Unit.UnitType.Blue), b => Assert.True(b.velocity.x < -90f && b.transform.position.x < blue.transform.position.x));
				Assert.All(balls(Unit.UnitType.Red), b => Assert.True(b.velocity.x > 90f && b.transform.position.x > red.transform.position.x));

				// reloading takes 8 s for a crew of full experience
				EngineLoop.Run(60 * 6);
				Assert.Single(balls(Unit.UnitType.Blue));
				EngineLoop.Run(60 * 2);
				Assert.Equal(2, balls(Unit.UnitType.Blue).Length);
				Assert.Equal(2, balls(Unit.UnitType.Red).Length);
			}
			finally
			{
				EndBattle();
			}
		}
		[Fact]
		public void BoardingShipTiesTheDecksWithARopeSoItsSailorWalksOverToTheEnemyDeck()
		{
			EngineLoop.Reset();
			GameManager.SimulateCustomBattleRuntime();
			try
			{
				Sea(40, (x, z) => -12f);
				new GameObject("UnitManager").AddComponent<UnitManagerV2>(); //the ships' gunners join it
				Ship blue = Warship(Unit.UnitType.Blue, new Vector3(80f, 0f, 20f), ShipBehaviourType.Attack);
				Ship red = Warship(Unit.UnitType.Red, new Vector3(47f, 0f, 20f), ShipBehaviourType.Attack);
				red.boardingType = CustomBattleData.CustomBattleObject.ShipBehaviour.BoardingBehaviourType.Off;
				EngineLoop.RunFrame();
				MovementAgent sailor = new GameObject("Sailor").AddComponent<MovementAgent>();
				sailor.transform.position = blue.transform.TransformPoint(new Vector3(2f, 1f, 4f));
				sailor.SetGrid(blue.GetComponent<MovementGrid>());
				SetSail();

				EngineLoop.Run(60);
				Assert.NotNull(Object.FindObjectOfType<LineRenderer>());
				Assert.False(MovementGrid.GridsConnected(blue.GetComponent<MovementGrid>(), red.GetComponent<MovementGrid>()));
				EngineLoop.Run(90);
				Assert.True(MovementGrid.GridsConnected(blue.GetComponent<MovementGrid>(), red.GetComponent<MovementGrid>()));

				MovementGrid redDeck = red.GetComponent<MovementGrid>();
				Node goal = redDeck.PlaceOnGrid(red.transform.TransformPoint(new Vector3(-2f, 1f, -4f)));
				sailor.SetDestination(goal);
				for (int i = 0; i < 600 && sailor.CurrentNode != goal; i++)
				{
					EngineLoop.RunFrame();
					Thread.Sleep(1);
				}
				Assert.Same(goal, sailor.CurrentNode);
				Assert.Same(redDeck, sailor.CurrentGrid);
			}
			finally
			{
				EndBattle();
			}
		}
	}
}
