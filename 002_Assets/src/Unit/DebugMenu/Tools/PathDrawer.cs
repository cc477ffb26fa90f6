/*
 * Switches unit path drawing through LandMovementAgent's static drawPath flag and clears that flag
 * on reset.
 */
using UnityEngine;

public class PathDrawer : DebugToolBehaviour
{
	public static PathDrawer Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	public override void Activate(bool on)
	{
		LandMovementAgent.drawPath = on;
	}

	public override void ResetTool()
	{
		LandMovementAgent.drawPath = false;
	}
}
