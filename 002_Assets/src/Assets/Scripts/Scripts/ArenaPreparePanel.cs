/*
 * Sets up the arena preparation screen. When Play is pressed, it stores the chosen difficulty, fan
 * balance, era, equipment and melee-only flag in the static ArenaGameSettings.Current, then loads
 * the GladiatorArena scene. Being static, the settings stay reachable after the single-mode load
 * replaces this panel.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System;

public class ArenaPreparePanel : MonoBehaviour {
	public UI_EnumSelection difficultyEnumSelection;
	public Slider fanBalanceSlider;
	public UI_Selection eraSelection;
	public Button chooseEquipmentButton;
	public Button playButton;
	public Toggle meleeOnlyToggle;
	
	public EquipmentPanel equipmentPanel;

	void Start () {
		//Add listeners
		playButton.onClick.AddListener(() => {
			//Create settings
			ArenaGameSettings.Current = new ArenaGameSettings(
				difficultyEnumSelection.GetEnumValue<ArenaGameSettings.ArenaDifficulty>(),
				fanBalanceSlider.value, 
				GetCurrentEraSelection(), 
				equipmentPanel.CurrentData, 
				meleeOnlyToggle.isOn);
			//Load scene
			SceneManager.LoadScene("GladiatorArena", LoadSceneMode.Single);
		});
		chooseEquipmentButton.onClick.AddListener(() => {
			equipmentPanel.gameObject.SetActive(true);
		});

		//Set equipment data
		equipmentPanel.Init(null);
		// Lists only eras that have units, leaving out All, Prominent and CustomUnit. Medieval is
		// preselected, and List.IndexOf gives -1 if it is not in the list.
		List<string> eraStrings = new List<string>();
		foreach (Unit.UnitEra era in Enum.GetValues(typeof(Unit.UnitEra))) {
			if (GameManager.unitDatabase.UnitAmountInEra(era) != 0 && era != Unit.UnitEra.All && era != Unit.UnitEra.Prominent && era != Unit.UnitEra.CustomUnit) {
				eraStrings.Add(era.ToString());
			}
		}
		eraSelection.SetData(eraStrings.ToArray(), eraStrings.IndexOf("Medieval"));
	}

	/// <summary>
	/// Parses the shown text back to the enum, which works because the options were built from
	/// era.ToString().
	/// </summary>
	Unit.UnitEra GetCurrentEraSelection () {
		return (Unit.UnitEra)Enum.Parse(typeof(Unit.UnitEra), eraSelection.DisplayData[eraSelection.Index]);
	}
}


/// <summary>
/// Serializable record of one arena run's options.
/// </summary>
[Serializable]
public class ArenaGameSettings {
	public ArenaDifficulty difficulty;
	public float fanBalance;
	public Unit.UnitEra unitEra;
	public EquipmentPanel.EquipmentPanelData equipmentData;
	public bool meleeOnly;

	public static ArenaGameSettings Current { get; set; }

	public ArenaGameSettings (ArenaDifficulty difficulty, float fanBalance, Unit.UnitEra unitEra, EquipmentPanel.EquipmentPanelData equipmentData, bool meleeOnly = false) {
		this.difficulty = difficulty;
		this.fanBalance = fanBalance;
		this.unitEra = unitEra;
		this.equipmentData = equipmentData;
		this.meleeOnly = meleeOnly;
	}

	public enum ArenaDifficulty {
		Easy,
		Medium,
		Hard,
		Extreme
	}
}
