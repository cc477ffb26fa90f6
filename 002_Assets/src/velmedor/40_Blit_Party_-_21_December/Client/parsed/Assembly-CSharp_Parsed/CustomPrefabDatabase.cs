/*
 * Keeps an in-memory array of prefab entries. Each entry pairs a CustomPrefabData with a display
 * name, an optional icon, a file path and workshop markers. LoadOwnUnits is a coroutine that fills
 * the array from XML files in the save folder, yielding progress fractions as it goes, and then
 * attaches PNG thumbnails. After that, AddObject, UpdateObject, RemoveObject and SetWorkshopUnits
 * edit the array. Local entries are matched by path and workshop entries by their isWorkshopItem
 * flag. Adding and removing build a new array instead of resizing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class CustomPrefabData : ICloneable
{
    public CustomPrefabData(SerializableVector3 midPoint, CustomBattleData.CustomBattleObject[] objects)
    {
        this.midPoint = midPoint;
        this.objects = objects;
    }

    public CustomPrefabData()
    {
    }

    /// <summary>
    /// Makes a deep copy by writing this object to XML in memory and reading it back, so only
    /// members XmlSerializer can handle carry over into the copy.
    /// </summary>
    public object Clone()
    {
        using (MemoryStream ms = new MemoryStream())
        {
            XmlSerializer serializer = new XmlSerializer(typeof(CustomPrefabData));
            serializer.Serialize(ms, this);
            // Rewinds the stream so Deserialize reads from the start; otherwise it would begin at
            // the end of what was just written.
            ms.Position = 0L;
            return serializer.Deserialize(ms);
        }
    }

    public string name;

    public SerializableVector3 midPoint;

    public CustomBattleData.CustomBattleObject[] objects;
}

public class CustomPrefabDatabase
{
    public static string DefaultSavePath
    {
        get
        {
            // The trailing slash lets callers append file names and the Thumbnails folder
            // directly.
            return Application.persistentDataPath + "/CustomPrefabs/";
        }
    }

    public static string DefaultThumbnailSavePath
    {
        get
        {
            return CustomPrefabDatabase.DefaultSavePath + "Thumbnails/";
        }
    }

    /// <summary>
    /// Replaces the data of every entry whose path matches while keeping its name and icon. It does
    /// nothing when the array is null or no path matches.
    /// </summary>
    public void UpdateObject(string path, CustomPrefabData data)
	{
		if (this.objects == null)
		{
			return;
		}
		for (int i = 0; i < this.objects.Length; i++)
		{
			if (this.objects[i].path == path)
			{
				this.objects[i].data = data;
			}
		}
	}

    public void AddObject(string path, CustomPrefabData data, Sprite icon)
	{
		if (this.objects == null)
		{
			this.objects = new CustomPrefabDatabase.CP_Object[0];
		}
		// Builds a new array one longer than the old one. The display name is the file stem, so
		// "dir/Foo.xml" becomes "Foo".
		this.objects = this.objects.Concat(new CustomPrefabDatabase.CP_Object[]
		{
			new CustomPrefabDatabase.CP_Object(Path.GetFileNameWithoutExtension(path), icon, data)
			{
				path = path
			}
		}).ToArray<CustomPrefabDatabase.CP_Object>();
	}

	/// <summary>
	/// Drops all existing workshop entries and appends one per tuple of (id, data, icon), naming
	/// each from data.name. Their path stays null, so path-based update and remove never touch
	/// them.
	/// </summary>
	public void SetWorkshopUnits(List<(ulong, CustomPrefabData, Sprite)> items)
	{
		List<CustomPrefabDatabase.CP_Object> list = this.objects.ToList<CustomPrefabDatabase.CP_Object>();
		// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
		for (int i = list.Count - 1; i >= 0; i--)
		{
			if (list[i].isWorkshopItem)
			{
				list.RemoveAt(i);
			}
		}
		for (int j = 0; j < items.Count; j++)
		{
			list.Add(new CustomPrefabDatabase.CP_Object(items[j].Item2.name, items[j].Item3, items[j].Item2)
			{
				isWorkshopItem = true,
				workshopId = items[j].Item1
			});
		}
		this.objects = list.ToArray();
	}

	/// <summary>
	/// Removes only the first entry with this path.
	/// </summary>
	public void RemoveObject(string path)
	{
		if (this.objects == null)
		{
			return;
		}
		for (int i = 0; i < this.objects.Length; i++)
		{
			if (this.objects[i].path == path)
			{
				List<CustomPrefabDatabase.CP_Object> list = this.objects.ToList<CustomPrefabDatabase.CP_Object>();
				list.RemoveAt(i);
				this.objects = list.ToArray();
				return;
			}
		}
	}

	/// <summary>
	/// Yields progress from 0 to 1 for a loading display. After listing the files it yields 0.1.
	/// The parse pass then reports every tenth file in the range 0.1 to 0.55; for example, file 10
	/// of 20 gives 0.1 + 0.45 × 0.5 = 0.325.
	/// </summary>
	public IEnumerator<float> LoadOwnUnits()
	{
		bool directoryMissing = !Directory.Exists(CustomPrefabDatabase.DefaultSavePath);
		if (directoryMissing)
		{
			Debug.Log("Prefab save directory is missing!");
			this.objects = new CustomPrefabDatabase.CP_Object[0];
		}
		else
		{
			List<CustomPrefabDatabase.CP_Object> objects = new List<CustomPrefabDatabase.CP_Object>();
			string[] files = Directory.GetFiles(CustomPrefabDatabase.DefaultSavePath);
			yield return 0.1f;
			int count = files.Length;
			XmlSerializer serializer = new XmlSerializer(typeof(CustomPrefabData));
			string[] extensions = CustomBattleEditor.battleFileExtensions;
			for (int i = 0; i < count; i++)
			{
				// Only existing files whose extension, dot included, is in battleFileExtensions
				// are parsed.
				bool isPrefabFile = File.Exists(files[i]) && Array.IndexOf<string>(extensions, Path.GetExtension(files[i])) != -1;
				if (isPrefabFile)
				{
					using (XmlReader reader = XmlReader.Create(files[i]))
					{
						// A file that fails to parse is skipped without stopping the load.
						try
						{
							bool canDeserialize = serializer.CanDeserialize(reader);
							if (canDeserialize)
							{
								// The icon starts as null and is filled in by the thumbnail pass
								// below.
								objects.Add(new CustomPrefabDatabase.CP_Object(Path.GetFileNameWithoutExtension(files[i]), null, (CustomPrefabData)serializer.Deserialize(reader))
								{
									path = files[i]
								});
							}
						}
						catch
						{
						}
					}
				}
				bool reportProgress = i % 10 == 0;
				if (reportProgress)
				{
					yield return 0.1f + Mathp.Lerp(0f, 0.45f, (float)i / (float)count);
				}
			}
			yield return 0.55f;
			for (int i = objects.Count - 1; i >= 0; i--)
			{
				bool isMissing = objects[i] == null;
				if (isMissing)
				{
					objects.RemoveAt(i);
				}
				else
				{
					// The thumbnail is found by file stem, so Foo.xml maps to Thumbnails/Foo.png.
					string path = CustomPrefabDatabase.DefaultThumbnailSavePath + Path.GetFileNameWithoutExtension(objects[i].path) + ".png";
					bool hasThumbnail = File.Exists(path);
					if (hasThumbnail)
					{
						// The 2×2 size is only a starting value; LoadImage resizes the texture to
						// the PNG's dimensions.
						Texture2D tex = new Texture2D(2, 2);
						bool loaded = tex.LoadImage(File.ReadAllBytes(path));
						if (loaded)
						{
							TextureHelper.FastRescale(tex, 228, 128);
							Sprite icon = CustomPrefabEditor.GetRectIcon(tex);
							objects[i].rectIcon = icon;
						}
					}
					bool reportThumbnailProgress = i % 5 == 0;
					if (reportThumbnailProgress)
					{
						yield return 0.1f + Mathp.Lerp(0.45f, 1f, (float)i / (float)count);
					}
				}
			}
			// The field is replaced only at the end, so readers never see a half-loaded list.
			this.objects = objects.ToArray<CustomPrefabDatabase.CP_Object>();
			yield return 1f;
		}
		yield break;
	}

	public CustomPrefabDatabase.CP_Object[] objects;

	[Serializable]
	public class CP_Object
	{
		public CP_Object(string name, Sprite rectIcon, CustomPrefabData data)
		{
			this.name = name;
			this.rectIcon = rectIcon;
			this.data = data;
		}

		public CP_Object()
		{
		}

		public string name;

		public Sprite rectIcon;

		public CustomPrefabData data;

		public bool isWorkshopItem;

		public ulong workshopId;

		/// <summary>
		/// Set for entries loaded from disk or added with a path; null for workshop entries.
		/// </summary>
		internal string path;
	}
}
