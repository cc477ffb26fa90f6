using System;
using UnityEngine;

// A round's data (BulletDatabase): what a shot carries to the armour rules (Armor.Impact) and the weapon reads.
// damage and projectileAmount 0 keep the weapon's own values.
[Serializable]
public struct Bullet
{
	public string name;

	public int id;

	public BulletDatabase.Caliber caliber;

	public float damage;

	public float pen;

	public float armorDamage;

	public int projectileAmount;

	[Range(0f, 1f)]
	public float fireChance;

	// caliber_ is the round's damage.
	public Bullet(BulletDatabase.Caliber caliber, float caliber_ = 0f, float pen = 0f, float armorDamage = 0f, int projectileAmount = 0, float fireChance = 0f)
	{
		this.name = null;
		this.id = 0;
		this.caliber = caliber;
		this.damage = caliber_;
		this.pen = pen;
		this.armorDamage = armorDamage;
		this.projectileAmount = projectileAmount;
		this.fireChance = fireChance;
	}
}
