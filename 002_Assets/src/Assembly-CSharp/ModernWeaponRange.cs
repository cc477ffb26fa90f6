using System;
using UnityEngine;

// The shooting range: buttons the player aims at and presses (WeaponRangeButtonDetector) start and stop its moving targets.
public class ModernWeaponRange : MonoBehaviour
{
	[Serializable]
	public class RangeButton
	{
		public GameObject button;

		public string startText = "Start targets";

		public string stopText = "Stop targets";

		public ArsenalTargetMover[] targets = new ArsenalTargetMover[0];

		[HideInInspector]
		public bool active;
	}

	public RangeButton[] buttons = new RangeButton[0];

	public static ModernWeaponRange Instance { get; private set; }

	private void Awake()
	{
		ModernWeaponRange.Instance = this;
	}

	private void OnDestroy()
	{
		if (ModernWeaponRange.Instance == this)
		{
			ModernWeaponRange.Instance = null;
		}
	}

	// Whether the object is a button of the range, and the text to show for it.
	public (bool, string) RayHitObject(GameObject obj)
	{
		RangeButton b = this.GetButton(obj);
		return (b != null, (b == null) ? null : (b.active ? b.stopText : b.startText));
	}

	public void PressedKey(GameObject obj)
	{
		RangeButton b = this.GetButton(obj);
		if (b == null)
		{
			return;
		}
		b.active = !b.active;
		for (int i = 0; i < b.targets.Length; i++)
		{
			b.targets[i].Init(b.active);
		}
	}

	private RangeButton GetButton(GameObject obj)
	{
		for (int i = 0; i < this.buttons.Length; i++)
		{
			if (this.buttons[i].button == obj)
			{
				return this.buttons[i];
			}
		}
		return null;
	}
}
