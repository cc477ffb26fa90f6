/*
 * Answers target queries on an AI subclass, preferring an assigned target object over the stored
 * targetPos and flooring the target height at 1; enabling it sets passiveMode.
 */
using System.Linq;
using MELDEVEX.BinConversion;
using Steamworks;
using ModelShark;
using UnityEngine;
using UnityEngine.UI;

public class PositionThreadSync : AI
{
	public bool HasTarget
	{
		get
		{
			return target != null || MoveToPos;
		}
	}
	public Vector3 TP
	{
		get
		{
			if (target != null)
				return target.transform.position;
			else
				return targetPos;
		}
	}
	public float CurrentTargetHeight
	{
		get
		{
			return Mathp.Max(1.0f, CurrentTargetData.targetHeight);
		}
	}

	void OnEnable()
	{
		passiveMode = true;
	}
}
