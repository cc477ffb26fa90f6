/*
 * Places amount positions evenly on a circle around sourcePosition in the XZ plane, with a radius
 * that grows with the square root of amount; right and forward are not used.
 */
using UnityEngine;

public class Formation_Circle : IFormation
{
	public Vector3[] GetPositions(Vector3 sourcePosition, Vector3 right, Vector3 forward, int amount, float distance, bool frontDirection, out Vector3[] additionalRotation)
	{
		Vector3[] array = new Vector3[amount];
		additionalRotation = new Vector3[amount];
		float num = 360f / (float)amount;
		// For 4 units at distance 2 the step is 90 degrees and the radius is sqrt(4) * 1.5 + 2 =
		// 5, giving x,z offsets (0,5), (5,0), (0,-5) and (-5,0).
		float num2 = Mathf.Sqrt((float)amount) * 1.5f + distance;
		for (int i = 0; i < amount; i++)
		{
			Vector3 vector = sourcePosition;
			vector.x += num2 * Mathf.Sin(num * (float)i * 0.017453292f);
			vector.z += num2 * Mathf.Cos(num * (float)i * 0.017453292f);
			array[i] = vector;
			// When not facing front, every position except the first gets a yaw looking outward
			// from the center; index 0 keeps zero.
			if (!frontDirection && i > 0)
			{
				additionalRotation[i] = Quaternion.LookRotation(new Vector3((vector - sourcePosition).x, 0f, (vector - sourcePosition).z)).eulerAngles;
			}
		}
		return array;
	}
}
