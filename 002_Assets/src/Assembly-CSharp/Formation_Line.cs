/*
 * Builds a line of positions centered on sourcePosition that alternates sides and steps back and
 * forth along forward, giving a shallow two-row zigzag. When frontDirection is false it returns a
 * fixed yaw table that turns the rear-row slots around.
 */
using UnityEngine;

public class Formation_Line : IFormation
{
	public Vector3[] GetPositions(Vector3 sourcePosition, Vector3 right, Vector3 forward, int amount, float distance, bool frontDirection, out Vector3[] additionalRotation)
	{
		Vector3[] array = new Vector3[amount];
		additionalRotation = new Vector3[amount];
		Vector3 b = sourcePosition;
		for (int i = 0; i < amount; i++)
		{
			// Each step jumps across the center from the last slot, so slots alternate sides with
			// spacing 2 * distance; an even amount starts half a space right so the line stays
			// centered. With right = x, forward = z, distance 1 and amount 3 the result is
			// (0,0,1), (-2,0,0) and (2,0,0).
			if (i == 0)
			{
				if (amount % 2 == 0)
				{
					b += right * distance * 2f * 0.5f;
				}
			}
			else if (i % 2 == 0)
			{
				b += right * (float)i * distance * 2f;
			}
			else
			{
				b -= right * (float)i * distance * 2f;
			}
			// These index sets toggle depth, so slots 0, 3, 4, 7, 8 and onward sit one distance
			// forward of slots 1, 2, 5, 6 and onward.
			if (i == 0 || i == 3 || i == 7 || i == 11 || i == 15 || i == 19)
			{
				b += forward * distance;
			}
			if (i == 1 || i == 5 || i == 9 || i == 13 || i == 17)
			{
				b -= forward * distance;
			}
			array[i] = b;
		}
		if (!frontDirection)
		{
			// Entries follow the depth pattern: forward-row slots keep 0 and rear-row slots turn
			// 180 degrees; the table has twenty entries whatever amount is.
			additionalRotation = new Vector3[]
			{
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 0f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 180f, 0f),
				new Vector3(0f, 0f, 0f)
			};
		}
		return array;
	}
}
