/*
 * Places units on the outline of the smallest square whose perimeter slots hold them all, 2 ×
 * distance apart around sourcePosition. Without frontDirection each unit gets a yaw of 0, 90, 180
 * or −90 according to its side.
 */
using UnityEngine;

// Units spread evenly along the edges of a square; without front direction they face outwards
public class Formation_Square_Empty : IFormation
{
	public Vector3[] GetPositions(Vector3 sourcePosition, Vector3 right, Vector3 forward, int amount, float distance, bool frontDirection, out Vector3[] additionalRotation)
	{
		Vector3[] positions = new Vector3[amount];
		additionalRotation = new Vector3[amount];
		if (amount == 1)
		{
			positions[0] = sourcePosition;
			return positions;
		}

		int side = 2;
		// For 5 units, side grows to 3, giving 8 slots.
		while (4 * (side - 1) < amount)
		{
			side++;
		}
		int perimeter = 4 * (side - 1);
		float half = (side - 1) * 0.5f;
		float spacing = distance * 2f;

		for (int i = 0; i < amount; i++)
		{
			// Spreads units evenly over the slots. For 5 units on 8 slots, p is 0, 1, 3, 4, 6,
			// which lands on sides 0, 0, 1, 2, 3.
			int p = i * perimeter / amount;
			int step = p % (side - 1);
			float x, z, angle;
			switch (p / (side - 1))
			{
				case 0: x = step - half; z = half; angle = 0f; break;
				case 1: x = half; z = half - step; angle = 90f; break;
				case 2: x = half - step; z = -half; angle = 180f; break;
				default: x = -half; z = step - half; angle = -90f; break;
			}
			positions[i] = sourcePosition + right * (x * spacing) + forward * (z * spacing);
			if (!frontDirection)
			{
				additionalRotation[i] = new Vector3(0f, angle, 0f);
			}
		}
		return positions;
	}
}
