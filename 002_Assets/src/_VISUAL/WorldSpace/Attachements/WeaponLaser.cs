/*
 * Laser attachment that shows or hides its effect object when switched.
 */
using UnityEngine;

public class WeaponLaser : WeaponModification {

	public GameObject effect;

	public override void TurnOff ()
	{
		effect.SetActive (false);
		base.TurnOff ();
	}

	public override void TurnOn ()
	{
		effect.SetActive (true);
		base.TurnOn ();
	}
}
