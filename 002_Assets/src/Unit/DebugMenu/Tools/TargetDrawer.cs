/*
 * Each frame while active, draws for every AI a yellow arrow from the unit to its target object or
 * target point. A green tick marks the attack distance along that line, and both are raised by the
 * unit's height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TargetDrawer : DebugToolBehaviour
{
	public static TargetDrawer Instance { get; private set; }
	bool active = false;

	void Awake()
	{
		Instance = this;
	}



	private void Update()
	{
		if (!active)
		{
			return;
		}

		var rotLeft = Quaternion.Euler(0, 90, 0);
		var rotRight = Quaternion.Euler(0, -90f, 0);

		foreach (AI ai in AI.Instances)
		{
			// An AI with neither a target object nor a target position gets no arrow.
			if (ai.Target == null && ai.TargetPos == Vector3.zero)
			{
				LR.DrawLine(Color.white, 0.0f, new List<Vector3>());
				LR.DrawLine(Color.white, 0.0f, new List<Vector3>());
				continue;
			}

			Vector3 start = ai.transform.position + Vector3.up * ai.UnitHeight;
			Vector3 end = (ai.Target != null ? ai.Target.transform.position : ai.TargetPos) + Vector3.up * ai.UnitHeight;

			Vector3 dir = end - start;

			float dist = dir.magnitude;

			dir.Normalize();

			// Arrowhead points sit 0.3 units back from the end and 0.3 units to each side, with
			// dir turned ±90° about Y. For a distance of 10, the base is at 9.7.
			Vector3 a = start + dir * (dist - 0.3f) + rotLeft * (dir * 0.3f);
			Vector3 b = start + dir * (dist - 0.3f) + rotRight * (dir * 0.3f);

			LR.DrawLine(Color.yellow, 0.025f, start, end, a, end, b);

			// Clamped so the tick never passes the target: an attackDistance of 15 at a distance
			// of 10 puts it at 10.
			float attackDist = Mathf.Min(ai.attackDistance, dist);

			Vector3 c = start + dir * attackDist + rotLeft * (dir * 0.3f);
			Vector3 d = start + dir * attackDist + rotRight * (dir * 0.3f);

			LR.DrawLine(Color.green, 0.025f, c, d);
		}
	}

	public override void Activate(bool on)
	{
		active = on;
	}

	public override void ResetTool()
	{
		active = false;
	}
}
