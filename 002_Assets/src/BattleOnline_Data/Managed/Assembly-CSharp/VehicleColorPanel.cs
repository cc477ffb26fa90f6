/*
 * Lets the editor pick a colour theme for the selected vehicle units. Activate turns the selection
 * into the shared units list, keeping only objects with a ColorChangeableVehicle. It shows the
 * error panel when their stored material indices disagree. A change in colorSelection writes the
 * chosen index to each unit and applies the matching material from GetMaterial. Merge resolves a
 * mixed selection to its most common index, and GetCurrentData with Paste copy one unit's index
 * onto every unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Token: 0x020005BA RID: 1466
public class VehicleColorPanel : EditorObjectSettingsPanel
{
	// Token: 0x06002A13 RID: 10771 RVA: 0x000BEFB4 File Offset: 0x000BD1B4
	protected override void Init()
	{
		// Fills the selector with the theme names and selects entry 0; a name's position is the
		// index GetMaterial maps, so reordering themes changes which material each entry applies.
		this.colorSelection.SetData(VehicleColorPanel.themes.ToArray<string>(), 0);
		this.colorSelection.onValueChanged += new UI_Selection.ValueChanged(delegate
		{
			// Applies the choice to the units gathered by the last Activate; with an empty list
			// nothing changes.
			if (this.units != null && this.units.Count > 0)
			{
				for (int num = 0; num < this.units.Count; num++)
				{
					this.units[num].GetComponent<ColorChangeableVehicle>().SetMaterial(VehicleColorPanel.GetMaterial(this.colorSelection.Index));
					this.units[num].vehicleColorSettings.materialIndex = this.colorSelection.Index;
				}
			}
		});
	}

	// Token: 0x06002A14 RID: 10772 RVA: 0x000BF004 File Offset: 0x000BD204
	protected override void Merge()
	{
		List<int> list = new List<int>();
		for (int i = 0; i < VehicleColorPanel.themes.Length; i++)
		{
			int num = i;
			// Counts how many units store index i; a stored index outside 0–3, such as -1, is
			// counted under no theme.
			list.Add(this.units.Count((CustomBattleEditorUnit n) => n.vehicleColorSettings.materialIndex == num));
		}
		int[] array = list.ToArray();
		int num2 = 0;
		// Finds the most common index; only a strictly greater count replaces the current pick, so
		// ties keep the lower index. Counts [1,2,2,0] give 1.
		for (int j = 1; j < array.Length; j++)
		{
			if (array[j] > array[num2])
			{
				num2 = j;
			}
		}
		for (int k = 0; k < this.units.Count; k++)
		{
			this.units[k].vehicleColorSettings.materialIndex = num2;
			this.units[k].GetComponent<ColorChangeableVehicle>().SetMaterial(VehicleColorPanel.GetMaterial(num2));
		}
		this.HideErrorPanel();
		// All units now share one index, so the first unit's value stands for the whole selection.
		this.UpdateVisualsFromObject(this.units[0]);
	}

	// Token: 0x06002A15 RID: 10773 RVA: 0x000BF128 File Offset: 0x000BD328
	protected override void Activate(List<GameObject> selectedUnits)
	{
		if (selectedUnits == null || selectedUnits.Count == 0)
		{
			base.gameObject.SetActive(false);
			return;
		}
		this.units.Clear();
		selectedUnits.ForEach(delegate(GameObject n)
		{
			this.units.Add(n.GetComponent<CustomBattleEditorUnit>());
		});
		// Walks backward so RemoveAt does not shift entries still to be checked.
		for (int i = this.units.Count - 1; i >= 0; i--)
		{
			if (this.units[i].GetComponent<ColorChangeableVehicle>() == null)
			{
				this.units.RemoveAt(i);
			}
			else if (this.units[i].vehicleColorSettings == null)
			{
				// A unit with no settings gets a new object, so later reads of materialIndex find
				// one.
				this.units[i].vehicleColorSettings = new CustomBattleData.CustomBattleObject.VehicleColorSettings();
			}
		}
		if (this.units.Count == 0)
		{
			base.gameObject.SetActive(false);
			return;
		}
		// Differing indices show the error panel and leave the selector untouched until Merge or
		// Paste makes them equal.
		if (this.units.Count > 0 && !this.units.All((CustomBattleEditorUnit n) => n.vehicleColorSettings.materialIndex == this.units[0].vehicleColorSettings.materialIndex))
		{
			this.ShowErrorPanel();
		}
		else
		{
			this.HideErrorPanel();
			this.UpdateVisualsFromObject(this.units[0]);
		}
	}

	// Token: 0x06002A16 RID: 10774 RVA: 0x000BF218 File Offset: 0x000BD418
	private void UpdateVisualsFromObject(CustomBattleEditorUnit unit)
	{
		// A negative stored index displays as entry 0 while the stored value stays unchanged.
		this.colorSelection.SetIndexWithoutEvent(Mathf.Max(0, unit.vehicleColorSettings.materialIndex));
	}

	// Token: 0x06002A17 RID: 10775 RVA: 0x000BF240 File Offset: 0x000BD440
	public static Material GetMaterial(int index)
	{
		// Index 0–3 picks the matching ground-vehicle material from ResourceReferences; any other
		// index returns null.
		if (index == 0)
		{
			return GameManager.ResourceReferences.groundVehicle_MainMaterial_Default;
		}
		if (index == 1)
		{
			return GameManager.ResourceReferences.groundVehicle_MainMaterial_Desert;
		}
		if (index == 2)
		{
			return GameManager.ResourceReferences.groundVehicle_MainMaterial_Snow;
		}
		if (index == 3)
		{
			return GameManager.ResourceReferences.groundVehicle_MainMaterial_Forest;
		}
		return null;
	}

	// Token: 0x06002A18 RID: 10776 RVA: 0x000BF283 File Offset: 0x000BD483
	protected override object GetCurrentData()
	{
		if (this.units.Count > 0 && this.units[0] != null)
		{
			// Hands out the first unit's own settings object rather than a copy.
			return this.units[0].vehicleColorSettings;
		}
		return null;
	}

	// Token: 0x06002A19 RID: 10777 RVA: 0x000BF2B4 File Offset: 0x000BD4B4
	protected override void Paste(object settings)
	{
		for (int i = 0; i < this.units.Count; i++)
		{
			if (this.units[i] != null)
			{
				// Each unit gets a fresh settings object with only the index copied, so no two
				// units share the instance read from settings.
				this.units[i].vehicleColorSettings = new CustomBattleData.CustomBattleObject.VehicleColorSettings();
				this.units[i].vehicleColorSettings.materialIndex = ((CustomBattleData.CustomBattleObject.VehicleColorSettings)settings).materialIndex;
				if (this.units[i].GetComponent<ColorChangeableVehicle>() != null)
				{
					this.units[i].GetComponent<ColorChangeableVehicle>().SetMaterial(VehicleColorPanel.GetMaterial(this.units[i].vehicleColorSettings.materialIndex));
				}
			}
		}
		if (this.units.Count > 0 && this.units[0] != null)
		{
			this.UpdateVisualsFromObject(this.units[0]);
		}
		this.HideErrorPanel();
	}

	// Token: 0x04002761 RID: 10081
	private List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();

	// Token: 0x04002762 RID: 10082
	private static readonly string[] themes = new string[]
	{
		"Default",
		"Desert",
		"Snow",
		"Forest"
	};

	// Token: 0x04002763 RID: 10083
	public UI_Selection colorSelection;

	// Token: 0x020005BB RID: 1467
	[Serializable]
	public struct VehicleColorOption
	{
		// Token: 0x04002764 RID: 10084
		public string name;

		// Token: 0x04002765 RID: 10085
		public Material material;
	}
}
