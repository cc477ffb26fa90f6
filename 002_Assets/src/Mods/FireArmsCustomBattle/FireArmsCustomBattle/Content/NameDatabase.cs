/*
 * A creatable asset that lists unit names, each with the eras in which it can be used.
 */
using System;
using UnityEngine;
 
[CreateAssetMenu]
public class NameDatabase : ScriptableObject
{
	[Serializable]
	public class UnitName
	{
		public string name;
 
		public Unit.UnitEra[] eras;
 
		public UnitName(string name, Unit.UnitEra[] eras)
		{
			this.name = name;
			this.eras = eras;
		}
	}
 
	public UnitName[] names;
}
