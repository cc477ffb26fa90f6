/*
 * Collects random-battle settings from this panel's toggles and selectors, builds a
 * CustomBattleData through RandomBattleGenerator, stores it in the static CurrentCustomBattleData
 * fields with the campaign references cleared, and then loads the CustomBattleRuntime scene. Awake
 * wires up the buttons and disables any era that has no usable units. Update keeps the second
 * game-mode toggle off whenever player control is off. Quick play ignores the panel's settings and
 * uses RandomBattleData.CreateRandom instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RandomBattlePanel : MonoBehaviour
{
    public Button playButton;
    public Button quickPlayButton;
    [Serializable]
    public class Tuple_Int_ToggleButton : Tuple<int, UI_ToggleButton> { }
    public Tuple_Int_ToggleButton[] gameModeToggles;
    [Serializable]
    public class Tuple_UnitEra_ToggleButton : Tuple<Unit.UnitEra, UI_ToggleButton> { }
    public Tuple_UnitEra_ToggleButton[] unitEraToggles;
    public Toggle allowRangedWeaponsToggle;
    public Toggle overwritePlayerEquipmentToggle;
    public Button choosePlayerEquipmentButton;
    public UI_RangedIntSelection maxUnitAmountSelection;
    public UI_RangedIntSelection maxDifferentErasSelection;
    public EquipmentPanel equipmentPanel;
    public Toggle controlPlayerToggle;

    private void Awake()
    {
        playButton.onClick.AddListener(() => PlayButtonClicked());
        quickPlayButton.onClick.AddListener(() => QuickPlayButtonClicked());
        // Opening the equipment panel also turns on the overwrite toggle, so the equipment chosen
        // there is passed on when Play is clicked.
        choosePlayerEquipmentButton.onClick.AddListener(() => { overwritePlayerEquipmentToggle.isOn = true; equipmentPanel.gameObject.SetActive(true); });
        for (int i = 0; i < unitEraToggles.Length; i++)
        {
            // An era is disabled and coloured red when no database unit of that era has a prefab
            // lacking a Modern_AI component.
            if (GameManager.unitDatabase.units.FirstOrDefault(n => n.area == unitEraToggles[i].item1 && n.Prefab != null && n.Prefab.GetComponent<Modern_AI>() == null) == null)
            {
                unitEraToggles[i].item2.IsOn = false;
                unitEraToggles[i].item2.interactable = false;
                unitEraToggles[i].item2.GetComponentInChildren<Text>().color = GameManager.RedColor;
            }
        }
    }

    private void Update()
    {
        // This runs every frame, so gameModeToggles needs at least two entries; mode index 1 can
        // only stay on while the player is controlled.
        if (!controlPlayerToggle.isOn)
        {
            gameModeToggles[1].item2.IsOn = false;
            gameModeToggles[1].item2.interactable = false;
        }
        else
        {
            gameModeToggles[1].item2.interactable = true;
        }
    }

    private void PlayButtonClicked()
    {
        // Reseeds Unity's generator with a System.Random value between -1000000 and 999999, so
        // each click generates a different battle.
        UnityEngine.Random.InitState(new System.Random().Next(-1000000, 1000000));
        List<Unit.UnitEra> m_eras = new List<Unit.UnitEra>();
        for (int i = 0; i < unitEraToggles.Length; i++)
        {
            if (unitEraToggles[i].item2.IsOn)
                m_eras.Add(unitEraToggles[i].item1);
        }
        // Game modes are read by fixed indices 0 to 2 and passed in that order, so the array needs
        // at least three entries in that order.
        RandomBattleData myData = new RandomBattleData(false,
            gameModeToggles[0].item2.IsOn, gameModeToggles[1].item2.IsOn, gameModeToggles[2].item2.IsOn,
            m_eras.ToArray(),
            allowRangedWeaponsToggle.isOn, overwritePlayerEquipmentToggle.isOn, equipmentPanel.CurrentData,
            controlPlayerToggle.isOn,
            maxUnitAmountSelection.Value, maxDifferentErasSelection.Value);
        CustomBattleData customData = RandomBattleGenerator.GenerateCustomBattle(myData, false);
        CurrentCustomBattleData.currentCampaign = null;
        CurrentCustomBattleData.currentCampaignSave = null;
        CurrentCustomBattleData.data = customData;

        SceneManager.LoadScene("CustomBattleRuntime", LoadSceneMode.Single);
    }

    private void QuickPlayButtonClicked()
    {
        UnityEngine.Random.InitState(new System.Random().Next(-1000000, 1000000));
        CurrentCustomBattleData.currentCampaign = null;
        CurrentCustomBattleData.currentCampaignSave = null;
        CurrentCustomBattleData.data = RandomBattleGenerator.GenerateCustomBattle(RandomBattleData.CreateRandom(), false);
        SceneManager.LoadScene("CustomBattleRuntime", LoadSceneMode.Single);
    }
}
