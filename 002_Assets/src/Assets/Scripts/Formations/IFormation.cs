using UnityEngine;

// Positions for units placed as a group in the custom battle editor
public interface IFormation
{
	Vector3[] GetPositions(Vector3 sourcePosition, Vector3 right, Vector3 forward, int amount, float distance, bool frontDirection, out Vector3[] additionalRotation);
}
