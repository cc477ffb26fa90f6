using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class BulletDatabase : ScriptableObject
{
	// The calibres of ModernWeapon.Caliber, in its order.
	public enum Caliber
	{
		_5_56x45mm,
		_7_62x51mm,
		_12_7x99mm,
		_9x19mm,
		_12Gauge,
		_Arrow,
		_Bolt,
		_Other_Sharp,
		_Other_Blunt,
		_45ACP,
		_4_6x30mm,
		_44Magnum,
		_RPG,
		_Flame,
		_Energy,
		_Laser,
		_40mmGL,
		_20mm,
		_88mm,
		_RepairFluid,
		_Paintball
	}

	// The standard round of each calibre.
	public Bullet[] defaultBullets;

	// The other rounds a weapon can be loaded with (AttachmentPanel), ids from 1.
	public Bullet[] bullets;

	public Bullet GetDefaultBulletStruct(Caliber caliber)
	{
		if (this.defaultBullets != null)
		{
			for (int i = 0; i < this.defaultBullets.Length; i++)
			{
				if (this.defaultBullets[i].caliber == caliber)
				{
					return this.defaultBullets[i];
				}
			}
		}
		return new Bullet(caliber);
	}

	// An empty round (damage 0) where no round has this id.
	public Bullet GetBulletStruct(int id)
	{
		if (id > 0 && this.bullets != null)
		{
			for (int i = 0; i < this.bullets.Length; i++)
			{
				if (this.bullets[i].id == id)
				{
					return this.bullets[i];
				}
			}
		}
		return default(Bullet);
	}

	public int CountBulletsOfType(Caliber caliber)
	{
		int count = 0;
		if (this.bullets != null)
		{
			for (int i = 0; i < this.bullets.Length; i++)
			{
				if (this.bullets[i].caliber == caliber)
				{
					count++;
				}
			}
		}
		return count;
	}
}

public static class CaliberExtensions
{
	// _5_56x45mm -> "5.56x45mm", _44Magnum -> "44 Magnum", _Other_Sharp -> "Other Sharp"
	public static string ToName(this BulletDatabase.Caliber caliber)
	{
		string s = Regex.Replace(caliber.ToString().TrimStart('_'), "(?<=\\d)_(?=\\d)", ".").Replace('_', ' ');
		return Regex.Replace(s, "(?<=[a-z0-9])(?=[A-Z])", " ");
	}
}
