using UnityEngine;

// A siege weapon or vehicle that a unit can mount, listed in MountableObject.Instances.
public interface IMountableObject
{
	Vector3 Position { get; }
	bool CanBeUsed { get; }
	GameObject GetSelf();
	/// <summary>
	/// Adds this object to MountableObject.Instances; RemoveInstance takes it out.
	/// </summary>
	void AddInstance();
	void RemoveInstance();
}
