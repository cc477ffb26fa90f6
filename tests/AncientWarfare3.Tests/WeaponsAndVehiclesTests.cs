using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AncientWarfare3.AW3Aero;
using AncientWarfare3.Host;
using AncientWarfare3.ShipMovement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Caliber = BulletDatabase.Caliber;
using ScopeSize = AttachmentDatabase.ScopeSize;
using ShipBehaviourType = CustomBattleData.CustomBattleObject.ShipBehaviour.ShipBehaviourType;

namespace AncientWarfare3.Tests
{
	// The shipped equipment in the arsenal viewer, a rifle's shot, weapons fitted from the attachment and bullet databases, the
	// airdrop, vehicle colour schemes, the war plane's flight and ships at sea.
	public class WeaponsAndVehiclesTests : System.IDisposable
	{
		/// <summary>
		/// Stays null in tests that never call StartGame, and Dispose then skips the cleanup.
		/// </summary>
		string data;

		// The start as the host runs it, up to the main menu: GameManager.Init has loaded the shipped data.
		void StartGame()
		{
			EngineLoop.Reset();
			// as in a new process: the asset references are loaded again (their databases name this start's prefabs)
			typeof(GameManager).GetField("resourceReferences", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// Each test gets its own temporary data folder.
			data = Directory.CreateTempSubdirectory("aw3-weapons").FullName;
			Program.UseDataFolder(data);
			Program.Register();
			SceneManager.LoadScene(Program.FirstScene);
			// Up to 300 frames (5 s) to reach the main menu.
			for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != "MainMenu"; i++) EngineLoop.RunFrame();
			Assert.True(GameManager.IsMainMenu);
		}

		public void Dispose()
		{
			// xUnit creates a new instance for each test and disposes it after that test.
			if (data == null) return;
			EngineLoop.Reset();
			Directory.Delete(data, true);
		}

		// A scene past the main menu, loaded as its button loads it.
		static void LoadScene(string name, System.Action build)
		{
			// The name is registered before loading so the load runs the build. One frame lets the
			// scene start.
			SceneManager.RegisterScene(name, build);
			SceneManager.LoadScene(name);
			EngineLoop.RunFrame();
		}

		static Text UiText(string name, Transform parent)
		{
			// The RectTransform is given at creation. worldPositionStays false keeps the local
			// layout under the panel.
			Text text = new GameObject(name, typeof(RectTransform)).AddComponent<Text>();
			text.transform.SetParent(parent, false);
			return text;
		}

		[Fact]
		public void ArsenalViewerStepsThroughTheShippedEquipmentWithNameCountAndStats()
		{
			StartGame();
			Arsenal arsenal = null;
			// The arsenal scene: the main camera and the viewer with its panel, texts and buttons.
			LoadScene("Arsenal", () =>
			{
				new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
				arsenal = new GameObject("Arsenal").AddComponent<Arsenal>();
				arsenal.objectPanel = new GameObject("ObjectPanel", typeof(RectTransform)).transform;
				arsenal.nameText = UiText("Name", arsenal.objectPanel);
				arsenal.descriptionText = UiText("Description", arsenal.objectPanel);
				arsenal.amountText = UiText("Amount", arsenal.objectPanel);
				arsenal.previousButton = UiButton("Previous", arsenal.gameObject);
				arsenal.nextButton = UiButton("Next", arsenal.gameObject);
			});
			EngineLoop.RunFrame();

			EquipmentDatabase.ED_Object[] items = GameManager.equipmentDatabase.objects;
			// Stat texts are the panel's texts after the first three (name, description, amount).
			// They come as label and value pairs.
			System.Func<string[]> stats = () => arsenal.objectPanel.GetComponentsInChildren<Text>().Skip(3).Select(t => t.text).ToArray();
			List<string> shown = new List<string>();
			for (int i = 0; i < items.Length; i++)
			{
				string name = arsenal.nameText.text;
				shown.Add(name);
				// The count is 1-based: "1/n" for the first item.
				Assert.Equal((i + 1) + "/" + items.Length, arsenal.amountText.text);
				Assert.Equal(items.Single(n => n.name == name).prefab.name + "(Clone)", arsenal.currentObject.name);
				if (name == "Sword")
					Assert.Equal(new[] { "Damage", "50", "Tags", "Sharp", "Allow Shield" }, stats());
				else if (name == "Rifle")
					Assert.Equal(new[] { "Damage", "30", "Rpm", "600", "Rounds", "30", "Caliber", "5.56mm", "Firemodes", "Auto", "Semi" }, stats());
				else if (name == "Helmet")
					Assert.Empty(stats());
				// After the last item, next wraps to the first, so Sword is shown again below.
				arsenal.nextButton.onClick.Invoke();
				EngineLoop.RunFrame();
			}
			// every item once: primary weapons first, then secondary, support, shield, chest plate, helmet, the rest
			Assert.Equal(items.Select(n => n.name).OrderBy(n => n), shown.OrderBy(n => n));
			// Filtering shown by membership keeps the viewer's order, which must match this list.
			string[] sorted = { "Sword", "Bow", "Rifle", "Pistol", "Medikit", "Ammokit", "Shield", "Chest Plate", "Helmet", "Grenade" };
			Assert.Equal(sorted, shown.Where(sorted.Contains));
			Assert.Equal("Sword", arsenal.nameText.text);
			// Previous from the first item wraps to the last.
			arsenal.previousButton.onClick.Invoke();
			Assert.Equal(shown[items.Length - 1], arsenal.nameText.text);
		}

