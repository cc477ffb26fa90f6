/*
 * Editor panel that sets the starting owner of the flag objects in the current selection. Activate
 * keeps only units whose id is -2, gives them default flag settings when they have none, and shows
 * the error panel when their start types differ. Merge resolves a mixed selection by taking the
 * most common type. The control's change event, hooked in Init, writes the chosen type to every
 * unit and recolors its flag, and Paste applies copied settings the same way. Control indices 0, 1
 * and 2 map to None, Blue and Red.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlagSettingsPanel : EditorObjectSettingsPanel
{
	protected override void Init()
	{
		this.startOwnerSelection.onValueChanged += delegate()
		{
			if (this.units != null && this.units.Count > 0)
			{
				for (int i = 0; i < this.units.Count; i++)
				{
					this.units[i].flagSettings.startType = this.TypeFromIndex(this.startOwnerSelection.Index);
					Flag component = this.units[i].GetComponent<Flag>();
					if (!(component == null))
					{
						Material material = component.GetMaterial(this.units[i].flagSettings.startType);
						Renderer flagRenderer = component.flagRenderer;
						// In the editor without the highlight system, the saved material list for
						// the selected flag renderer is edited instead of the renderer itself.
						if (GameManager.IsCustomBattleEditor && !CustomBattleEditor.useHighlightSystem)
						{
							for (int j = 0; j < CustomBattleEditor.Instance.CurrentSelectionData.selectedRenderer.Count; j++)
							{
								if (CustomBattleEditor.Instance.CurrentSelectionData.selectedRenderer[j] == flagRenderer)
								{
									Material[] array = CustomBattleEditor.Instance.CurrentSelectionData.selectedMaterials[j];
									// Only the first material slot takes the new color; an empty
									// array is stored back unchanged.
									if (array.Length != 0)
									{
										array[0] = material;
									}
									CustomBattleEditor.Instance.CurrentSelectionData.selectedMaterials[j] = array;
								}
							}
						}
						else
						{
							component.SetMaterial(this.units[i].flagSettings.startType);
						}
					}
				}
			}
		};
	}

	protected override void Merge()
	{
		List<int> list = new List<int>();
		// Counts the units per control index: start types Red, Red and Blue give counts [0, 1, 2].
		for (int i = 0; i < this.startOwnerSelection.DisplayData.Length; i++)
		{
			list.Add(this.units.Count((CustomBattleEditorUnit n) => this.UnitTypeToIndex(n.flagSettings.startType) == i));
		}
		int[] array = list.ToArray();
		int num = 0;
		// Strict greater-than keeps the lowest index on ties, so counts [0, 2, 2] pick index 1,
		// Blue.
		for (int j = 1; j < array.Length; j++)
		{
			if (array[j] > array[num])
			{
				num = j;
			}
		}
		for (int k = 0; k < this.units.Count; k++)
		{
			this.units[k].flagSettings.startType = this.TypeFromIndex(num);
			Flag component = this.units[k].GetComponent<Flag>();
			if (component != null)
			{
				component.SetMaterial(this.units[k].flagSettings.startType);
			}
		}
		this.HideErrorPanel();
		// Requires units to be non-empty, since the first unit drives the control.
		this.UpdateVisualsFromObject(this.units[0]);
	}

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
		// Walks backward so RemoveAt does not shift the indices still to be visited.
		for (int i = this.units.Count - 1; i >= 0; i--)
		{
			if (this.units[i].id != -2)
			{
				this.units.RemoveAt(i);
			}
			else if (this.units[i].flagSettings == null)
			{
				this.units[i].flagSettings = new CustomBattleData.CustomBattleObject.FlagSettings();
			}
		}
		if (this.units.Count == 0)
		{
			base.gameObject.SetActive(false);
			return;
		}
		// Mixed start types leave the control unset and show the error panel until Merge or Paste
		// runs.
		if (this.units.Count > 0 && !this.units.All((CustomBattleEditorUnit n) => n.flagSettings.startType == this.units[0].flagSettings.startType))
		{
			this.ShowErrorPanel();
			return;
		}
		this.HideErrorPanel();
		this.UpdateVisualsFromObject(this.units[0]);
	}

	private void UpdateVisualsFromObject(CustomBattleEditorUnit unit)
	{
		// SetIndexWithoutEvent updates the control without firing onValueChanged, so showing a
		// unit's value does not write it back to every selected unit.
		this.startOwnerSelection.SetIndexWithoutEvent(this.UnitTypeToIndex(unit.flagSettings.startType));
	}

	private Unit.UnitType TypeFromIndex(int index)
	{
		if (index == 1)
		{
			return Unit.UnitType.Blue;
		}
		if (index == 2)
		{
			return Unit.UnitType.Red;
		}
		// Any other index, including 0, falls back to None.
		return Unit.UnitType.None;
	}

	public int UnitTypeToIndex(Unit.UnitType type)
	{
		if (type == Unit.UnitType.Blue)
		{
			return 1;
		}
		if (type == Unit.UnitType.Red)
		{
			return 2;
		}
		return 0;
	}

	protected override object GetCurrentData()
	{
		// Only the first unit's settings are offered for copying.
		if (this.units.Count > 0 && this.units[0] != null)
		{
			return this.units[0].flagSettings;
		}
		return null;
	}

	protected override void Paste(object settings)
	{
		for (int i = 0; i < this.units.Count; i++)
		{
			if (!(this.units[i] == null))
			{
				this.units[i].flagSettings = (CustomBattleData.CustomBattleObject.FlagSettings)settings;
				Flag component = this.units[i].GetComponent<Flag>();
				if (component != null)
				{
					component.SetMaterial(this.units[i].flagSettings.startType);
				}
			}
		}
		if (this.units.Count > 0 && this.units[0] != null)
		{
			this.UpdateVisualsFromObject(this.units[0]);
		}
		this.HideErrorPanel();
	}

	public UI_Selection startOwnerSelection;

	private List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();
}
