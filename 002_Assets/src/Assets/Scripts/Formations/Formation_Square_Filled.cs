/*
 * Lays units in a grid of ceil(√amount) columns centred on sourcePosition, 2 × distance apart,
 * with a shorter last row centred as well. Without frontDirection the front row keeps its
 * rotation. In later rows the edge units turn sideways, and the whole back row turns around.
 */
using UnityEngine;

// Rows filled from the front; without front direction the outer units face outwards
public class Formation_Square_Filled : IFormation
{
	public Vector3[] GetPositions(Vector3 sourcePosition, Vector3 right, Vector3 forward, int amount, float distance, bool frontDirection, out Vector3[] additionalRotation)
	{
		Vector3[] positions = new Vector3[amount];
		additionalRotation = new Vector3[amount];
		// For 5 units this gives 3 columns and 2 rows, and the second row's 2 units sit at offsets
		// −0.5 and 0.5.
		int columns = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(amount)));
		int rows = Mathf.Max(1, Mathf.CeilToInt((float)amount / columns));
		float spacing = distance * 2f;

		for (int i = 0; i < amount; i++)
		{
			int row = i / columns;
			int column = i % columns;
			int inRow = Mathf.Min(columns, amount - row * columns);
			positions[i] = sourcePosition + right * ((column - (inRow - 1) * 0.5f) * spacing) + forward * (((rows - 1) * 0.5f - row) * spacing);

			if (!frontDirection && row > 0)
			{
				float angle = row == rows - 1 ? 180f : column == 0 ? -90f : column == inRow - 1 ? 90f : 0f;
				additionalRotation[i] = new Vector3(0f, angle, 0f);
			}
		}
		return positions;
	}
}