		[Fact]
		public void RifleHeldByAUnitFiresBulletsFromItsPoolWithTheRoundsDamageDropsShellsAndReloads()
		{
			StartGame();
			GameObject unit = null;
			// A soldier of the test range as its prefab holds it: its hand bone, animator, helpers and equipment (the rifle, id 3).
			LoadScene("TestRange", () =>
			{
				unit = new GameObject("Soldier");
				unit.AddComponent<Unit>().unitType = Unit.UnitType.Blue;
				unit.AddComponent<Animator>();
				unit.AddComponent<CharacterHelpComponent>();
				// Weapon id 3 is the rifle.
				unit.AddComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData { weaponId = 3 };
				Transform armature = new GameObject("Armature").transform;
				armature.SetParent(unit.transform, false);
				Transform leftHand = new GameObject("LeftHand_end").transform;
				leftHand.SetParent(armature, false);
				new GameObject("RightHand_end").transform.SetParent(armature, false);
				unit.AddComponent<AnimationHelper>().leftHand_end = leftHand;
				// Armorized while the scene is built, before its first frame.
				UnitArmorizer.ArmorizeUnit(unit);
			});
			EngineLoop.RunFrame();
			ModernWeapon rifle = unit.GetComponent<CharacterHelpComponent>().currentModernWeapon;
			Assert.Equal("Rifle(Clone)", rifle.name);
			Assert.Equal(30, rifle.MagazineContent);

			unit.GetComponent<AnimationHelper>().Shoot(1, Vector3.forward);
			// a copy the pool made at the start (kept across scenes), carrying the 5.56 mm round's damage, not the rifle's own 30
			Projectile bullet = Assert.Single(Object.FindObjectsOfType<Projectile>());
			Assert.Equal("DontDestroyOnLoad", bullet.gameObject.scene.name);
			// The round's 35 replaces the rifle's own damage.
			Assert.Equal(35f, bullet.damage);
			Assert.Equal(GameManager.bulletDatabase.defaultBullets[0], bullet.bullet);
			Assert.Equal(Unit.UnitType.Blue, bullet.ownerType);
			Assert.True(bullet.GetComponent<Rigidbody>().velocity.z > 250f);
			Shell shell = Assert.Single(Object.FindObjectsOfType<Shell>());
			Assert.Equal(rifle.bulletShellSpawnPoint.position, shell.transform.position);
			// Each shot takes one round: 30 → 29.
			Assert.Equal(29, rifle.MagazineContent);

			// The magazine runs dry at 600 rounds a minute (3 s); 4 s after its shot each bullet is back in its pool, 5 s after each shell.
			for (int i = 0; i < 60 * 9; i++)
			{
				unit.GetComponent<AnimationHelper>().Shoot(1, Vector3.forward);
				EngineLoop.RunFrame();
			}
			Assert.Equal(0, rifle.MagazineContent);
			Assert.Empty(Object.FindObjectsOfType<Projectile>());
			Assert.Empty(Object.FindObjectsOfType<Shell>());

			// The reload animation's events: the magazine drops, the hand takes a new one and puts it in.
			GameObject magazine = rifle.currentMagazine;
			// The events are sent in the order the reload animation raises them.
			foreach (string animationEvent in new[] { "DropMagazine", "GrabMagazine", "InsertMagazine" })
				unit.SendMessage(animationEvent);
			// The old magazine is let go with a rigidbody. The new one sits where the magazine
			// prefab sits.
			Assert.Null(magazine.transform.parent);
			Assert.NotNull(magazine.GetComponent<Rigidbody>());
			Assert.Same(rifle.magazinePrefab.transform.parent, rifle.currentMagazine.transform.parent);
			Assert.Equal(30, rifle.MagazineContent);
			unit.GetComponent<AnimationHelper>().Shoot(1, Vector3.forward);
			Assert.Equal(29, rifle.MagazineContent);
			// Firing still takes bullets from the pool kept across scenes.
			Assert.Equal("DontDestroyOnLoad", Assert.Single(Object.FindObjectsOfType<Projectile>()).gameObject.scene.name);
		}

