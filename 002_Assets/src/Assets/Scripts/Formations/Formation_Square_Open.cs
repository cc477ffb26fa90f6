/*
 * Computes slot positions and per-slot yaw offsets for a hollow square of units around a source
 * point, laid out along caller-supplied right and forward axes. GetPositions picks a hand-written
 * layout for each count from 1 to 20. Counts 2 to 4 form a small cross. Counts 5 and up place
 * slots on the edge cells of a grid whose corners stay empty, growing from a 4-by-4 ring (8 slots)
 * to 5-by-5 (12), 6-by-6 (16) and 7-by-7 (20). Each layout returns a fresh array, while the yaw
 * offsets come back through an out array that is filled only when frontDirection is false.
 */
using UnityEngine;

/// <summary>
/// Has no fields, so one instance can serve any number of calls; all data passes through
/// GetPositions' parameters and results.
/// </summary>
public class Formation_Square_Open : IFormation
{
	/// <summary>
	/// Each returned position is sourcePosition plus multiples of right and forward, so the lengths
	/// of those vectors scale the spacing, and non-perpendicular vectors skew the square.
	/// additionalRotation pairs with the returned positions index for index: entry i is an Euler
	/// yaw offset in degrees for slot i, zero for front-side slots and for every slot when
	/// frontDirection is true.
	/// </summary>
	public Vector3[] GetPositions(Vector3 sourcePosition, Vector3 right, Vector3 forward, int amount, float distance, bool frontDirection, out Vector3[] additionalRotation)
	{
		// A negative amount makes this allocation throw OverflowException. The array is used only
		// for a single unit and for counts outside 2 to 20; every branch for those counts returns
		// its own array literal and drops this one.
		Vector3[] positions = new Vector3[amount];
		// Allocated for every count so the out array always matches the slot count; entries
		// default to zero, meaning no extra yaw.
		additionalRotation = new Vector3[amount];
		// Spacing between neighbouring slots becomes 2.5 times the requested distance, called d
		// below. For example, distance 2 gives d = 5, so in the four-unit cross each slot sits 2.5
		// from the source.
		distance *= 2.5f;

		// A lone unit stands on the source point itself with a zero yaw offset and falls through
		// to the shared return at the end.
		if (amount == 1)
		{
			positions[0] = sourcePosition;
		}
		else if (amount == 2)
		{
			// In this branch and those below, offsets match the side of the square each slot
			// stands on: -90 for slots toward -right, 90 for slots toward +right and 180 for the
			// back, while front slots keep zero.
			if (!frontDirection)
			{
				additionalRotation[1] = new Vector3(0, -90f, 0f);
			}

            // One slot d/2 ahead of the source and one d/2 toward -right; with d = 5 both sit 2.5
            // away on perpendicular axes.
            return new Vector3[] {
                sourcePosition + forward * (distance / 2),
                sourcePosition - right * (distance / 2)
			};
		}
        else if (amount == 3)
        {  
			// Index 1 is the -right slot and index 2 the +right slot in the array returned below.
			if (!frontDirection)
			{
				additionalRotation[1] = new Vector3(0, -90f, 0f);
				additionalRotation[2] = new Vector3(0, 90f, 0f);
			}

			// Three units form a T shape: front, -right and +right, each d/2 from the source.
			return new Vector3[]{
                sourcePosition + forward * (distance / 2),
                sourcePosition - right * (distance / 2),
                sourcePosition + right * (distance / 2)
            };
        }
        else if (amount == 4)
        {  
			// Offsets follow the slot order below: front, -right, +right, back.
			if (!frontDirection)
			{
				additionalRotation[1] = new Vector3(0, -90f, 0f);
				additionalRotation[2] = new Vector3(0, 90f, 0f);
				additionalRotation[3] = new Vector3(0, 180f, 0f);
			}

            // Four units form a plus sign around the empty source point, each d/2 out along one
            // axis; with distance 2, opposite slots end up 5 apart.
            return new Vector3[] {
                sourcePosition + forward * (distance / 2f),
                sourcePosition - right * (distance / 2f),
                sourcePosition + right * (distance / 2f),
                sourcePosition - forward * (distance / 2f)
            };
        }
        else if (amount == 5)
        {   
			// From five units on, indices 0 and 1 are the front row and need no offset; index 2 is
			// on the -right column, 3 on the +right column and 4 in the back row.
			if (!frontDirection)
			{
				additionalRotation[2] = new Vector3(0, -90f, 0f);
				additionalRotation[3] = new Vector3(0, 90f, 0f);
				additionalRotation[4] = new Vector3(0, 180f, 0f);
			}
            // In units of d as (right, forward), the slots are (-0.5, 1.5), (0.5, 1.5), (-1.5,
            // 0.5), (1.5, 0.5) and (-0.5, -1.5): edge cells of a 4-by-4 grid centred on the
            // source, filled front first.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 1.5f)
			};
        }
        else if (amount == 6)
        {
			// Index 5 joins the back row, so it also gets 180.
			if (!frontDirection)
			{
				additionalRotation[2] = new Vector3(0, -90f, 0f);
				additionalRotation[3] = new Vector3(0, 90f, 0f);
				additionalRotation[4] = new Vector3(0, 180f, 0f);
				additionalRotation[5] = new Vector3(0, 180f, 0f);
			}
            // Adds (0.5, -1.5) to the five-unit layout, which completes the back row of the 4-by-4
            // ring.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 1.5f),
                sourcePosition + right * (distance / 2f) - forward * (distance * 1.5f)
            };
        }
        else if (amount == 7)
        {  
			// Index 6 sits on the -right column at (-1.5, -0.5), hence -90.
			if (!frontDirection)
			{
				additionalRotation[2] = new Vector3(0, -90f, 0f);
				additionalRotation[3] = new Vector3(0, 90f, 0f);
				additionalRotation[4] = new Vector3(0, 180f, 0f);
				additionalRotation[5] = new Vector3(0, 180f, 0f);
				additionalRotation[6] = new Vector3(0, -90f, 0f);
			}
            // Adds the lower -right column slot; the +right column still has only its front cell.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 1.5f),
                sourcePosition + right * (distance / 2f) - forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) - forward * (distance / 2f)
            };
        }
        else if (amount == 8)
        {   
			// Index 7 is the lower +right column slot, giving 90; together these make the full
			// 4-by-4 ring with two slots per side.
			if (!frontDirection)
			{
				additionalRotation[2] = new Vector3(0, -90f, 0f);
				additionalRotation[3] = new Vector3(0, 90f, 0f);
				additionalRotation[4] = new Vector3(0, 180f, 0f);
				additionalRotation[5] = new Vector3(0, 180f, 0f);
				additionalRotation[6] = new Vector3(0, -90f, 0f);
				additionalRotation[7] = new Vector3(0, 90f, 0f);
			}
            // Complete 8-slot ring: front row at forward 1.5d, side columns at right ±1.5d with
            // forward ±0.5d, back row at forward -1.5d. Corners such as (1.5, 1.5) stay empty.
            // With distance 2, d = 5, so slot 0 lies at right -2.5, forward 7.5 from the source.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance / 2f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 1.5f),
                sourcePosition + right * (distance / 2f) - forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) - forward * (distance / 2f),
                sourcePosition + right * (distance * 1.5f) - forward * (distance / 2f)
            };
        }
        else if (amount == 9)
        {
			// The grid grows to 5 by 5, so the front row has three slots (indices 0 to 2), and the
			// side columns start at index 3, alternating -90 and 90.
			if (!frontDirection)
			{
				additionalRotation[3] = new Vector3(0, -90f, 0f);
				additionalRotation[4] = new Vector3(0, 90f, 0f);
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, 180f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
			}

            // Coordinates here are whole multiples of d between -2 and 2: front row at forward 2d
            // with right 0 and ±d, side columns at right ±2d with forward ±d, back row at forward
            // -2d. The centres of the back row and of both side columns are added as the count
            // rises to 10, 11 and 12.
            return new Vector3[] {
                sourcePosition + forward * (distance * 2f),
                sourcePosition - right * distance + forward * (distance * 2f), 
                sourcePosition + right * distance + forward * (distance * 2f),
                sourcePosition - right * (distance * 2f) + forward * distance,
                sourcePosition + right * (distance * 2f) + forward * distance,
                sourcePosition - right * (distance * 2f) - forward * distance,
                sourcePosition + right * (distance * 2f) - forward * distance,
                sourcePosition - right * distance - forward * (distance * 2f),
                sourcePosition + right * distance - forward * (distance * 2f)
            };
        }
        else if (amount == 10)
        {
			// Index 9 is the centre of the back row, so it also turns 180.
			if (!frontDirection)
			{
				additionalRotation[3] = new Vector3(0, -90f, 0f);
				additionalRotation[4] = new Vector3(0, 90f, 0f);
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, 180f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
				additionalRotation[9] = new Vector3(0, 180f, 0f);
			}
            // Adds (0, -2) in units of d, which fills the back row.
            return new Vector3[] {
                sourcePosition + forward * (distance * 2f),
                sourcePosition - right * distance + forward * (distance * 2f),
                sourcePosition + right * distance + forward * (distance * 2f),
                sourcePosition - right * (distance * 2f) + forward * distance,
                sourcePosition + right * (distance * 2f) + forward * distance,
                sourcePosition - right * (distance * 2f) - forward * distance,
                sourcePosition + right * (distance * 2f) - forward * distance,
                sourcePosition - right * distance - forward * (distance * 2f),
                sourcePosition + right * distance - forward * (distance * 2f),
                sourcePosition - forward * (distance * 2f)
            };
        }
        else if (amount == 11)
        {
			// Index 10 is the centre of the -right column.
			if (!frontDirection)
			{
				additionalRotation[3] = new Vector3(0, -90f, 0f);
				additionalRotation[4] = new Vector3(0, 90f, 0f);
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, 180f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
				additionalRotation[9] = new Vector3(0, 180f, 0f);
				additionalRotation[10] = new Vector3(0, -90f, 0f);
			}
            // Adds (-2, 0), the -right column's centre; the +right column's centre is still empty.
            return new Vector3[] {
                sourcePosition + forward * (distance * 2f),
                sourcePosition - right * distance + forward * (distance * 2f),
                sourcePosition + right * distance + forward * (distance * 2f),
                sourcePosition - right * (distance * 2f) + forward * distance,
                sourcePosition + right * (distance * 2f) + forward * distance,
                sourcePosition - right * (distance * 2f) - forward * distance,
                sourcePosition + right * (distance * 2f) - forward * distance,
                sourcePosition - right * distance - forward * (distance * 2f),
                sourcePosition + right * distance - forward * (distance * 2f),
                sourcePosition - forward * (distance * 2f),
                sourcePosition - right * (distance * 2f)
            };
        }
        else if (amount == 12)
        {
			// Index 11 is the centre of the +right column, which completes a 12-slot ring with
			// three slots per side.
			if (!frontDirection)
			{
				additionalRotation[3] = new Vector3(0, -90f, 0f);
				additionalRotation[4] = new Vector3(0, 90f, 0f);
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, 180f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
				additionalRotation[9] = new Vector3(0, 180f, 0f);
				additionalRotation[10] = new Vector3(0, -90f, 0f);
				additionalRotation[11] = new Vector3(0, 90f, 0f);
			}

            // Full 5-by-5 ring without corners. With distance 2, d = 5, so the front row lies 10
            // ahead of the source and the side columns 10 to each side.
            return new Vector3[] {
                sourcePosition + forward * (distance * 2f),
                sourcePosition - right * distance + forward * (distance * 2f),
                sourcePosition + right * distance + forward * (distance * 2f),
                sourcePosition - right * (distance * 2f) + forward * distance,
                sourcePosition + right * (distance * 2f) + forward * distance,
                sourcePosition - right * (distance * 2f) - forward * distance,
                sourcePosition + right * (distance * 2f) - forward * distance,
                sourcePosition - right * distance - forward * (distance * 2f),
                sourcePosition + right * distance - forward * (distance * 2f),
                sourcePosition - forward * (distance * 2f),
                sourcePosition - right * (distance * 2f),
                sourcePosition + right * (distance * 2f)
            };
        }
        else if (amount == 13)
        {
			// The grid grows to 6 by 6 with half-step coordinates. Four front-row slots (indices 0
			// to 3) need no offset, indices 4 to 7 are side slots alternating -right and +right, 8
			// to 11 form the back row, and 12 is the next -right column cell.
			if (!frontDirection)
			{
				additionalRotation[4] = new Vector3(0, -90f, 0f);
				additionalRotation[5] = new Vector3(0, 90f, 0f);
				additionalRotation[6] = new Vector3(0, -90f, 0f);
				additionalRotation[7] = new Vector3(0, 90f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
				additionalRotation[9] = new Vector3(0, 180f, 0f);
				additionalRotation[10] = new Vector3(0, 180f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, -90f, 0f);
			}
            // In units of d: front row at forward 2.5 with right ±0.5 and ±1.5, side columns at
            // right ±2.5 with forward ±1.5, back row at forward -2.5, then (-2.5, 0.5). The
            // remaining inner side cells are added by the 14, 15 and 16 layouts.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance / 2f)
            };
        }
        else if (amount == 14)
        {  
			// Index 13 is the +right column's cell at forward 0.5d.
			if (!frontDirection)
			{
				additionalRotation[4] = new Vector3(0, -90f, 0f);
				additionalRotation[5] = new Vector3(0, 90f, 0f);
				additionalRotation[6] = new Vector3(0, -90f, 0f);
				additionalRotation[7] = new Vector3(0, 90f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
				additionalRotation[9] = new Vector3(0, 180f, 0f);
				additionalRotation[10] = new Vector3(0, 180f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, -90f, 0f);
				additionalRotation[13] = new Vector3(0, 90f, 0f);
			}
            // Adds (2.5, 0.5), mirroring slot 12 on the opposite side.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance / 2f),
                sourcePosition + right * (distance * 2.5f) + forward * (distance / 2f)
            };
        }
        else if (amount == 15)
        {  
			// Index 14 is the -right column's cell at forward -0.5d.
			if (!frontDirection)
			{
				additionalRotation[4] = new Vector3(0, -90f, 0f);
				additionalRotation[5] = new Vector3(0, 90f, 0f);
				additionalRotation[6] = new Vector3(0, -90f, 0f);
				additionalRotation[7] = new Vector3(0, 90f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
				additionalRotation[9] = new Vector3(0, 180f, 0f);
				additionalRotation[10] = new Vector3(0, 180f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, -90f, 0f);
				additionalRotation[13] = new Vector3(0, 90f, 0f);
				additionalRotation[14] = new Vector3(0, -90f, 0f);
			}
            // Adds (-2.5, -0.5); only the +right column's cell at forward -0.5d is still missing.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance / 2f),
                sourcePosition + right * (distance * 2.5f) + forward * (distance / 2f),
                sourcePosition - right * (distance * 2.5f) - forward * (distance / 2f)
            };
        }
        else if (amount == 16)
        {
			// Index 15 completes the +right column, so every side holds four slots.
			if (!frontDirection)
			{
				additionalRotation[4] = new Vector3(0, -90f, 0f);
				additionalRotation[5] = new Vector3(0, 90f, 0f);
				additionalRotation[6] = new Vector3(0, -90f, 0f);
				additionalRotation[7] = new Vector3(0, 90f, 0f);
				additionalRotation[8] = new Vector3(0, 180f, 0f);
				additionalRotation[9] = new Vector3(0, 180f, 0f);
				additionalRotation[10] = new Vector3(0, 180f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, -90f, 0f);
				additionalRotation[13] = new Vector3(0, 90f, 0f);
				additionalRotation[14] = new Vector3(0, -90f, 0f);
				additionalRotation[15] = new Vector3(0, 90f, 0f);
			}

            // Full 6-by-6 ring of 16 slots. With distance 2, d = 5, the front row sits 12.5 ahead,
            // and its outer slots sit 7.5 to each side.
            return new Vector3[] {
                sourcePosition - right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) + forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) + forward * (distance * 1.5f),
                sourcePosition - right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition + right * (distance * 2.5f) - forward * (distance * 1.5f),
                sourcePosition - right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance * 1.5f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition + right * (distance / 2f) - forward * (distance * 2.5f),
                sourcePosition - right * (distance * 2.5f) + forward * (distance / 2f),
                sourcePosition + right * (distance * 2.5f) + forward * (distance / 2f),
                sourcePosition - right * (distance * 2.5f) - forward * (distance / 2f),
                sourcePosition + right * (distance * 2.5f) - forward * (distance / 2f)
            };
        }
        else if (amount == 17)
        {
			// The grid grows to 7 by 7, so the front row has five slots (indices 0 to 4). Indices
			// 5 to 10 are side-column slots alternating -right and +right, 11 to 15 form the back
			// row, and 16 is a further -right column slot.
			if (!frontDirection)
			{
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, -90f, 0f);
				additionalRotation[8] = new Vector3(0, 90f, 0f);
				additionalRotation[9] = new Vector3(0, -90f, 0f);
				additionalRotation[10] = new Vector3(0, 90f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, 180f, 0f);
				additionalRotation[13] = new Vector3(0, 180f, 0f);
				additionalRotation[14] = new Vector3(0, 180f, 0f);
				additionalRotation[15] = new Vector3(0, 180f, 0f);
				additionalRotation[16] = new Vector3(0, -90f, 0f);
			}
            // Coordinates are whole multiples of d between -3 and 3: front row at forward 3d with
            // right 0, ±d and ±2d, side columns at right ±3d, and back row at forward -3d with the
            // same spread. Corners at (±3, ±3) stay empty.
            return new Vector3[] {
                sourcePosition + forward * (distance * 3f),
                sourcePosition - right * distance + forward * (distance * 3f),
                sourcePosition + right * distance + forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition - right * (distance * 3f) - forward * distance,
                sourcePosition + right * (distance * 3f),
                sourcePosition - right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition - forward * (distance * 3f),
                sourcePosition - right * distance - forward * (distance * 3f),
                sourcePosition + right * distance - forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * distance,
            };
        }
        else if (amount == 18)
        {  
			// Index 17 is on the +right column, mirroring index 16 at forward d.
			if (!frontDirection)
			{
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, -90f, 0f);
				additionalRotation[8] = new Vector3(0, 90f, 0f);
				additionalRotation[9] = new Vector3(0, -90f, 0f);
				additionalRotation[10] = new Vector3(0, 90f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, 180f, 0f);
				additionalRotation[13] = new Vector3(0, 180f, 0f);
				additionalRotation[14] = new Vector3(0, 180f, 0f);
				additionalRotation[15] = new Vector3(0, 180f, 0f);
				additionalRotation[16] = new Vector3(0, -90f, 0f);
				additionalRotation[17] = new Vector3(0, 90f, 0f);
			}

            // In units of d, each side column holds slots at forward 2, 1, -1 and -2, leaving only
            // the two column centres at forward 0 empty.
            return new Vector3[] {
                sourcePosition + forward * (distance * 3f),
                sourcePosition - right * (distance * 1f) + forward * (distance * 3f),
                sourcePosition + right * distance + forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition - right * (distance * 3f) - forward * (distance * 1f),
                sourcePosition + right * (distance * 3f) - forward * (distance * 1f),
                sourcePosition - right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition - forward * (distance * 3f),
                sourcePosition - right * distance - forward * (distance * 3f),
                sourcePosition + right * distance - forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * (distance * 1f),
                sourcePosition + right * (distance * 3f) + forward * (distance * 1f),
            };
        }
        else if (amount == 19)
        {  
			// Index 18 is another -right column slot.
			if (!frontDirection)
			{
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, -90f, 0f);
				additionalRotation[8] = new Vector3(0, 90f, 0f);
				additionalRotation[9] = new Vector3(0, -90f, 0f);
				additionalRotation[10] = new Vector3(0, 90f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, 180f, 0f);
				additionalRotation[13] = new Vector3(0, 180f, 0f);
				additionalRotation[14] = new Vector3(0, 180f, 0f);
				additionalRotation[15] = new Vector3(0, 180f, 0f);
				additionalRotation[16] = new Vector3(0, -90f, 0f);
				additionalRotation[17] = new Vector3(0, 90f, 0f);
				additionalRotation[18] = new Vector3(0, -90f, 0f);
			}
			// Compared with the 18-unit layout, index 7 moves to the -right column's centre (-3,
			// 0) and index 18 takes (-3, -1), so the -right column is complete.
			return new Vector3[] {
                sourcePosition + forward * (distance * 3f),
                sourcePosition - right * (distance * 1f) + forward * (distance * 3f),
                sourcePosition + right * distance + forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition - right * (distance * 3f),
                sourcePosition + right * (distance * 3f) - forward * distance,
                sourcePosition - right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition - forward * (distance * 3f),
                sourcePosition - right * distance - forward * (distance * 3f),
                sourcePosition + right * distance - forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * (distance * 1f),
                sourcePosition + right * (distance * 3f) + forward * (distance * 1f),
                sourcePosition - right * (distance * 3f) - forward * distance,
            };
        }
        else if (amount == 20)
        {   
			// Index 19 is the last +right column slot, which gives a full ring of 20 with five
			// slots per side.
			if (!frontDirection)
			{
				additionalRotation[5] = new Vector3(0, -90f, 0f);
				additionalRotation[6] = new Vector3(0, 90f, 0f);
				additionalRotation[7] = new Vector3(0, -90f, 0f);
				additionalRotation[8] = new Vector3(0, 90f, 0f);
				additionalRotation[9] = new Vector3(0, -90f, 0f);
				additionalRotation[10] = new Vector3(0, 90f, 0f);
				additionalRotation[11] = new Vector3(0, 180f, 0f);
				additionalRotation[12] = new Vector3(0, 180f, 0f);
				additionalRotation[13] = new Vector3(0, 180f, 0f);
				additionalRotation[14] = new Vector3(0, 180f, 0f);
				additionalRotation[15] = new Vector3(0, 180f, 0f);
				additionalRotation[16] = new Vector3(0, -90f, 0f);
				additionalRotation[17] = new Vector3(0, 90f, 0f);
				additionalRotation[18] = new Vector3(0, -90f, 0f);
				additionalRotation[19] = new Vector3(0, 90f, 0f);
			}

            // Full 7-by-7 ring; both column centres now sit at indices 7 and 8. With distance 2, d
            // = 5, the front row lies 15 ahead and spans 10 to either side.
            return new Vector3[] {
                sourcePosition + forward * (distance * 3f),
                sourcePosition - right * (distance * 1f) + forward * (distance * 3f),
                sourcePosition + right * (distance * 1f) + forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) + forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) + forward * (distance * 2f),
                sourcePosition - right * (distance * 3f),
                sourcePosition + right * (distance * 3f),
                sourcePosition - right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition + right * (distance * 3f) - forward * (distance * 2f),
                sourcePosition - forward * (distance * 3f),
                sourcePosition - right * (distance * 1f) - forward * (distance * 3f),
                sourcePosition + right * (distance * 1f) - forward * (distance * 3f),
                sourcePosition - right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition + right * (distance * 2f) - forward * (distance * 3f),
                sourcePosition - right * (distance * 3f) + forward * (distance * 1f),
                sourcePosition + right * (distance * 3f) + forward * (distance * 1f),
                sourcePosition - right * (distance * 3f) - forward * (distance * 1f),
                sourcePosition + right * (distance * 3f) - forward * (distance * 1f),
            };
        }

        // Reached only for one unit, zero units (an empty array) or more than 20 units. In the
        // last case every position is Vector3.zero rather than the source point, and every yaw
        // offset stays zero.
        return positions;
	}
}
