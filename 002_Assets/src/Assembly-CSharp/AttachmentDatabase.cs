using System;
using UnityEngine;

// The weapon attachments (sights, barrels, modifications, grips, bayonets) that ModernWeapon fits by id.
public class AttachmentDatabase : ScriptableObject
{
	// A weapon takes sights up to its own size.
	public enum ScopeSize
	{
		None,
		Small,
		Medium,
		Large
	}

	[Serializable]
	public class AD_Object
	{
		public string name;

		public int id;

		public GameObject prefab;

		public Unit.UnitEra era;

		public ScopeSize scopeSize;

		// Only on weapons that list it in allowedSights.
		public bool isSpecificOnly;
	}

	public AD_Object[] attachments;

	// Null for 0 (none) and unknown ids.
	public AD_Object GetAttachment(int id)
	{
		if (id > 0 && this.attachments != null)
		{
			for (int i = 0; i < this.attachments.Length; i++)
			{
				if (this.attachments[i] != null && this.attachments[i].id == id)
				{
					return this.attachments[i];
				}
			}
		}
		return null;
	}
}