		// A prefab asset, as the game's prefabs are: built once, outside the scene, no Awake or Update.
		static GameObject Prefab(string path, System.Action<GameObject> build)
		{
			// The factory is registered under the path, then loaded through Resources.
			Resources.RegisterPrefab(path, () =>
			{
				GameObject go = new GameObject(Path.GetFileName(path));
				build(go);
				return go;
			});
			return Resources.Load<GameObject>(path);
		}

		/// <summary>
		/// The id is both the prefab path and the database id. The entry's name is the attachment
		/// type plus the id.
		/// </summary>
		static AttachmentDatabase.AD_Object Entry<T>(int id, Unit.UnitEra era, ScopeSize size = ScopeSize.None, System.Action<T> set = null) where T : Attachment
		{
			GameObject prefab = Prefab("Attachments/" + id, go => { T attachment = go.AddComponent<T>(); set?.Invoke(attachment); });
			return new AttachmentDatabase.AD_Object { name = typeof(T).Name + id, id = id, prefab = prefab, era = era, scopeSize = size };
		}

		// A weapon of the shipped equipment as Armorizer hands it to a unit: its attachment ids set before its Start fits them.
		static ModernWeapon Shipped(int id, ModernWeapon.AttachmentStartData attachments = null)
		{
			// The ids are set after Instantiate but before the frame that runs Start, which fits
			// them.
			ModernWeapon weapon = Object.Instantiate(GameManager.equipmentDatabase.GetPrefab(id)).GetComponent<ModernWeapon>();
			weapon.attachmentStartData = attachments;
			EngineLoop.RunFrame();
			return weapon;
		}

		[Fact]
		public void RifleFitsTheSightBarrelModificationGripAndBayonetItsAttachmentIdsName()
		{
			StartGame();
			// As Armorizer hands a unit's weapon its attachment ids (sight, barrel, modification, grip, bayonet, round).
			ModernWeapon rifle = Shipped(3, new ModernWeapon.AttachmentStartData(1, 2, 3, 4, 5, 0));

			Attachment[] fitted = { rifle.currentWeaponSight, rifle.currentWeaponBarrel, rifle.currentWeaponModification, rifle.currentWeaponGrip, rifle.currentBayonet };
			for (int i = 0; i < fitted.Length; i++)
			{
				Assert.NotNull(fitted[i]);
				Assert.Same(rifle.transform, fitted[i].transform.parent);
				// The shipped database's first five entries are the ones fitted here, in this
				// order. What is fitted is a copy, not the prefab.
				Assert.NotSame(GameManager.attachmentDatabase.attachments[i].prefab, fitted[i].gameObject);
			}
			// A fitted sight hides the iron sight; with none fitted, it shows, as the next test
			// checks.
			Assert.False(rifle.ironSight.activeSelf);
			Assert.Equal(0.8f, rifle.recoilSettings.wvr);
			// the suppressor: the shot is heard as far as a silenced shot
			Assert.Equal(rifle.audioData.silencedShotSoundRange * 0.5f, rifle.ShotSoundRange);
		}

