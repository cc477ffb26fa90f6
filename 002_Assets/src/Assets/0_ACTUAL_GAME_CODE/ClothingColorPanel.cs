/*
 * Shows one list row per clothing color and lets the user edit that color with RGB sliders, text
 * fields, a color picker, copy/paste and saved bookmarks. Every edit is reported through
 * onColorChanged along with the color's index. Init builds one item data object per color and
 * passes them to listView, and each item's DrawItem then wires the reused row's controls to that
 * item's color. The copied color and the bookmark set are static, so every panel and row shares
 * them. Bookmarks are loaded from an XML file on the first Init and saved again after each add or
 * remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ClothingColorPanel : MonoBehaviour
{
	public UI_ListView listView;

	/// <summary>
	/// Rows read this in DrawItem, which only runs after Init has loaded it and called SetData.
	/// </summary>
	private static  ClothingColorPanel.ColorBookmarks bookmarks;
   
    public delegate void ColorChanged(int index, SerializableColor color);
	public delegate void ColorPanelClosed();
   

    public event ColorChanged onColorChanged;
	public event ColorPanelClosed onColorPanelClosed;
/// <summary>
/// Null means nothing is copied, and every row's copy/paste button switches between copy and paste
/// on this value.
/// </summary>
private static Color? copiedColor = null;


	private void Awake()
	{
		// OnDestroy removes this handler so the static scene event does not keep calling a
		// destroyed panel. A scene change only forgets the copied color.
		SceneManager.activeSceneChanged += this.SceneChanged;
	}

	private void OnDestroy()
	{
		SceneManager.activeSceneChanged -= this.SceneChanged;
	}

	private void SceneChanged(Scene arg0, Scene arg1)
	{
		copiedColor = null;
	}

	
	/// <summary>
	/// A null colors array hides the panel and leaves the list as it was. Otherwise rows are
	/// numbered from 1: three colors give "Color 1" to "Color 3" with indices 0 to 2.
	/// </summary>
	public void Init(SerializableColor[] colors)
	{
		if (bookmarks == null)
		{
			bookmarks = ClothingColorPanel.ColorBookmarks.Load();
		}
		if (colors == null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		List<UI_ListView.UI_ListViewItemData> list = new List<UI_ListView.UI_ListViewItemData>();
		for (int i = 0; i < colors.Length; i++)
		{
			int _i = i;
			list.Add(new ClothingColorPanel.ClothingColorPanelItemData
			{
				name = "Color " + (_i+1),
				index = _i,
				color = colors[_i],
				cp = this
			});
		}
		this.listView.SetData(list);
	}
	private void InvokeColorChanged(int index, SerializableColor color)
	{
		if (this.onColorChanged != null)
		{
			this.onColorChanged(index, color);
		}
		
	}

	/// <summary>
	/// Runs on any deactivation, including the SetActive(false) that Init does for null colors.
	/// </summary>
	private void OnDisable()
	{
		if (this.onColorPanelClosed != null)
		{
			this.onColorPanelClosed();
		}
	}

	/// <summary>
	/// XML-serialized set of bookmarked colors. It is read once by Load and written in full by Save
	/// after each change.
	/// </summary>
	[Serializable]
	public class ColorBookmarks
	{
		/// <summary>
		/// Starts with an empty array so new and fallback instances never have null entries.
		/// </summary>
		public ColorBookmarks()
		{
			this.entries = new Color[0];
		}

		private static string SavePath
		{
			get
			{
				return Application.persistentDataPath + "/colorbookmarks.xml";
			}
		}

		/// <summary>
		/// Never returns null. A missing file, a root element that does not match this type, a null
		/// result, or any exception all give an empty set; the last two cases that show a message
		/// also print the error.
		/// </summary>
		public static  ClothingColorPanel.ColorBookmarks Load()
		{
			try
			{
				if (!File.Exists(ClothingColorPanel.ColorBookmarks.SavePath))
				{
					return new  ClothingColorPanel.ColorBookmarks();
				}
				using (XmlReader xmlReader = XmlReader.Create(ClothingColorPanel.ColorBookmarks.SavePath))
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(ClothingColorPanel.ColorBookmarks));
					if (!xmlSerializer.CanDeserialize(xmlReader))
					{
						MessageSystem.Instance.ShowMessage("The bookmark file is corrupted! Creating a new one now!", 3f);
						return new  ClothingColorPanel.ColorBookmarks();
					}
					 ClothingColorPanel.ColorBookmarks colorBookmarks = (ClothingColorPanel.ColorBookmarks)xmlSerializer.Deserialize(xmlReader);
					if (colorBookmarks == null)
					{
						return new  ClothingColorPanel.ColorBookmarks();
					}
					return colorBookmarks;
				}
			}
			catch (Exception ex)
			{
				MessageSystem.Instance.ShowMessage("Could not load bookmark colors!", 3f);
				MonoBehaviour.print(string.Concat(new string[]
				{
					 "[Error]Could not load bookmark colors! Failed with:",
					ex.Message,
					"\n",
					ex.StackTrace
				}));
			}
			return new  ClothingColorPanel.ColorBookmarks();
		}

		
		/// <summary>
		/// Overwrites the whole file. A failure is shown and printed but not rethrown, so memory
		/// and file can then differ.
		/// </summary>
		public void Save()
		{
			try
			{
				using (StreamWriter streamWriter = new StreamWriter(ClothingColorPanel.ColorBookmarks.SavePath))
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(ClothingColorPanel.ColorBookmarks));
					xmlSerializer.Serialize(streamWriter, this);
				}
			}
			catch (Exception ex)
			{
				MessageSystem.Instance.ShowMessage("Could not save bookmark units!", 3f);
				MonoBehaviour.print(string.Concat(new string[]
				{
					 "[Error]Could not save bookmark units! Failed with:",
					ex.Message,
					"\n",
					ex.StackTrace
				}));
			}
		}

		/// <summary>
		/// Appends only if the color is not already present, which keeps duplicates out. It saves
		/// in both cases.
		/// </summary>
		public void AddBookmark(Color c)
		{
			if (!this.ContainsBookmark(c))
			{
				this.entries = this.entries.Concat(new Color[]
				{
					c
				}).ToArray<Color>();
			}
			this.Save();
		}

		
		/// <summary>
		/// For each match, later entries shift down one slot and the array shrinks by one. It then
		/// saves.
		/// </summary>
		public void RemoveBookmark(Color c)
		{
			for (int i = 0; i < this.entries.Length; i++)
			{
				if (this.entries[i] == c)
				{
					for (int j = i; j < this.entries.Length - 1; j++)
					{
						this.entries[j] = this.entries[j + 1];
					}
					Array.Resize<Color>(ref this.entries, this.entries.Length - 1);
				}
			}
			this.Save();
		}

		
		public bool ContainsBookmark(Color c)
		{
			for (int i = 0; i < this.entries.Length; i++)
			{
				if (this.entries[i] == c)
				{
					return true;
				}
			}
			return false;
		}

		public Color[] entries;
	}

	/// <summary>
	/// Data for one list row. index identifies the color in onColorChanged, cp is the owning panel,
	/// and isBookmarkMode chooses which content the row shows.
	/// </summary>
	public class ClothingColorPanelItemData : UI_ListView.UI_ListViewItemData
	{        
        public string name;
		public int index;
		public SerializableColor color;
		public ClothingColorPanel cp;
		public bool isBookmarkMode;

        /// <summary>
        /// Entry in the bookmark stack panel. The bookmark list always creates these with isNew
        /// false.
        /// </summary>
        public class ColorItemData: UI_StackPanel.UI_StackPanelItemData
        {
            public UnityEngine.Color color;
            private bool isNew;
            
            public ColorItemData(UnityEngine.Color color, bool isNew = false)
            {
                this.color = color;
                this.isNew = isNew;
            }


            /// <summary>
            /// Shows the fill sprite tinted with the color. When isNew is set, it shows the add
            /// sprite and the remove button instead.
            /// </summary>
            public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
            {
                ColorItem colorItem = (ColorItem)item;

                colorItem.colorImage.color = color;
                colorItem.colorImage.sprite = colorItem.fillSprite;
                colorItem.removeButton.gameObject.SetActive(isNew);
                if (isNew)
                {
                    colorItem.colorImage.sprite = GameManager.ResourceReferences.uiAddSprite_x64;
                    colorItem.removeButton.onClick.RemoveAllListeners();
                    colorItem.removeButton.onClick.AddListener(()=>{});
                }
            }
        }

 
		/// <summary>
		/// Row views are reused for different items, so every listener is removed before new ones
		/// bound to this item's color and index are added. Otherwise a recycled row would also keep
		/// changing the item it showed last.
		/// </summary>
		public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
		{
			


			 ClothingColorPanelItem ccpi = (ClothingColorPanelItem)item;
			ccpi.rSlider.onValueChanged.RemoveAllListeners();
			ccpi.gSlider.onValueChanged.RemoveAllListeners();
			ccpi.bSlider.onValueChanged.RemoveAllListeners();
			ccpi.rText.onEndEdit.RemoveAllListeners();
			ccpi.gText.onEndEdit.RemoveAllListeners();
			ccpi.bText.onEndEdit.RemoveAllListeners();
            
            // Writes the current channels into sliders and fields without firing their events, so
            // drawing a row does not report a change.
            void UpdateRGBFields(Color c)
			{
				ccpi.rSlider.SetValueWithoutNotify(this.color.r);
				ccpi.gSlider.SetValueWithoutNotify(this.color.g);
				ccpi.bSlider.SetValueWithoutNotify(this.color.b);
				ccpi.rText.SetTextWithoutNotify(this.color.r.ToString());
				ccpi.gText.SetTextWithoutNotify(this.color.g.ToString());
				ccpi.bText.SetTextWithoutNotify(this.color.b.ToString());
			}
UpdateRGBFields(color);
			// Each slider truncates its value to a byte, then updates the swatch, the matching
			// text field and the picker, and reports the new color.
			ccpi.rSlider.onValueChanged.AddListener((float a)=>
			{
				this.color.r = (byte)ccpi.rSlider.value;

				ccpi.colorImage.color = this.color;
				ccpi.rText.SetTextWithoutNotify(this.color.r.ToString());
				ccpi.colorPicker.SetColor(this.color, false);
				this.cp.InvokeColorChanged(this.index, this.color);
			}
			);
			ccpi.gSlider.onValueChanged.AddListener((float a)=>
			{
				this.color.g = (byte)ccpi.gSlider.value;

				ccpi.colorImage.color = this.color;
				ccpi.gText.SetTextWithoutNotify(this.color.g.ToString());
				ccpi.colorPicker.SetColor(this.color, false);
				this.cp.InvokeColorChanged(this.index, this.color);
			}
			);
			ccpi.bSlider.onValueChanged.AddListener((float a)=>
			{
				this.color.b = (byte)ccpi.bSlider.value;

				ccpi.colorImage.color = this.color;
				ccpi.bText.SetTextWithoutNotify(this.color.b.ToString());
				ccpi.colorPicker.SetColor(this.color, false);
				this.cp.InvokeColorChanged(this.index, this.color);
			}
			);
			// byte.Parse takes only whole numbers from 0 to 255 and throws on anything else. The
			// slider is set without notify so its own listener does not report the change a second
			// time.
			ccpi.rText.onEndEdit.AddListener((string a)=>
			{
				this.color.r = byte.Parse(ccpi.rText.text);

				ccpi.colorImage.color = this.color;
				ccpi.rSlider.SetValueWithoutNotify(this.color.r);
				ccpi.colorPicker.SetColor(this.color, false);
				this.cp.InvokeColorChanged(this.index, this.color);
			}
			);
			ccpi.gText.onEndEdit.AddListener((string a)=>
			{
				this.color.g = byte.Parse(ccpi.gText.text);

				ccpi.colorImage.color = this.color;
				ccpi.gSlider.SetValueWithoutNotify(this.color.g);
				ccpi.colorPicker.SetColor(this.color, false);
				this.cp.InvokeColorChanged(this.index, this.color);
			}
			);
			ccpi.bText.onEndEdit.AddListener((string a)=>
			{
				this.color.b = byte.Parse(ccpi.bText.text);

				ccpi.colorImage.color = this.color;
				ccpi.bSlider.SetValueWithoutNotify(this.color.b);
				ccpi.colorPicker.SetColor(this.color, false);
				this.cp.InvokeColorChanged(this.index, this.color);
			}
			);
			// Old picker listeners are removed before SetColor and the new one is added after it,
			// so setting this row's color never runs this row's listener.
			ccpi.colorPicker.Init();
			ccpi.colorPicker.onColorChanged.RemoveAllListeners();
			ccpi.colorPicker.SetColor(this.color, true);
			ccpi.colorPicker.onColorChanged.AddListener(()=>
			{
				// Takes the whole color from the picker, alpha included, and syncs the fields and
				// sliders silently.
				this.color = (SerializableColor)ccpi.colorPicker.CurrentColor;
				this.cp.InvokeColorChanged(this.index, this.color);

				ccpi.colorImage.color = this.color;
				ccpi.rText.SetTextWithoutNotify(this.color.r.ToString());
				ccpi.gText.SetTextWithoutNotify(this.color.g.ToString());
				ccpi.bText.SetTextWithoutNotify(this.color.b.ToString());
				ccpi.rSlider.SetValueWithoutNotify(this.color.r);
				ccpi.gSlider.SetValueWithoutNotify(this.color.g);
				ccpi.bSlider.SetValueWithoutNotify(this.color.b);
			}
			);
			// Alpha is forced to 255 on every draw, before the swatch shows the color.
			this.color.a = byte.MaxValue;
			ccpi.colorImage.color = this.color;

			// Icon and tooltip follow the shared clipboard: paste while a color is held, copy
			// otherwise.
			ccpi.copyPasteButtonImage.sprite = ((!(ClothingColorPanel.copiedColor == null)) ? ccpi.pasteSprite : ccpi.copySprite);
			ccpi.copyPasteButtonTooltip.SetTextAndUpdate((!(ClothingColorPanel.copiedColor == null)) ? "Paste" : "Copy");
			ccpi.copyPasteButton.onClick.RemoveAllListeners();

			// The first click copies this row's color. A click in any row while a color is held
			// pastes it there, reports it and empties the clipboard. All visible rows are redrawn
			// because each one's button depends on the shared clipboard.
			ccpi.copyPasteButton.onClick.AddListener(()=>
			{
				if (ClothingColorPanel.copiedColor == null)
				{
					ClothingColorPanel.copiedColor = this.color;
				}
				else
				{
					this.color = (SerializableColor)ClothingColorPanel.copiedColor.Value;
					this.cp.InvokeColorChanged(this.index, this.color);
					ClothingColorPanel.copiedColor = null;
				}
				this.cp.listView.ForceDrawVisibleItems();
			}
			);

            // Captured by the closures below and re-checked against the set after every toggle.
            bool isFavorite = bookmarks.ContainsBookmark(color);
            void UpdateBookmarkButton()
			{
				ccpi.bookmarkButtonDeactivatedImage.gameObject.SetActive(!isFavorite);
				ccpi.bookmarkbuttonActivatedImage.gameObject.SetActive(isFavorite);
			}
UpdateBookmarkButton();
			ccpi.bookmarkButton.onClick.RemoveAllListeners();
			ccpi.bookmarkButton.onClick.AddListener(()=>
			{				
				if(isFavorite)
				{
					bookmarks.RemoveBookmark(this.color);
				}
				else
				{
					bookmarks.AddBookmark(this.color);
				}
				isFavorite = bookmarks.ContainsBookmark(this.color);
				
				this.cp.listView.ForceDrawVisibleItems();
			}
			);

			void UpdateContants()
			{
				ccpi.defaultContent.gameObject.SetActive(!isBookmarkMode);
				ccpi.bookmarkContent.gameObject.SetActive(isBookmarkMode);
			}
			
			ccpi.bookmarkListButton.onClick.RemoveAllListeners();
			// Switches the row to bookmark content and fills the stack panel with one entry per
			// bookmark, in stored order.
			ccpi.bookmarkListButton.onClick.AddListener(()=>
			{
				this.isBookmarkMode = true;
				UpdateContants();
				
				List<UI_StackPanel.UI_StackPanelItemData> list = new List<UI_StackPanel.UI_StackPanelItemData>();
				for (int i = 0; i < bookmarks.entries.Length; i++)
				{
					list.Add(new ColorItemData(bookmarks.entries[i], false));
				}
				ccpi.stackPanel.SetData(list);
			}
			);
			// The stack panel is reused with the row, so earlier selection handlers are cleared.
			// Picking a bookmark replaces this row's color, reports it and redraws.
			ccpi.stackPanel.ClearItemSelectedEvent();
			ccpi.stackPanel.onItemSelected += delegate(UI_StackPanel.UI_StackPanelItemData t)
			{
                this.color = (SerializableColor)((ColorItemData)ccpi.stackPanel.SelectedItemData).color;
				this.cp.InvokeColorChanged(this.index, this.color);


                this.cp.listView.ForceDrawVisibleItems();
			}
			;
			// Applied on every draw, so a row stays in bookmark view across redraws until its
			// close button is used.
			UpdateContants();
			ccpi.closeBookmarkPanelButton.onClick.RemoveAllListeners();
			ccpi.closeBookmarkPanelButton.onClick.AddListener(()=>
			{
				this.isBookmarkMode = false;
				UpdateContants();
			}
			);
		}
	}
}
