using System.Collections.Generic;
using UnityEngine;

// Conquest: every respawn costs its side a ticket, a side without tickets loses (EndGamePanel); the units fight for the flags
public class ConquestModule : GamemodeModule
{
	// Off while the first units spawn, so that only respawns cost tickets
	public bool updateSpawnTickets = true;

	private int tickets;

	private int redTickets;

	private int blueTickets;

	private List<Flag> flags;

	private Vector3[] flagPositions;

	public int Tickets
	{
		get
		{
			return tickets;
		}
	}

	public int RedTickets
	{
		get
		{
			return redTickets;
		}
	}

	public int BlueTickets
	{
		get
		{
			return blueTickets;
		}
	}

	public ConquestModule(List<Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>> units, float respawnTime, Vector3[] redSpawnPoints, Vector3[] blueSpawnPoints, List<GameObject> blueSpawnFlags, List<GameObject> redSpawnFlags, int tickets, List<Flag> flags) : base(units, respawnTime, redSpawnPoints, blueSpawnPoints, blueSpawnFlags, redSpawnFlags)
	{
		this.tickets = tickets; redTickets = tickets; blueTickets = tickets;

		this.flags = flags;
		// Kept here because GetTargetPoint runs on the unit manager's worker thread
		flagPositions = new Vector3[flags.Count];
		for (int i = 0; i < flags.Count; i++)
			flagPositions[i] = flags[i].transform.position;
	}

	public override void Update()
	{
		if (!init)
			return;

		if (!CustomBattleRuntime.BattleStarted)
			return;

		if (hasPlayer)
		{
			Flag flag = null;
			for (int i = 0; i < flags.Count && flag == null; i++)
			{
				if (flags[i].playerInRange)
					flag = flags[i];
			}

			if (flag != null)
				HUD.Instance.ShowCapturePanel(flag);
			else
				HUD.Instance.HideCapturePanel();
		}

		base.Update();
	}

	protected override void PlaceUnit(Unit u)
	{
		if (updateSpawnTickets)
		{
			if (u.unitType == Unit.UnitType.Blue)
				blueTickets--;
			else if (u.unitType == Unit.UnitType.Red)
				redTickets--;
		}

		PlaceUnitAtSpawnPoint(u);
	}

	// The nearest flag not owned by the unit's side; once all are owned, the units spread over them to hold them
	public override Vector3 GetTargetPoint(Unit.UnitType type, int unitIndex, Vector3 unitPos)
	{
		if (flags.Count == 0)
			return unitPos;

		int target = unitIndex % flags.Count;
		float best = float.MaxValue;
		for (int i = 0; i < flags.Count; i++)
		{
			float dst = (flagPositions[i] - unitPos).sqrMagnitude;
			if (flags[i].owner != type && dst < best)
			{
				best = dst;
				target = i;
			}
		}

		Vector3[] points = flags[target].spawnPoints;
		return points != null && points.Length > 0 ? points[unitIndex % points.Length] : flagPositions[target];
	}
}