		[Fact]
		public void RifleRefusesAttachmentsOfAnotherEraCalibreOrALargerScope()
		{
			StartGame();
			// Added entries: 6 is a medium scope for every era; 7 is a barrel only for 7.62×51 mm;
			// 8 is a WWII grip; 9 is a small scope allowed only in WWII.
			GameManager.attachmentDatabase.attachments = GameManager.attachmentDatabase.attachments.Concat(new[]
			{
				Entry<WeaponSight>(6, Unit.UnitEra.All, ScopeSize.Medium),
				Entry<WeaponBarrel>(7, Unit.UnitEra.All, set: b => { b.restrictedCalibers = true; b.allowedCalibers = new[] { Caliber._7_62x51mm }; }),
				Entry<WeaponGrip>(8, Unit.UnitEra.WWII),
				Entry<WeaponSight>(9, Unit.UnitEra.WWII, ScopeSize.Small, s => s.allowedEras = new[] { Unit.UnitEra.WWII }),
			}).ToArray();
			// Sight 6, barrel 7 and grip 8 are all refused, for scope size, calibre and era in
			// turn.
			ModernWeapon rifle = Shipped(3, new ModernWeapon.AttachmentStartData(6, 7, 0, 8, 0, 0));

			Assert.Null(rifle.currentWeaponSight);
			Assert.Null(rifle.currentWeaponBarrel);
			Assert.Null(rifle.currentWeaponGrip);
			Assert.True(rifle.ironSight.activeSelf);
			// Nothing is fitted, inactive children included.
			Assert.Empty(rifle.GetComponentsInChildren<Attachment>(true));
			Assert.False(rifle.AllowSight(GameManager.attachmentDatabase.GetAttachment(9)));
			// An id no entry has gives null.
			Assert.Null(GameManager.attachmentDatabase.GetAttachment(99));
		}

		[Fact]
		public void PistolTakesItsCalibresDefaultRoundOrTheSpecialRoundItIsLoadedWith()
		{
			StartGame();
			// Id 4 is the pistol.
			ModernWeapon pistol = Shipped(4);
			// the 9 mm round's damage, not the pistol's own 20
			Assert.Equal(25f, pistol.damage);
			// a special round of its calibre is a reason to show the attachment panel
			Assert.True(pistol.AllowCustomization);

			// Round id 1 in the round slot. Start has already run, so the setup is called again by
			// hand.
			pistol.attachmentStartData = new ModernWeapon.AttachmentStartData(0, 0, 0, 0, 0, 1);
			pistol.AttachmentSetup();
			Assert.Equal(32f, pistol.damage);

			// No default round for the calibre, or an id no round has: nothing replaces the weapon's own values.
			Bullet none = GameManager.bulletDatabase.GetDefaultBulletStruct(Caliber._44Magnum);
			Assert.Equal(Caliber._44Magnum, none.caliber);
			Assert.Equal(0f, none.damage);
			Assert.Equal(0f, GameManager.bulletDatabase.GetBulletStruct(99).damage);
			pistol.realCaliber = Caliber._44Magnum;
			Assert.False(pistol.AllowCustomization);
		}

