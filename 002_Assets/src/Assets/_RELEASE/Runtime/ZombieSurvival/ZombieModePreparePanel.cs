/*
 * Drives the zombie survival setup screen: it lists the configured maps in a selection control
 * and, on each selection change, previews the chosen map with its icon, spawn markers read from
 * the map file and a row of info tags. The play button decodes the selected map into
 * CurrentCustomBattleData, copies equipment, time limit, hunger-thirst and mode settings into it,
 * clears the campaign fields and loads the CustomBattleRuntime scene. Markers and tags are kept in
 * lists so the next map change can destroy them. Start wires every event and then shows the first
 * map.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Steamworks;
using System;

public class ZombieModePreparePanel : MonoBehaviour
{
    [Header("SceneObjects")]
    public Text headerText;

    public Button equipmentButton;
    public Button playButton;
    public UI_Selection mapSelection;
    public Image mapSourceImage;

    public Toggle timeLimitToggle;
    public UI_RangedIntSelection timeLimitSelection;

    public Toggle hungerThirstToggle;

    public RectTransform tagContainer;

    public GameObject tagPrefab;
    /// <summary>
    /// Tag objects made by AddTag; destroyed at the start of each preview rebuild.
    /// </summary>
    private List<GameObject> tags = new List<GameObject>();

    public GameObject playerSpawnPrefab;
    public GameObject zombieSpawnPrefab;
    /// <summary>
    /// Preview size in UI units; a marker's position is its terrain coordinate divided by the
    /// terrain extent and multiplied by this.
    /// </summary>
    public float mapImageHeight = 450f;

    [Header("Maps")]
    public InGameMap[] zombieSurvivalMaps;
    /// <summary>
    /// Backs the selection control, so mapSelection.Index indexes straight into it.
    /// </summary>
    private InGameMap[] currentMaps;
    private List<GameObject> marker = new List<GameObject>();

    [Header("Other")]
    public EquipmentPanel equipmentPanel;

    // Start is called before the first frame update
    void Start()
    {
        Action mapChanged = new Action(() => { MapSelectionChanged(); });

        // setup events
        mapSelection.onValueChanged += () => { mapChanged(); };

        equipmentButton.onClick.AddListener(() =>
        {
            equipmentPanel.gameObject.SetActive(true);
        });

        playButton.onClick.AddListener(() =>
        {
            // start game

            // pack data
            // parse the file
            CurrentCustomBattleData.data = CustomBattleData.EncodeFromResource(currentMaps[mapSelection.Index].mapFile);

            // setup equipmentData
            CurrentCustomBattleData.data.equipmentData = equipmentPanel.CurrentData;
            // setup playerType (force standart unit type to avoid crash on team amount)
            CurrentCustomBattleData.data.playerType = Settings.playerType;
            // setup gameModeIndex
            CurrentCustomBattleData.data.gameModeIndex = 4;
            CurrentCustomBattleData.data.fromMainMenu = true;

            CurrentCustomBattleData.data.zombieSurvivalTimeLimitEnabled = timeLimitToggle.isOn;
            // The selector counts minutes and the data stores seconds, so 10 becomes 600.
            CurrentCustomBattleData.data.zombieSurvivalTimeLimit = timeLimitSelection.Value * 60f;

            CurrentCustomBattleData.data.zombieSurvivalHungerThirst = hungerThirstToggle.isOn;

            CurrentCustomBattleData.data.gameOverOnPlayerDeath = true;

            CurrentCustomBattleData.currentCampaign = null;
            CurrentCustomBattleData.currentCampaignSave = null;

            SceneManager.LoadScene("CustomBattleRuntime");
        });

        // The minute selector is usable only while the toggle is on; the line after the listener
        // applies the same rule to the starting state.
        timeLimitToggle.onValueChanged.AddListener((a) =>
        {
            timeLimitSelection.Interactable = timeLimitToggle.isOn;
        });
        timeLimitSelection.Interactable = timeLimitToggle.isOn;

        // setup maps
        List<string> maps = new List<string>();

        currentMaps = zombieSurvivalMaps;


        for (int i = 0; i < currentMaps.Length; i++)
        {
            maps.Add(currentMaps[i].mapName);
        }
        // Index 0 is preselected, and the explicit mapChanged call below builds its preview.
        mapSelection.SetData(maps.ToArray(), 0);

        mapChanged();
    }
    void MapSelectionChanged()
    {
        // remove prev markers
        for (int i = 0; i < marker.Count; i++)
        {
            // Destroyed Unity objects compare equal to null, so entries already gone are skipped.
            if (marker[i] != null)
                Destroy(marker[i]);
        }

        // change map image source
        mapSourceImage.sprite = null;
        mapSourceImage.sprite = currentMaps[mapSelection.Index].mapIcon;

        // load map data for reading
        CustomBattleData data = CustomBattleData.EncodeFromResource(currentMaps[mapSelection.Index].mapFile);

        // load player spawn markere
        float terrainSize = ((int)data.terrainData.terrainSize) * 3;

        // Only the first object with id -1 gets the player marker; every object with id -8 gets a
        // zombie marker below.
        var player = data.objects.FirstOrDefault(n => n.id == -1);
        if (player != null)
        {
            // instantiate
            var g = Instantiate(playerSpawnPrefab, playerSpawnPrefab.transform.parent);
            g.SetActive(true);
            marker.Add(g);
            // move to correct pos
            g.GetComponent<RectTransform>().anchoredPosition = new Vector3(player.pos.x / terrainSize * mapImageHeight, player.pos.z / terrainSize * mapImageHeight, 0);
        }

        // load zombie points

        var zombiePoints = data.objects.Where(n => n.id == -8).ToArray();
        for (int i = 0; i < zombiePoints.Length; i++)
        {
            // Zombie markers are parented under the player template's parent, so both kinds share
            // one coordinate frame.
            var g = Instantiate(zombieSpawnPrefab, playerSpawnPrefab.transform.parent);
            g.SetActive(true);
            marker.Add(g);
            // move to correct pos
            g.GetComponent<RectTransform>().anchoredPosition = new Vector3(zombiePoints[i].pos.x / terrainSize * mapImageHeight, zombiePoints[i].pos.z / terrainSize * mapImageHeight, 0);
        }

        // delete old tags
        for (int i = 0; i < tags.Count; i++)
        {
            if (tags[i] != null)
                Destroy(tags[i]);
        }

        // Running left edge of the tag row; AddTag advances it after each tag.
        Vector2 pos = Vector2.zero;

        // add author link tag
        var authorUrl = currentMaps[mapSelection.Index].authorUrl;
        AddTag(ref pos, "Author: " + currentMaps[mapSelection.Index].authorName, () => {
            // The web overlay is not opened while Steam is not initialized.
            if (!SteamManager.Instance.Initialized)
                return;

            SteamFriends.OpenWebOverlay(authorUrl);
        });

        // add size tag
        AddTag(ref pos, "Size: " + currentMaps[mapSelection.Index].size);

        // add era tag
        string eraText = "";
        var eraCount = currentMaps[mapSelection.Index].eras.Length;
        int k = 0;
        // Joins eras with commas and none after the last; two eras A and B give "A, B".
        foreach (var era in currentMaps[mapSelection.Index].eras)
        {
            eraText += era;
            if (k < eraCount - 1)
                eraText += ", ";

            k++;
        }
        AddTag(ref pos, "Era: " + eraText);
    }
    /// <summary>
    /// Lays tags out left to right: each is sized to its text width plus 5, centred at pos.x plus
    /// half that width, and pos moves right by the width plus a 5 gap. E.g. text width 60 gives
    /// width 65, centre at pos.x + 32.5 and the next edge at pos.x + 70. A Button is added only
    /// when an action is given.
    /// </summary>
    void AddTag(ref Vector2 pos, string tagText, Action action = null)
    {
        // instantiate
        var g = Instantiate(tagPrefab, tagPrefab.transform.parent);
        g.SetActive(true);

        // change text
        var l = g.GetComponentInFirstChildRow<Text>();
        l.text = tagText;

        // change size
        var r = g.GetComponent<RectTransform>();
        r.sizeDelta = new Vector2(l.preferredWidth + 5f, r.sizeDelta.y);

        r.anchoredPosition = new Vector2(pos.x + (r.sizeDelta.x * 0.5f), pos.y);

        // move pos
        pos = pos + Vector2.right * (r.sizeDelta.x + 5f);

        tags.Add(g);

        // add action
        if (action != null)
        {
            var b = g.AddComponent<Button>();
            b.onClick.AddListener(() => {
                if (action != null)
                    action.Invoke();
            });
        }
    }
}
