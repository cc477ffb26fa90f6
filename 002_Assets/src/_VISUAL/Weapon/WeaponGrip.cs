/*
 * Grip attachment that holds vertical and side recoil multipliers.
 */
using UnityEngine;

public class WeaponGrip : Attachment {

	public float verticalRecoilMultiplier = 1f;
	public float sideRecoilMultiplier = 1f;
}
