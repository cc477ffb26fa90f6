/*
 * Runs a King of the Hill match: while a team owns the flag its own clock counts down from the
 * shared starting time, and units are sent to points around the flag. Update does nothing until
 * the module is initialised and the battle has started, then shows or hides the capture panel for
 * a player and calls the base module.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Analytics;


public class KingOfTheHillModule : GamemodeModule
{
	private float timePerTeam;

	private float redTimeLeft;

	private float blueTimeLeft;

	private Flag flag;

	public float TimePerTeam
    {
		get
        {
			return timePerTeam;
        }
    }

	public float RedTimeLeft
	{
		get
		{
			return redTimeLeft;
		}
	}

	public float BlueTimeLeft
	{
		get
		{
			return blueTimeLeft;
		}
	}

	public KingOfTheHillModule(List<Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>> units, float respawnTime, Vector3[] redSpawnPoints, Vector3[] blueSpawnPoints, List<GameObject> blueSpawnFlags, List<GameObject> redSpawnFlags, float timePerTeam, Flag flag) : base(units, respawnTime, redSpawnPoints, blueSpawnPoints, blueSpawnFlags, redSpawnFlags)
	{
		// Both teams start with the full time.
		this.timePerTeam = timePerTeam; redTimeLeft = timePerTeam; blueTimeLeft = timePerTeam;

		this.flag = flag;
	}

	public override void Update()
	{
		if (!init)
			return;

		if (!CustomBattleRuntime.BattleStarted)
			return;

		switch (flag.owner)
        {
			case Unit.UnitType.Blue:
				blueTimeLeft -= Time.deltaTime;
			break;

			case Unit.UnitType.Red:
				redTimeLeft -= Time.deltaTime;
			break;

			case Unit.UnitType.None:
			break;

			default: Debug.Log("Switch label missing!"); break;
        }

		if (hasPlayer)
		{
			if (flag.playerInRange)
				HUD.Instance.ShowCapturePanel(flag);
			else
				HUD.Instance.HideCapturePanel();
		}

		// Sits after the early returns, so the base update is skipped too until the battle starts.
		base.Update();
	}

	protected override void PlaceUnit(Unit u)
	{
        PlaceUnitAtSpawnPoint(u);
	}

	public override Vector3 GetTargetPoint(Unit.UnitType type, int unitIndex, Vector3 unitPos)
	{
		// Spreads units over the flag's points by index, e.g. unit 6 with 4 points goes to point
		// 2.
		return flag.spawnPoints[unitIndex % flag.spawnPoints.Length];
	}
}
