/*
 * Edits the hostage type of selected editor units whose id is -6. Activate keeps only those units
 * and creates missing data. If their types differ, it shows the error panel. The type selection
 * writes its value to every kept unit and refreshes its Hostage visuals. Merge resolves mixed
 * types by giving every unit the most common one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HostageBehaviourPanel : EditorObjectSettingsPanel
{
	public UI_EnumSelection typeSelection;
    private List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();

    private void Start()
    {
		// Registered in Start, so it acts on whatever units Activate last collected.
		typeSelection.Selection.onValueChanged +=
			() =>
			{
				if(units != null && units.Count > 0)
                {
					for (int i = 0; i < units.Count; i++)
					{
						if (units[i] != null)
						{
							units[i].hostageData.hostageType = typeSelection.GetEnumValue<CustomBattleData.CustomBattleObject.HostageData.HostageType>();
                            units[i].GetComponent<Hostage>().ChangeVisuals(units[i].hostageData.hostageType);
						}
					}
				}
			};
    }

    protected override void Activate(List<GameObject> selectedUnits)
	{
		if (CustomBattleEditor.Instance == null || selectedUnits.Count == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		units.Clear();
		selectedUnits.ForEach(n => units.Add(n.GetComponent<CustomBattleEditorUnit>()));
        for (int i = units.Count - 1; i >= 0; i--)
        {
            // Only units with id -6 are kept.
            if (units[i].id != -6)
            {
                units.RemoveAt(i);
            }
			else if (units[i].hostageData == null)
			{
				units[i].hostageData = new CustomBattleData.CustomBattleObject.HostageData();
			}
        }

        if (units.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        // Mixed hostage types show the error panel until Merge or Paste unifies them.
        if (units.Count > 0 && !units.All(n => n.hostageData.hostageType == units[0].hostageData.hostageType))
        {
			ShowErrorPanel();
            return;
        }
		HideErrorPanel();
        UpdateVisualsFromUnit(units[0]);
	}

    void UpdateVisualsFromUnit(CustomBattleEditorUnit u)
	{
		typeSelection.SetDisplayValue(u.hostageData.hostageType.ToString(), true);
	}

	protected override void Merge()
    {
        if (units.Count > 0)
        {
            List<int> counts = new List<int>();
            // Counts are stored in the order that Enum.GetValues returns the values.
            foreach (CustomBattleData.CustomBattleObject.HostageData.HostageType type in System.Enum.GetValues(typeof(CustomBattleData.CustomBattleObject.HostageData.HostageType)))
            {
                counts.Add(units.Count(n => n.hostageData.hostageType == type));
            }

            int greatestType = 0;
            // Ties go to the earlier index, e.g. counts [2, 3, 3] pick index 1.
            for (int i = 1; i < counts.Count; i++)
            {
                if (counts[i] > counts[greatestType])
                {
                    greatestType = i;
                }
            }

            for (int i = 0; i < units.Count; i++)
            {
                // The list index is cast back to the enum, which gives the counted value only when
                // the values run 0, 1, 2 and so on.
                units[i].hostageData.hostageType = (CustomBattleData.CustomBattleObject.HostageData.HostageType)greatestType;
                units[i].GetComponent<Hostage>().ChangeVisuals(units[i].hostageData.hostageType);
            }
            HideErrorPanel();
            UpdateVisualsFromUnit(units[0]);
        }
    }

    protected override System.Object GetCurrentData()
	{
		if(units.Count > 0 && units[0] != null)
        {
			return units[0].hostageData;
		}
		return null;
	}

	protected override void Paste(System.Object settings)
	{
		for (int i = 0; i < units.Count; i++)
		{
			if(units[i] != null)
            {
				// Every unit receives the same data object.
				units[i].hostageData = (CustomBattleData.CustomBattleObject.HostageData)settings;
				// Visuals are refreshed only where a Hostage component exists.
				if(units[i].GetComponent<Hostage>() != null)
                {
					units[i].GetComponent<Hostage>().ChangeVisuals(units[i].hostageData.hostageType);
				}
			}
		}

		if (units.Count > 0 && units[0] != null)
		{
			UpdateVisualsFromUnit(units[0]);
            HideErrorPanel();
		}
	}
}