		[Fact]
		public void AirdropPlaneFliesToItsDropPositionAndItsPackageHoldsOnlyWhatTheBattleAllows()
		{
			StartGame();
			new GameObject("Player").AddComponent<CharacterMovementController>();

			// As CustomBattleRuntime starts a battle with airdrops every 30 seconds: melee weapons of the medieval era or of every era.
			CustomBattleRuntime.SimulateLoaded();
			new GameObject("AirdropController").AddComponent<AirdropController>().Init(CustomBattleData.AirdropInterval._30s,
				new CustomBattleData.AirdropSettings
				{
					allowedEras = new[] { new Tuple<Unit.UnitEra, bool>(Unit.UnitEra.Medieval, true), new Tuple<Unit.UnitEra, bool>(Unit.UnitEra.Modern, false) },
					allowMeleeType = true,
				});
			// One second in, no plane yet.
			EngineLoop.Run(60);
			Assert.Null(Object.FindObjectOfType<AC130>());

			AC130 plane = null;
			// Up to 15 s for the plane to appear, then 15 s more for its drop.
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
			// The package appears 5 m below the plane's drop position.
			Assert.True(Vector3.Distance(drop - Vector3.up * 5f, dropped.transform.position) < 0.01f);
			// Of a disallowed era (rifle, pistol, RPG), ranged (bow), support not allowed: none of these is packed, the sword is.
			foreach (var type in new[] { EquipmentDatabase.EquipmentType.Rpg, EquipmentDatabase.EquipmentType.SecondaryWeapon, EquipmentDatabase.EquipmentType.Support })
				Assert.Null(dropped.equipment.GetItem(new[] { type }));
			// Thirty draws from the primary weapons. The sword (id 1) must come up; the bow (2)
			// and the rifle (3) never.
			var packed = Enumerable.Range(0, 30).Select(i => dropped.equipment.GetItem(new[] { EquipmentDatabase.EquipmentType.PrimaryWeapon })).ToList();
			Assert.Contains(GameManager.equipmentDatabase.GetPrefab(1), packed);
			Assert.DoesNotContain(GameManager.equipmentDatabase.GetPrefab(2), packed);
			Assert.DoesNotContain(GameManager.equipmentDatabase.GetPrefab(3), packed);

			// The plane leaves at its target; the player opens the package.
			EngineLoop.Run(900);
			Assert.Null(Object.FindObjectOfType<AC130>());
			dropped.Interact();
			EngineLoop.RunFrame();
			Assert.Null(Object.FindObjectOfType<AirdropPackage>());
			// Opening the package leaves its one weapon, a melee one, and removes the package.
			Assert.IsType<AncientWeapon>(Assert.Single(Object.FindObjectsOfType<Weapon>()));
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
			// The panel is built inactive and activated once its fields and selection are set.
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
			// The selection is added after its text and arrows exist.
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
				// The fourth vehicle has no colour-changeable part; the checks below cover only
				// the three that do.
				if (i < 3) vehicle.AddComponent<ColorChangeableVehicle>().renderers = new Renderer[] { vehicle.AddComponent<MeshRenderer>() };
				selected.Add(vehicle);
			}
			VehicleColorPanel panel = ColorPanel(out Button right, out Button merge, out GameObject errorPanel);
			EngineLoop.RunFrame();

			// All three share one scheme, so there is no error panel. One step right makes scheme
			// 1 (Desert).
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
			// The schemes now differ (2, 1, 1). Merging takes the most used, 1.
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
			// Rotors stay off until the plane is enabled for the runtime.
			Assert.False(plane.rotors[0].enabled);

			plane.EnableForRuntime();
			Assert.True(plane.rotors[0].enabled);
			EngineLoop.Run(60);
			// After 1 s it has flown more than 40 m along z.
			Assert.True(go.transform.position.z > 40f);
			Assert.NotEqual(Quaternion.identity, propeller.transform.localRotation);

			// A ground target behind it and to the right, as WarPlane hands its AI control.
			Vector3 target = new Vector3(400f, 35f, -300f);
			plane.wpAIControl.SetTarget(target);
			float closest = float.MaxValue;
			// 3600 frames is 60 s to turn and pass within 15 m of the target.
			for (int i = 0; i < 3600; i++)
			{
				EngineLoop.RunFrame();
				closest = Mathf.Min(closest, Vector3.Distance(go.transform.position, target));
			}
			Assert.True(closest < 15f, "closest " + closest);
			// Velocity is exactly forward times the controller's speed.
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
			// Registers the shipped assets before the galleon prefab is loaded.
			AncientWarfare3.Host.Program.Register();
			GameObject ship = Object.Instantiate(Resources.Load<GameObject>("Objects/Galleon"));
			ship.GetComponent<Unit>().unitType = side;
			ship.transform.position = position;
			Ship s = ship.GetComponent<Ship>();
			// In loading mode until SetSail.
			s.isLoadingMode = true;
			s.behaviourType = behaviour;
			return s;
		}

