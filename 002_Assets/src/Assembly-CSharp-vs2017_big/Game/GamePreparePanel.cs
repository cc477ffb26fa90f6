/*
 * Sets up the pre-game screen for the Conquest and King Of The Hill modes and turns the player's
 * choices into the shared CurrentCustomBattleData before the battle scene loads. Init picks the
 * mode, which sets the ticket range and the map list, and then redraws the preview.
 * OnMapSelectionChanged reads the chosen map file to place flag and spawn markers on the minimap
 * and to rebuild the author, size and era tags through AddTag. The play button reads the same map
 * index again, adds the equipment, unit and ticket settings, and loads the "CustomBattleRuntime"
 * scene.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class GamePreparePanel : MonoBehaviour
{
	[Serializable]
	public class Map
	{
		public string name;

		public Sprite icon;

		public TextAsset xmlFile;
	}

	[Header("SceneObjects")]
	public Text headerText;

	public Button equipmentButton;

	public Button playButton;

	public Text ticketAmountText;

	/// <summary>
	/// Holds the ticket count in conquest and the match time in seconds in King Of The Hill; Init
	/// sets its range and default for each mode.
	/// </summary>
	public UI_RangedIntSelection ticketAmountSelection;

	public UI_Selection mapSelection;

	public RectTransform mapImage;

	public Image mapSourceImage;

	public RectTransform[] flagPoints;

	public RectTransform spawnPointPrefab;

	public GameObject tagPrefab;

	[Header("RectTransformData")]
	public float defaultMapHeight;

	[Header("Maps")]
	public InGameMap[] conquestMaps;

	public InGameMap[] kingOfTheHillMaps;

	/// <summary>
	/// Tag objects created by AddTag; OnMapSelectionChanged destroys the old ones before it adds
	/// new ones.
	/// </summary>
	private List<GameObject> tags = new List<GameObject>();

	/// <summary>
	/// Spawn markers cloned for the current map; they are destroyed and the list is cleared each
	/// time the map changes.
	/// </summary>
	private List<GameObject> previewSpawnPoints = new List<GameObject>();

	[Header("Other")]
	public EquipmentPanel equipmentPanel;

	private bool conquest;

	/// <summary>
	/// Either conquestMaps or kingOfTheHillMaps, set by Init; every map lookup indexes it with
	/// mapSelection.Index.
	/// </summary>
	private InGameMap[] currentMaps;

	private void Awake()
	{
		mapSelection.onValueChanged += delegate
		{
			OnMapSelectionChanged();
		};
		equipmentButton.onClick.AddListener(delegate
		{
			equipmentPanel.gameObject.SetActive(value: true);
		});
		// Builds the battle data from scratch: campaign fields are cleared and tutorialIndex is
		// set to -1, then the map file is encoded and the panel's settings are copied in.
		playButton.onClick.AddListener(delegate
		{
			CurrentCustomBattleData.currentCampaign = null;
			CurrentCustomBattleData.currentCampaignSave = null;
			CurrentCustomBattleData.tutorialIndex = -1;
			CurrentCustomBattleData.data = CustomBattleData.EncodeFromResource(currentMaps[mapSelection.Index].mapFile);
			CurrentCustomBattleData.data.equipmentData = equipmentPanel.CurrentData;
			CurrentCustomBattleData.data.playerType = Settings.playerType;
			// Conquest stores game mode index 2 and King Of The Hill stores 3.
			CurrentCustomBattleData.data.gameModeIndex = ((!conquest) ? 3 : 2);
			CurrentCustomBattleData.data.unitSpawnData = GetComponentInChildren<UnitSettingsPanel>().SelectedUnits;
			CurrentCustomBattleData.data.customUnitSpawnData = GetComponentInChildren<UnitSettingsPanel>().SelectedCustomUnits;
			CurrentCustomBattleData.data.tickets = ticketAmountSelection.Value;
			CurrentCustomBattleData.data.fromMainMenu = true;
			if (conquest)
			{
				Analytics.CustomEvent("MainMenu[Conquest]");
			}
			else
			{
				Analytics.CustomEvent("MainMenu[KingOfTheHill]");
			}
			UnityEngine.SceneManagement.SceneManager.LoadScene("CustomBattleRuntime");
		});
	}

	private void Start()
	{
		equipmentPanel.gameObject.SetActive(value: false);
	}

	public void Init(bool conquest)
	{
		this.conquest = conquest;
		if (conquest)
		{
			headerText.text = "Conquest";
			ticketAmountText.text = "Spawn Points";
			// Conquest allows 400 to 3200 with 1200 preselected, while the other mode allows 30 to
			// 300 seconds with 180 preselected.
			ticketAmountSelection.SetRange(400, 3200);
			ticketAmountSelection.SetIndexFromInt(1200);
			currentMaps = conquestMaps;
		}
		else
		{
			headerText.text = "King Of The Hill";
			ticketAmountText.text = "Time(seconds)";
			ticketAmountSelection.SetRange(30, 300);
			ticketAmountSelection.SetIndexFromInt(180);
			currentMaps = kingOfTheHillMaps;
		}
		List<string> list = new List<string>();
		for (int i = 0; i < currentMaps.Length; i++)
		{
			list.Add(currentMaps[i].mapName);
		}
		// Passes the current index back in so the selection is kept when the list is rebuilt, then
		// redraws the preview directly.
		mapSelection.SetData(list.ToArray(), mapSelection.Index);
		OnMapSelectionChanged();
	}

	/// <summary>
	/// currentMaps must already be set by Init, because the chosen map is read through
	/// mapSelection.Index.
	/// </summary>
	private void OnMapSelectionChanged()
	{
		for (int i = 0; i < previewSpawnPoints.Count; i++)
		{
			if (previewSpawnPoints[i] != null)
			{
				UnityEngine.Object.Destroy(previewSpawnPoints[i]);
			}
		}
		previewSpawnPoints.Clear();
		mapSourceImage.sprite = null;
		mapSourceImage.sprite = currentMaps[mapSelection.Index].mapIcon;
		CustomBattleData customBattleData = CustomBattleData.EncodeFromResource(currentMaps[mapSelection.Index].mapFile);
		CustomBattleData.CustomBattleObject[] array = (from n in customBattleData.objects
			where n.id == -2
			select n).ToArray();
		// World size of the map edge is the terrain size converted to int and multiplied by 3.
		// With a size of 100, num is 300, so an object at x = 150 is drawn at half of
		// defaultMapHeight.
		float num = (int)customBattleData.terrainData.terrainSize * 3;
		// Objects with id -2 fill flagPoints in order. Extra flag points are hidden, and extra
		// objects beyond flagPoints.Length are not drawn.
		for (int j = 0; j < flagPoints.Length; j++)
		{
			if (j < array.Length)
			{
				flagPoints[j].gameObject.SetActive(value: true);
				flagPoints[j].anchoredPosition = new Vector3(array[j].pos.x / num * defaultMapHeight, array[j].pos.z / num * defaultMapHeight);
			}
			else
			{
				flagPoints[j].gameObject.SetActive(value: false);
			}
		}
		// Id -4 objects become blue markers and id -5 objects become red ones, using the game's
		// team colors with alpha forced to 1.
		CustomBattleData.CustomBattleObject[] array2 = (from n in customBattleData.objects
			where n.id == -4 || n.id == -5
			select n).ToArray();
		Color blueUIColor = GameManager.BlueUIColor;
		blueUIColor.a = 1f;
		Color redUIColor = GameManager.RedUIColor;
		redUIColor.a = 1f;
		for (int k = 0; k < array2.Length; k++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(spawnPointPrefab.gameObject, spawnPointPrefab.parent);
			gameObject.SetActive(value: true);
			previewSpawnPoints.Add(gameObject);
			gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(array2[k].pos.x / num * defaultMapHeight, array2[k].pos.z / num * defaultMapHeight);
			gameObject.GetComponent<Image>().color = ((array2[k].id == -4) ? blueUIColor : redUIColor);
		}
		for (int l = 0; l < tags.Count; l++)
		{
			if (tags[l] != null)
			{
				UnityEngine.Object.Destroy(tags[l]);
			}
		}
		Vector2 pos = Vector2.zero;
		// The URL is copied to a local so that the click handler opens this map's link even after
		// the selection changes. The Steam overlay opens only when Steam has initialized.
		string domain = currentMaps[mapSelection.Index].authorUrl;
		AddTag(ref pos, "Author: " + currentMaps[mapSelection.Index].authorName, delegate
		{
			if (SteamManager.Instance.Initialized)
			{
				SteamFriends.OpenWebOverlay(domain, overlay: false);
			}
		});
		AddTag(ref pos, "Size: " + currentMaps[mapSelection.Index].size);
		// Joins the eras with ", " and adds no comma after the last one. Two eras give "A, B", one
		// era gives just its name, and no eras leave the text empty.
		string text = "";
		int num2 = currentMaps[mapSelection.Index].eras.Length;
		int num3 = 0;
		Unit.UnitEra[] array3 = currentMaps[mapSelection.Index].eras;
		foreach (Unit.UnitEra unitEra in array3)
		{
			text += unitEra.ToString();
			if (num3 < num2 - 1)
			{
				text += ", ";
			}
			num3++;
		}
		AddTag(ref pos, "Era: " + text);
	}

	/// <summary>
	/// Clones tagPrefab next to the prefab and lays the tags out left to right, with pos carrying
	/// the running x offset between calls. A tag whose text has a preferred width of 60 becomes 65
	/// wide and is placed at pos.x + 32.5, and pos then moves right by 70. A Button is added only
	/// when an action is given.
	/// </summary>
	private void AddTag(ref Vector2 pos, string tagText, Action action = null)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(tagPrefab, tagPrefab.transform.parent);
		gameObject.SetActive(value: true);
		Text componentInFirstChildRow = gameObject.GetComponentInFirstChildRow<Text>();
		componentInFirstChildRow.text = tagText;
		RectTransform component = gameObject.GetComponent<RectTransform>();
		component.sizeDelta = new Vector2(componentInFirstChildRow.preferredWidth + 5f, component.sizeDelta.y);
		component.anchoredPosition = new Vector2(pos.x + component.sizeDelta.x * 0.5f, pos.y);
		pos += Vector2.right * (component.sizeDelta.x + 5f);
		tags.Add(gameObject);
		if (action != null)
		{
			gameObject.AddComponent<Button>().onClick.AddListener(delegate
			{
				action?.Invoke();
			});
		}
	}
}
