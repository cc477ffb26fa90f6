/*
 * Edits the target faction of the selected editor units through a three-option selection control.
 * Activate collects the selected units that carry target settings and gives any of them without a
 * behaviour a default one with faction None. If they all share a faction it shows that faction,
 * and if not it shows the error panel. Merge settles a mismatch by applying the most common
 * faction to every unit. The change handler writes the chosen option back to each unit, and
 * GetCurrentData and Paste move a behaviour from the first unit onto others.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ObjectTargetPanel : EditorObjectSettingsPanel
{
	public UI_Selection targetSelection;

	/// <summary>
	/// Units being edited; Activate refills it, and the change handler, Merge, GetCurrentData and
	/// Paste all read it.
	/// </summary>
	private List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();

	protected override void Init()
	{
		// Index 0, 1 and 2 stand for None, Blue and Red, the reverse of the mapping in
		// UpdateVisualsFromObject; any other index only logs a message.
		targetSelection.onValueChanged += (UI_Selection.ValueChanged)delegate
		{
			if (units != null && units.Count > 0)
			{
				for (int i = 0; i < units.Count; i++)
				{
					if (units[i] != null)
					{
						switch (targetSelection.Index)
						{
						default:
							MonoBehaviour.print("Missing switch label!");
							break;
						case 0:
							units[i].objectTargetBehaviour.faction = Unit.UnitType.None;
							break;
						case 1:
							units[i].objectTargetBehaviour.faction = Unit.UnitType.Blue;
							break;
						case 2:
							units[i].objectTargetBehaviour.faction = Unit.UnitType.Red;
							break;
						}
					}
				}
			}
		};
	}

	protected override void Merge()
	{
		if (units != null && units.Count > 0)
		{
			int[] factionCounts = new int[3]
			{
				units.Count((CustomBattleEditorUnit n) => n.objectTargetBehaviour.faction == Unit.UnitType.None),
				units.Count((CustomBattleEditorUnit n) => n.objectTargetBehaviour.faction == Unit.UnitType.Blue),
				units.Count((CustomBattleEditorUnit n) => n.objectTargetBehaviour.faction == Unit.UnitType.Red)
			};
			// Ties keep the earlier index because only a strictly greater count replaces it;
			// counts 2, 2, 1 pick None, and 0, 3, 3 pick Blue.
			int mostCommon = 0;
			for (int i = 1; i < factionCounts.Length; i++)
			{
				if (factionCounts[i] > factionCounts[mostCommon])
				{
					mostCommon = i;
				}
			}
			for (int j = 0; j < units.Count; j++)
			{
				if (mostCommon == 0)
				{
					units[j].objectTargetBehaviour.faction = Unit.UnitType.None;
				}
				else if (mostCommon == 1)
				{
					units[j].objectTargetBehaviour.faction = Unit.UnitType.Blue;
				}
				else if (mostCommon == 2)
				{
					units[j].objectTargetBehaviour.faction = Unit.UnitType.Red;
				}
			}
			HideErrorPanel();
			// Every unit now has the same faction, so the first one can stand for the whole
			// selection.
			UpdateVisualsFromObject(units[0]);
		}
	}

	protected override void Activate(List<GameObject> selectedUnits)
	{
		if (CustomBattleEditor.Instance == null || selectedUnits.Count == 0)
		{
			base.gameObject.SetActive(value: false);
			return;
		}
		units.Clear();
		selectedUnits.ForEach(delegate(GameObject n)
		{
			units.Add(n.GetComponent<CustomBattleEditorUnit>());
		});
		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		for (int index = units.Count - 1; index >= 0; index--)
		{
			if (units[index].GetComponent<IObjectWithTargetSettings>() == null)
			{
				units.RemoveAt(index);
			}
			else if (units[index].objectTargetBehaviour == null)
			{
				units[index].objectTargetBehaviour = new CustomBattleData.CustomBattleObject.ObjectTargetBehaviour();
				units[index].objectTargetBehaviour.faction = Unit.UnitType.None;
			}
		}
		if (units.Count == 0)
		{
			base.gameObject.SetActive(value: false);
		}
		else if (units.Count > 0 && !units.All((CustomBattleEditorUnit n) => n.objectTargetBehaviour.faction == units[0].objectTargetBehaviour.faction))
		{
			// The factions are mixed, so the control cannot show one value, and the error panel
			// stays until Merge or Paste hides it.
			ShowErrorPanel();
		}
		else
		{
			HideErrorPanel();
			UpdateVisualsFromObject(units[0]);
		}
	}

	/// <summary>
	/// Uses SetIndexWithoutEvent so that showing a faction does not run the change handler, which
	/// would rewrite every unit.
	/// </summary>
	private void UpdateVisualsFromObject(CustomBattleEditorUnit unit)
	{
		switch (unit.objectTargetBehaviour.faction)
		{
		case Unit.UnitType.Blue:
			targetSelection.SetIndexWithoutEvent(1);
			break;
		case Unit.UnitType.Red:
			targetSelection.SetIndexWithoutEvent(2);
			break;
		case Unit.UnitType.None:
			targetSelection.SetIndexWithoutEvent(0);
			break;
		default:
			MonoBehaviour.print("Missing switch label!");
			break;
		}
	}

	protected override object GetCurrentData()
	{
		if (units.Count > 0 && units[0] != null)
		{
			return units[0].objectTargetBehaviour;
		}
		return null;
	}

	protected override void Paste(object settings)
	{
		// Assigns the pasted settings to each unit, then refreshes the control from the first unit
		// and hides the error panel, since the units no longer disagree.
		for (int i = 0; i < units.Count; i++)
		{
			if (units[i] != null)
			{
				units[i].objectTargetBehaviour = (CustomBattleData.CustomBattleObject.ObjectTargetBehaviour)settings;
			}
		}
		if (units.Count > 0 && units[0] != null)
		{
			UpdateVisualsFromObject(units[0]);
			HideErrorPanel();
		}
	}
}
