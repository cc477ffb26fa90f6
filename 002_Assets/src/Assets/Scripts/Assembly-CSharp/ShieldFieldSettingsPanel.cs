/*
 * An editor panel for a shield field's size. Activate accepts exactly one selected object that
 * carries both ShieldField_Grenade and CustomBattleEditorUnit, and it shows that object's size.
 * The slider then writes into that unit's settings and reapplies them to the live field.
 * GetCurrentData and Paste exchange the whole settings object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShieldFieldSettingsPanel : EditorObjectSettingsPanel
{
	protected override void Init()
	{
		this.sizeSlider.onValueChanged.AddListener(delegate(float a)
		{
			if (this.currentUnit != null)
			{
				this.currentUnit.shieldFieldSettings.size = this.sizeSlider.value;
				if (this.currentShieldField != null)
				{
					this.currentShieldField.SetSettings(this.currentUnit.shieldFieldSettings);
				}
			}
		});
		// This is the same 0.4–11 range that ShieldField_Grenade.SetSettings clamps to.
		this.sizeSlider.minValue = 0.4f;
		this.sizeSlider.maxValue = 11f;
	}

	protected override void Activate(global::System.Collections.Generic.List<GameObject> selectedUnits)
	{
		if (selectedUnits != null && selectedUnits.Count > 0)
		{
			// With several objects selected, the error panel is shown and execution falls through
			// to deactivate this panel.
			if (selectedUnits.Count > 1)
			{
				this.ShowErrorPanel();
			}
			else
			{
				this.HideErrorPanel();
				if (selectedUnits[0] != null && (this.currentShieldField = selectedUnits[0].GetComponent<ShieldField_Grenade>()) != null)
				{
					this.currentUnit = selectedUnits[0].GetComponent<CustomBattleEditorUnit>();
					if (this.currentUnit != null)
					{
						if (this.currentUnit.shieldFieldSettings == null)
						{
							this.currentUnit.shieldFieldSettings = new CustomBattleData.CustomBattleObject.ShieldFieldSettings();
						}
						this.ShowData(this.currentUnit);
						return;
					}
				}
			}
		}
		base.gameObject.SetActive(false);
	}

	protected override object GetCurrentData()
	{
		if (this.currentUnit != null)
		{
			return this.currentUnit.shieldFieldSettings;
		}
		return null;
	}

	protected override void Paste(object settings)
	{
		// Expects currentUnit to have been set by Activate and settings to be a
		// ShieldFieldSettings; any other type throws on the cast.
		this.currentUnit.shieldFieldSettings = (CustomBattleData.CustomBattleObject.ShieldFieldSettings)settings;
		if (this.currentShieldField != null)
		{
			this.currentShieldField.SetSettings(this.currentUnit.shieldFieldSettings);
		}
	}

	private void ShowData(CustomBattleEditorUnit currentUnit)
	{
		// Setting the value without notify means that showing it does not fire the listener and
		// write it back.
		this.sizeSlider.SetValueWithoutNotify(currentUnit.shieldFieldSettings.size);
	}

	public Slider sizeSlider;

	private CustomBattleEditorUnit currentUnit;

	private ShieldField_Grenade currentShieldField;
}
