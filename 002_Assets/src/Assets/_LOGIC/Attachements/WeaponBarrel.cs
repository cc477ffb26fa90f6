/*
 * Barrel attachment settings: silencing, optional recoil and spray multipliers, barrel length,
 * damage and bullet speed multipliers, and an optional list of allowed calibers.
 */
using UnityEngine;
using static BulletDatabase;

public class WeaponBarrel : Attachment 
{
	public bool silenceWeapon;
	public bool modifyRecoil;
	/// <summary>
	/// DrawIfTrue shows each multiplier in the inspector only while its flag is set.
	/// </summary>
	[DrawIfTrue("modifyRecoil")]
	public float verticalRecoilMultiplier = 1f;
	[DrawIfTrue("modifyRecoil")]
	public float sideRecoilMultiplier = 1f;
	public bool modifySpray;
	[DrawIfTrue("modifySpray")]
	public float verticalSprayMultiplier = 1f;
	[DrawIfTrue("modifySpray")]
	public float horizontalSprayMultiplier = 1f;
	public float length;
	public float damageMultiplier = 1f;
	public float bulletSpeedMultiplier = 1f;

    public bool restrictedCalibers;
    public Caliber[] allowedCalibers;
}
