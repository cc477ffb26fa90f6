using UnityEngine;

// An object that can stand on another one and carry others (editor and runtime placement).
public interface IPlacementDependency
{
	GameObject GO { get; }

	void AddPlacedOn(GameObject obj);

	/// <summary>
	/// obj is what this stands on; isTerrain marks it as the ground.
	/// </summary>
	void SetDependsOn(GameObject obj, bool isTerrain, float offset);
}
