/*
 * Loads the player's subscribed Steam Workshop prefabs in two stages and hands them to
 * GameManager.customPrefabDatabase. Init starts a background thread that reads the install folder
 * of each ID in CustomUnitWorkshopLoader.subscribedIds and deserializes every
 * SerializedContent.xml file into the shared customPrefabData list, then sets finished. Update
 * polls that flag on the main thread, starts IconLoadingCoroutine and shows progress in
 * leftPrefabAmount. The coroutine fills in a sprite for each entry, publishes the list, sets
 * LoadedAll and deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class CustomPrefabWorkshopLoader : MonoBehaviour
{
	private void Awake()
	{
		this.unitLoader = UnityEngine.Object.FindObjectOfType<CustomUnitWorkshopLoader>();
	}

	public void Init()
	{
		// The static flag is cleared once a worker has started, so later Init calls skip loading;
		// both early exits still set LoadedAll and deactivate the object, the same end state as a
		// finished load.
		if (!CustomPrefabWorkshopLoader.requiredPrefabReload)
		{
			this.LoadedAll = true;
			base.gameObject.SetActive(false);
			return;
		}
		if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
		{
			this.LoadedAll = true;
			base.gameObject.SetActive(false);
			return;
		}
		TSteamWorkshopV2<CustomPrefabData> workshop = new TSteamWorkshopV2<CustomPrefabData>("/Prefab_Workshop/", new string[]
		{
			"Prefab"
		}, new string[]
		{
			"Customunit",
			"Campaign"
		});
		this.customPrefabData = new List<ValueTuple<ulong, CustomPrefabData, Sprite>>();
		this.finished = false;
		this.forceStop = false;
		// Runs off the main thread, so it only parses files and fills the list; icon capture
		// creates scene objects and is left to the coroutine.
		this.worker = new Thread(delegate(object a)
		{
			try
			{
				Steamworks.Data.PublishedFileId[] ids = CustomUnitWorkshopLoader.subscribedIds;
				for (int i = 0; i < ids.Length; i++)
				{
					// forceStop is set by OnDestroy and checked once per item, so the thread stops
					// only between items.
					if (this.forceStop)
					{
						break;
					}
					// Errors are caught per item, so one broken item is logged and the rest still
					// load.
					try
					{
						string path = Steamworks.SteamUGC.GetItemInstallDirectory(ids[i]);
						if (!string.IsNullOrEmpty(path))
						{
							DirectoryInfo directoryInfo = new DirectoryInfo(path);
							if (directoryInfo != null && directoryInfo.Exists)
							{
								string fullName = directoryInfo.FullName;
								if (!string.IsNullOrEmpty(fullName))
								{
									string[] files = Directory.GetFiles(fullName);
									if (files != null)
									{
										for (int j = 0; j < files.Length; j++)
										{
											// Each matching file adds its own entry, so an item
											// folder holding two such files yields two entries
											// with the same ID.
											if (files[j].EndsWith("SerializedContent.xml"))
											{
												using (XmlReader xmlReader = XmlReader.Create(files[j]))
												{
													XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomPrefabData));
													if (xmlSerializer.CanDeserialize(xmlReader))
													{
														CustomPrefabData item = (CustomPrefabData)xmlSerializer.Deserialize(xmlReader);
														// The sprite slot stays null here and is filled in
														// by IconLoadingCoroutine.
														this.customPrefabData.Add(new ValueTuple<ulong, CustomPrefabData, Sprite>(ids[i].Value, item, null));
														this.totalItemCount++;
													}
												}
											}
										}
									}
									else
									{
										MonoBehaviour.print("One workshop prefab item has no files!");
									}
								}
							}
						}
					}
					catch
					{
						Debug.LogError("Could not load a workshop prefab!");
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("CustomPrefabWorkshopLoader Worker Thread crashed!");
				Debug.LogError("[CustomPrefabWorkshopLoader] " + ex.Message + "\n" + ex.StackTrace);
			}
			if (workshop != null)
			{
				workshop.Dispose();
			}
			// Set even after a crash, so Update still starts the coroutine and the loader reaches
			// LoadedAll.
			this.finished = true;
		});
		// A background thread does not keep the process alive on exit.
		this.worker.IsBackground = true;
		this.worker.Start();
		CustomPrefabWorkshopLoader.requiredPrefabReload = false;
		base.gameObject.SetActive(true);
	}

	/// <summary>
	/// displayState 0 shows an unknown count while the worker runs; 1 shows the coroutine's
	/// zero-based iconIndex against the total, for example 4/10 while the fifth of ten entries is
	/// processed.
	/// </summary>
	private void Update()
	{
		if (this.displayState == 0)
		{
			this.leftPrefabAmount.text = "?/" + this.totalItemCount;
		}
		else if (this.displayState == 1)
		{
			this.leftPrefabAmount.text = this.iconIndex + "/" + this.totalItemCount;
		}
		if (this.finished)
		{
			// Clearing finished right after starting means the coroutine starts once per load.
			base.StartCoroutine(this.IconLoadingCoroutine());
			this.finished = false;
			this.displayState++;
		}
		// Once the unit loader reports LoadedAll, the panel is shifted left by 132 units, a single
		// time.
		if (!this.updatedPosition && this.unitLoader != null && this.unitLoader.LoadedAll)
		{
			this.updatedPosition = true;
			base.gameObject.GetComponent<RectTransform>().anchoredPosition -= Vector2.right * 132f;
		}
	}

	private IEnumerator IconLoadingCoroutine()
	{
		if (this.customPrefabData != null)
		{
			SteamWorkshopIconCache iconCache = new SteamWorkshopIconCache();
			CustomPrefabEditor cpe = base.gameObject.AddComponent<CustomPrefabEditor>();
			cpe.isPassive = true;
			for (int i = 0; i < this.customPrefabData.Count; i = checked(i + 1))
			{
				if (this.customPrefabData[i].Item2 != null)
				{
					// A cached icon, keyed by workshop ID, skips the capture below.
					Texture2D tex = iconCache.LoadIcon(this.customPrefabData[i].Item1, "");
					if (tex == null)
					{
						List<GameObject> createdObjects = cpe.QuickInstantiateForIconGen(this.customPrefabData[i].Item2);
						// Waits a frame so the instantiated objects exist in the scene before
						// lighting and capture.
						yield return null;
						// Lighting is set to a fixed time of 0.35 with no fog for the capture,
						// then restored from the saved time and the main menu environment's fog
						// and weather.
						float cachedTimeOfDay = RandomEnvironmentGenerator.Instance.currentTime;
						RandomEnvironmentGenerator.Instance.SetupLighting(0.35f, FogAmount.None, false);
						Sprite icon = cpe.CaptureIcon((from n in createdObjects.Select(delegate(GameObject n)
						{
							CustomBattleEditorUnit component = n.GetComponent<CustomBattleEditorUnit>();
							return component;
						})
						where n != null
						select n).ToArray<CustomBattleEditorUnit>());
						tex = icon.texture;
						// Scales to 228 by 128 pixels (57*4 by 32*4) before caching.
						TextureHelper.FastRescale(tex, 57 * 4, 32 * 4);
						iconCache.StoreIcon(this.customPrefabData[i].Item1, tex, "");
						RandomEnvironmentGenerator.Instance.SetupLighting(cachedTimeOfDay, MainMenuEnvironmentCreator.Instance.fogAmount, MainMenuEnvironmentCreator.Instance.weather);
						yield return null;
						for (int j = 0; j < createdObjects.Count; j = checked(j + 1))
						{
							if (createdObjects[j] != null)
							{
								UnityEngine.Object.Destroy(createdObjects[j]);
							}
						}
						yield return null;
					}
					// ValueTuple is a struct, so the entry is copied, changed and written back;
					// assigning Item3 through the list indexer would not compile.
					ValueTuple<ulong, CustomPrefabData, Sprite> entry = this.customPrefabData[i];
					entry.Item3 = CustomPrefabEditor.GetRectIcon(tex);
					this.customPrefabData[i] = entry;
				}
				else
				{
					Debug.LogWarning("One installed workshop prefab is null!");
				}
				this.iconIndex = i;
				yield return null;
			}
		}
		if (this.customPrefabData != null)
		{
			// Entries whose data was null are passed on too, with a null sprite.
			GameManager.customPrefabDatabase.SetWorkshopUnits(this.customPrefabData);
		}
		this.LoadedAll = true;
		base.gameObject.SetActive(false);
		yield return null;
		yield break;
	}

	private void OnDestroy()
	{
		// Tells the worker thread to stop before its next item.
		this.forceStop = true;
	}

	/// <summary>
	/// Static, so it keeps its value when scenes change.
	/// </summary>
	public static bool requiredPrefabReload = true;

	public Text leftPrefabAmount;

	/// <summary>
	/// Written by the worker thread, read and cleared by Update.
	/// </summary>
	private bool finished;

	private bool forceStop;

	private Thread worker;

	private List<ValueTuple<ulong, CustomPrefabData, Sprite>> customPrefabData;

	private int totalItemCount;

	private int iconIndex;

	private CustomUnitWorkshopLoader unitLoader;

	public bool LoadedAll { get; private set; }

	private bool updatedPosition;

	private int displayState;
}
