/*
 * When active, reports each bullet impact to the debug output; non-player hits appear only in all
 * mode. ResetTool does nothing.
 */
using UnityEngine;

public class HitDetector : DebugToolBehaviour
{
	public static HitDetector Instance { get; private set; }

	bool active;
	bool all;

	void Awake()
	{
		Instance = this;
	}



	public override void Activate(bool on)
	{
		active = on;
	}

	public override void ResetTool()
	{
	}


	public void SetDetectionMode(bool all)
	{
		this.all = all;
	}

	public void BulletImpact(bool player, Transform target, float damage)
	{
		if (active == false || (player == false && all == false) || target == null)
		{
			return;
		}

		// A target named "Tank(Clone)" hit by the player for 12.7 damage prints "Player hit Tank
		// [12 dmg]", because the cast truncates.
		DebugConsole.Instance.AddTextToOutput((player ? "Player" : "Unit") + " hit " + target.name.Replace("(Clone)", "") + " [" + ((int)damage) + " dmg]");
	}
}
