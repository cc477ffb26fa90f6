/*
 * Loads the player's subscribed Steam Workshop custom units in two phases and shows progress on a
 * label. Init lists the subscribed ids and starts a background thread that reads each item's
 * install folder, deserializing its XML unit files into two parallel lists of units and item ids.
 * When the thread raises its finished flag, Update starts a main-thread coroutine that loads or
 * renders blue and red icons one unit per frame, then appends the units to the unit database and
 * sets LoadedAll.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Steamworks.Data;

public class CustomUnitWorkshopLoader : MonoBehaviour
{
	public Text leftAmountText;

	/// <summary>
	/// Shared by all loader instances; Init clears it once the worker starts, so later Init calls
	/// go straight to LoadedAll until other code sets it true again.
	/// </summary>
	public static bool requireUnitReload = true;

	/// <summary>
	/// Written by the worker thread and polled in Update to hand the icon phase to the main thread.
	/// </summary>
	private bool finished = false;
	private bool forceStop = false;

	public bool LoadedAll { get; private set; } = false;

	/// <summary>
	/// 0 while the worker scans (label shows ?/count), 1 while icons load (label shows
	/// index/count).
	/// </summary>
	private int displayState = 0;
	private int totalItemCount = 0;

	private int iconIndex = 0;

	private Thread worker;
	private List<CustomUnitCreator.CustomUnitData> customUnits;
	private List<ulong> customUnitIds;
	public static Steamworks.Data.PublishedFileId[] subscribedIds;

	public void Init()
	{
		if (!requireUnitReload)
		{
			LoadedAll = true;
			gameObject.SetActive(false);

			return;
		}

		//Not Initialized Check
		if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)	//Not Initialized - Not Steam Environment Check
		{
			LoadedAll = true;
			gameObject.SetActive(false);

			return;
		}

		// Removes earlier workshop units before reloading, so a reload starts from an empty
		// workshop set.
		GameManager.unitDatabase.RemoveWorkshopUnits();

		// Used here to list subscribed ids; the worker thread disposes it after scanning.
		var sw = new TSteamWorkshopV2<CustomUnitCreator.CustomUnitData>("/CustomUnit_SteamWorkshop/", new string[] { "Customunit" }, new string[] { "Prefab", "Campaign" });
		subscribedIds = sw.GetSubscribedItemIds();

		customUnits = new List<CustomUnitCreator.CustomUnitData>();
		customUnitIds = new List<ulong>();

		finished = false;
		forceStop = false;

		worker = new Thread(new ParameterizedThreadStart((object a) =>
		{
			try
			{
				for (int b = 0; b < subscribedIds.Length; b++)
				{
					// Checked once per item, so OnDestroy stops the scan between items, not in the
					// middle of one.
					if (forceStop)
					{
						break;
					};

					// Per-item try, so one failing item is logged and skipped while the rest still
					// load.
					try
					{
						string text = Steamworks.SteamUGC.GetItemInstallDirectory(subscribedIds[b]);
						if (!string.IsNullOrEmpty(text))
						{
							string text2 = null;
							DirectoryInfo directoryInfo = new DirectoryInfo(text);
							if (directoryInfo == null || !directoryInfo.Exists)
							{
								continue;
							}

							text2 = directoryInfo.FullName;
							if (!string.IsNullOrEmpty(text2))
							{
								string[] files = Directory.GetFiles(text2);
								if (files != null)
								{
									for (int l = 0; l < files.Length; l++)
									{
										// Only top-level files ending in SerializedContent.xml are
										// read; an item with several such files adds several
										// units.
										if (files[l].EndsWith("SerializedContent.xml"))
										{
											using (XmlReader xmlReader = XmlReader.Create(files[l]))
											{
												XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomUnitCreator.CustomUnitData));
												// Files whose root element does not match the unit
												// data type are skipped without a log.
												if (xmlSerializer.CanDeserialize(xmlReader))
												{
													CustomUnitCreator.CustomUnitData customUnitData = (CustomUnitCreator.CustomUnitData)xmlSerializer.Deserialize(xmlReader);
													customUnits.Add(customUnitData);
													// Added in the same step as the unit, so index i in
													// both lists names the same item; the icon cache
													// keys depend on this pairing.
													customUnitIds.Add((ulong)subscribedIds[b]);
													totalItemCount++;
												}
											}
										}
									}
								}
								else
								{
									MonoBehaviour.print("One workshop unit item has no files!");
								}
							}
						}
					}
					catch
					{
						UnityEngine.Debug.LogError("Could not load a workshop unit!");
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("CustomUnitWorkshopLoader Worker Thread crashed!");
				Debug.LogError("[CustomUnitWorkshopLoader] " + e.Message + "\n" + e.StackTrace);
			}

			if (sw != null)
			{
				sw.Dispose();
			}
			// Set after a finished scan, a stop or a crash alike, so the icon phase still runs on
			// whatever was loaded.
			finished = true;
			return;
		}));

		// Background thread, so it does not keep the process alive on quit.
		worker.IsBackground = true;
		worker.Start();

		requireUnitReload = false;

		gameObject.SetActive(true);
	}

	void Update()
	{
		if (displayState == 0)
		{
			leftAmountText.text = "?/" + totalItemCount;
		}
		else if (displayState == 1)
		{
			leftAmountText.text = iconIndex + "/" + totalItemCount;
		}

		if (finished)
		{
			StartCoroutine(IconLoadingCoroutine());
			// Cleared at once so the coroutine starts only once; displayState then moves to 1 to
			// switch the label to icon progress.
			finished = false;

			displayState++;
		}
	}

	void OnDestroy()
    {
		// Only asks the worker to stop at its next item check; the thread is not joined.
		forceStop = true;
    }

	IEnumerator IconLoadingCoroutine()
	{
		var iconCache = new SteamWorkshopIconCache();

		if (customUnits != null)
		{
			for (int i = 0; i < customUnits.Count; i++)
			{
				if (customUnits[i] != null)
				{
					//Generate entry's blue icon
					var cachedIcon = iconCache.LoadIcon(customUnitIds[i], "_Blue");
					// A cached texture is wrapped in a sprite with a centred pivot; otherwise the
					// icon is rendered at 128 and stored under the item id with the _Blue suffix.
					if (cachedIcon != null)
					{
						var newSprite = Sprite.Create(cachedIcon, new UnityEngine.Rect(0, 0, cachedIcon.width, cachedIcon.height), Vector2.one * 0.5f);
						customUnits[i].blueIcon = newSprite;
					}
					else
					{
						customUnits[i].blueIcon = CustomUnitCreator.CreateUnitIcon(customUnits[i].data, customUnits[i], Unit.UnitType.Blue, IconResolution.x128);
						cachedIcon = (Texture2D)customUnits[i].blueIcon.texture;
						//saving 1 : store the entry's blueIcon into iconCache
						iconCache.StoreIcon(customUnitIds[i], cachedIcon, "_Blue");
					}

					//Generate entry's red icon
					cachedIcon = iconCache.LoadIcon(customUnitIds[i], "_Red");
					// Same cache lookup as the blue icon, under the _Red suffix.
					if (cachedIcon != null)
					{
						var newSprite = Sprite.Create(cachedIcon, new UnityEngine.Rect(0, 0, cachedIcon.width, cachedIcon.height), Vector2.one * 0.5f);
						customUnits[i].redIcon = newSprite;
					}
					else
					{
						customUnits[i].redIcon = CustomUnitCreator.CreateUnitIcon(customUnits[i].data, customUnits[i], Unit.UnitType.Red, IconResolution.x128);
						cachedIcon = (Texture2D)customUnits[i].redIcon.texture;
						//saving 2 : store the entry's redIcon into iconCache
						iconCache.StoreIcon(customUnitIds[i], cachedIcon, "_Red");
					}
				}
				else
				{
					Debug.LogWarning("One installed workshop unit is null!");
				}

				// Zero-based, so with 5 units the last value shown is 4/5 before the object hides.
				iconIndex = i;
				// One unit per frame spreads icon rendering over many frames.
				yield return null;
			}
		}

		if (customUnits != null && customUnits.Count > 0)
		{
			GameManager.unitDatabase.AppendWorkshopUnits(customUnits);
		}

		// LoadedAll is the signal callers wait on; the loader hides itself afterwards.
		LoadedAll = true;
		gameObject.SetActive(false);

		yield return null;
	}
}