		// CustomBattleRuntime's last loading step: the ship target manager, the ships leave loading mode.
		static void SetSail()
		{
			ShipTargetManager.Create();
			// The target manager is created before any ship leaves loading mode.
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
			// The battle flag is set here and cleared in EndBattle, in the finally block, even
			// when an assertion fails.
			GameManager.SimulateCustomBattleRuntime();
			try
			{
				// Open water, a reef across the straight course (x 48..72 m, z 51..57 m) in its shoal, the coast from z 108 m.
				Sea(40, (x, z) => z >= 36 ? 1f : x >= 16 && x <= 24 && z >= 17 && z <= 19 ? -2f : x >= 15 && x <= 25 && z >= 16 && z <= 20 ? -6f : -12f);
				new GameObject("UnitManager").AddComponent<UnitManagerV2>(); //the ship's gunners join it
				Ship ship = Warship(Unit.UnitType.Blue, new Vector3(60f, 0f, 15f), ShipBehaviourType.Landing);
				// a path asked for first from off the grid (no node there) finds none; the worker goes on with the next
				MovementGrid2D.Instance.AddJob(new MovementGrid2D.MovementGrid2DJob(ship, new Vector3(-30f, 0f, 15f), new Vector3(60f, 0f, 108f)));
				// Gives the worker time to take the job that finds no path.
				Thread.Sleep(200);
				EngineLoop.RunFrame();
				MovementAgent sailor = new GameObject("Sailor").AddComponent<MovementAgent>();
				sailor.transform.position = ship.transform.position + Vector3.up;
				// A crew member on the ship's deck grid. The ship keeps sailing while he is on it.
				sailor.SetGrid(ship.GetComponent<MovementGrid>());
				ship.EnablePathfindingIfNotEnabled(sailor);
				SetSail();

				Vector3 coast = new Vector3(60f, 0f, 108f);
				bool overReef = false;
				// Up to 90 s, ending early once the sailor is disabled on landing.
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
				// Within half the ship's turning radius of the coast node.
				Assert.True(Mathp.FlatDistance(ship.transform.position, coast) < ship.rotationRadius * 0.5f, "at " + ship.transform.position);
				// landed: it stays
				Vector3 landed = ship.transform.position;
				// One more second: the landed ship keeps its x and z.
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
				// Blue at x 80, red at x 45. Each broadside faces the other along x.
				Ship red = Warship(Unit.UnitType.Red, new Vector3(45f, 0f, 20f), ShipBehaviourType.Attack);
				// Full experience: an 8 s reload.
				blue.experience = red.experience = 1f;
				EngineLoop.RunFrame();
				SetSail();

				// the balls each ship fired (they stay at the muzzle: physics is plain)
				System.Func<Unit.UnitType, Rigidbody[]> balls = side => Object.FindObjectsOfType<Rigidbody>().Where(n => n.name == "CannonBall(Clone)"
					&& Vector3.Distance(n.transform.position, blue.transform.position) < Vector3.Distance(n.transform.position, red.transform.position) == (side == Unit.UnitType.Blue)).ToArray();
				// One second: one ball from each side.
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
				// 33 m apart. Red's boarding is off, so only blue's rope ties the decks.
				Ship red = Warship(Unit.UnitType.Red, new Vector3(47f, 0f, 20f), ShipBehaviourType.Attack);
				red.boardingType = CustomBattleData.CustomBattleObject.ShipBehaviour.BoardingBehaviourType.Off;
				EngineLoop.RunFrame();
				MovementAgent sailor = new GameObject("Sailor").AddComponent<MovementAgent>();
				sailor.transform.position = blue.transform.TransformPoint(new Vector3(2f, 1f, 4f));
				sailor.SetGrid(blue.GetComponent<MovementGrid>());
				SetSail();

				// After 1 s the rope shows but the decks are not joined yet; 1.5 s later they are.
				EngineLoop.Run(60);
				Assert.NotNull(Object.FindObjectOfType<LineRenderer>());
				Assert.False(MovementGrid.GridsConnected(blue.GetComponent<MovementGrid>(), red.GetComponent<MovementGrid>()));
				EngineLoop.Run(90);
				Assert.True(MovementGrid.GridsConnected(blue.GetComponent<MovementGrid>(), red.GetComponent<MovementGrid>()));

				MovementGrid redDeck = red.GetComponent<MovementGrid>();
				Node goal = redDeck.PlaceOnGrid(red.transform.TransformPoint(new Vector3(-2f, 1f, -4f)));
				sailor.SetDestination(goal);
				// Up to 600 frames (10 s) for the sailor to reach the red deck's node.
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
