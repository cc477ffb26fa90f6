/*
 * Keeps at least one of the listed toggles on unless allowTurnOff is set: each toggle's listener
 * switches it back on when turning it off would leave none on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CustomToggleGroup : MonoBehaviour
{
	private void Awake()
	{
		if (this.toggles == null)
		{
			return;
		}
		for (int i = 0; i < this.toggles.Length; i = checked(i + 1))
		{
			// Copied per iteration so each listener refers to its own toggle.
			Toggle t = this.toggles[i];
			this.toggles[i].onValueChanged.AddListener(delegate(bool a)
			{
				if (!t.isOn && this.AllOff() && !this.allowTurnOff)
				{
					t.isOn = true;
				}
			});
		}
	}

	private bool AllOff()
	{
		for (int i = 0; i < this.toggles.Length; i = checked(i + 1))
		{
			if (this.toggles[i].isOn)
			{
				return false;
			}
		}
		return true;
	}

	public Toggle[] toggles;

	public bool allowTurnOff;
}
