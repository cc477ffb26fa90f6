/*
 * Edits the destruction settings of the buildings picked in the custom battle editor. Activate
 * filters the selection down to tower objects that are neither spawners nor target-setting
 * objects, and gives each one a default behaviour if it has none. If the kept buildings disagree,
 * an error panel is shown and nothing is displayed until Merge sets all of them to the majority
 * values. The selection handlers wired in Init write each change to every kept building. Copy and
 * paste go through GetCurrentData and Paste.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BuildingBehaviourPanel : EditorObjectSettingsPanel
{
	public UI_Selection allowDestructionSelection;
	public UI_EnumSelection buildingFactionSelection;

	private List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();

	protected override void Init()
	{
		// Index 0 means destruction allowed and any other index means not allowed, the same
		// mapping UpdateVisualsFromObject uses in reverse.
		allowDestructionSelection.onValueChanged += delegate
		{
			if (units != null && units.Count > 0)
			{
				for (int i = 0; i < units.Count; i++)
				{
					if (units[i] != null)
					{
						units[i].buildingBehaviour.allowDestruction = allowDestructionSelection.Index == 0;
					}
				}
			}
		};

		buildingFactionSelection.Selection.onValueChanged += delegate
		{
			if (units != null && units.Count > 0)
			{
				for (int i = 0; i < units.Count; i++)
				{
					if (units[i] != null)
					{
						units[i].buildingBehaviour.buildingFaction = buildingFactionSelection.GetEnumValue<CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction>();
					}
				}
			}
		};
	}

	/// <summary>
	/// Majority vote for each field. Ties go to the lower index because the comparison is strictly
	/// greater, so two allowing and two forbidding gives allowed.
	/// </summary>
	protected override void Merge()
	{
		if (units != null && units.Count > 0)
		{
			int max;

			var all = new int[] { units.Count(n => n.buildingBehaviour.allowDestruction), units.Count(n => !n.buildingBehaviour.allowDestruction) };
			max = 0;

			for (int i = 1; i < all.Length; i++)
			{
				if (all[i] > all[max])
					max = i;
			}

			for (int u = 0; u < units.Count; u++)
			{
				if (max == 0)
				{
					units[u].buildingBehaviour.allowDestruction = true;
				}
				else if(max == 1)
				{
					units[u].buildingBehaviour.allowDestruction = false;
				}
			}

			// Array order must match the enum's underlying values, because the winning index is
			// cast straight back to BuildingFaction below. For example, counts 1, 3, 0, 0 pick
			// index 1, which is Blue.
			all = new int[] { units.Count(n => n.buildingBehaviour.buildingFaction == CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Auto),
				units.Count(n => n.buildingBehaviour.buildingFaction == CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Blue),
				units.Count(n => n.buildingBehaviour.buildingFaction == CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Red),
				units.Count(n => n.buildingBehaviour.buildingFaction == CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.None)};
			max = 0;

			for (int i = 1; i < all.Length; i++)
			{
				if (all[i] > all[max])
					max = i;
			}

			for (int u = 0; u < units.Count; u++)
			{
				units[u].buildingBehaviour.buildingFaction = (CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction)max;
			}

			HideErrorPanel();
			UpdateVisualsFromObject(units[0]);
		}
	}

	protected override void Activate(List<GameObject> selectedUnits)
	{
		//Guard clause
		if (CustomBattleEditor.Instance == null || selectedUnits.Count == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		//Copy the objects
		units.Clear();
		selectedUnits.ForEach(delegate (GameObject n)
		{
			units.Add(n.GetComponent<CustomBattleEditorUnit>());
		});

		//Clean
		for (int i = units.Count - 1; i >= 0; i--)
		{
			// Keeps only objects that have a Tower but no UnitSpawner and no
			// IObjectWithTargetSettings.
			if (!units[i].isObject || units[i].GetComponent<Tower>() == null || units[i].GetComponent<UnitSpawner>() != null || units[i].GetComponent<IObjectWithTargetSettings>() != null)
			{
				units.RemoveAt(i);
			}
			else
			{
				if (units[i].buildingBehaviour == null)
				{
					// A building with no behaviour yet starts out destructible.
					units[i].buildingBehaviour = new CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour();
					units[i].buildingBehaviour.allowDestruction = true;
				}
			}
		}

		if (units.Count == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		//Check if all objects have the same values
		//If they do, hide the error text. If not, show the error text
		if (units.Count > 0)
		{
			// Mixed values leave the controls showing their old state until Merge is used.
			if (!units.All(n => n.buildingBehaviour.allowDestruction == units[0].buildingBehaviour.allowDestruction)
				||
				!units.All(n => n.buildingBehaviour.buildingFaction == units[0].buildingBehaviour.buildingFaction))
			{
				ShowErrorPanel();
				return;
			}
		}

		HideErrorPanel();
		UpdateVisualsFromObject(units[0]);
	}

	private void UpdateVisualsFromObject(CustomBattleEditorUnit unit)
	{
		allowDestructionSelection.Index = unit.buildingBehaviour.allowDestruction ? 0 : 1;
		buildingFactionSelection.SetDisplayValue(unit.buildingBehaviour.buildingFaction.ToString(), false);
	}

	protected override object GetCurrentData()
	{
		if (units.Count > 0 && units[0] != null)
		{
			return units[0].buildingBehaviour;
		}
		else
			return null;
	}

	/// <summary>
	/// Every kept unit gets the very same settings instance, so an edit made through one of them
	/// shows on all of them and on the copied source.
	/// </summary>
	protected override void Paste(object settings)
	{
		for (int i = 0; i < units.Count; i++)
		{
			if (units[i] != null)
			{
				units[i].buildingBehaviour = (CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour)settings;
			}
		}

		if (units.Count > 0 && units[0] != null)
		{
			UpdateVisualsFromObject(units[0]);
			HideErrorPanel();
		}
	}
}
