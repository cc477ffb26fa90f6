using UnityEngine;

// A capture flag of Conquest and King of the Hill. The side with more living units in range moves captureState
// towards itself (1 blue, -1 red) and owns the flag once it is full; the owner loses it when the state passes zero.
public class Flag : MonoBehaviour
{
	public Unit.UnitType owner = Unit.UnitType.None;

	[HideInInspector]
	public float captureState;

	[HideInInspector]
	public bool playerInRange;

	// Points around the flag the units of the game modes walk to
	[HideInInspector]
	public Vector3[] spawnPoints;

	public float radius = 15f;

	// Seconds one unit needs to take a neutral flag (up to three units capture faster)
	public float captureTime = 10f;

	public Renderer flagRenderer;

	public Material blueMaterial;

	public Material redMaterial;

	public Material noneMaterial;

	private void Start()
	{
		spawnPoints = new Vector3[] { transform.position };
		if (GameManager.IsCustomBattleRuntime)
		{
			if (CustomTerrain.Instance != null)
				spawnPoints = CustomTerrain.Instance.GenerateSpawnPointsAroundPoint(transform.position, radius, 48);
			SetMaterial(owner);
		}
	}

	private void Update()
	{
		if (!GameManager.IsCustomBattleRuntime || !CustomBattleRuntime.BattleStarted)
			return;

		int blue = 0, red = 0;
		bool player = false;
		float sqrRadius = radius * radius;
		for (int i = 0; i < HealthComponent.components.Count; i++)
		{
			HealthComponent hc = HealthComponent.components[i];
			if (hc == null || hc.Health <= 0f || (hc.transform.position - transform.position).sqrMagnitude > sqrRadius)
				continue;
			if (hc.Type == Unit.UnitType.Blue)
				blue++;
			else if (hc.Type == Unit.UnitType.Red)
				red++;
			else
				continue;
			player |= hc.isPlayer;
		}
		playerInRange = player;

		captureState = Mathf.Clamp(captureState + Mathf.Clamp(blue - red, -3, 3) * Time.deltaTime / captureTime, -1f, 1f);

		Unit.UnitType oldOwner = owner;
		if (captureState >= 1f)
			owner = Unit.UnitType.Blue;
		else if (captureState <= -1f)
			owner = Unit.UnitType.Red;
		else if ((owner == Unit.UnitType.Blue && captureState <= 0f) || (owner == Unit.UnitType.Red && captureState >= 0f))
			owner = Unit.UnitType.None;
		if (owner != oldOwner)
			SetMaterial(owner);
	}

	public Material GetMaterial(Unit.UnitType type)
	{
		if (type == Unit.UnitType.Blue)
			return blueMaterial;
		if (type == Unit.UnitType.Red)
			return redMaterial;
		return noneMaterial;
	}

	public void SetMaterial(Unit.UnitType type)
	{
		if (flagRenderer != null)
			flagRenderer.sharedMaterial = GetMaterial(type);
	}
}
