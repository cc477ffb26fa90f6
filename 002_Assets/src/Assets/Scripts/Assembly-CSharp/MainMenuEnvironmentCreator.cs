/*
 * Start draws every choice from one new System.Random. Terrain height, terrain type, water and fog
 * are each picked evenly from their enum values, and weather comes one time in four. It also draws
 * a value between 0.3 and 0.7 and a terrain seed; size and clouds stay fixed.
 */
using System;
using UnityEngine;

//Generates a random environment as the main menu's background; its fog and weather are kept to set the lighting up again
public class MainMenuEnvironmentCreator : MonoBehaviour
{
	public static MainMenuEnvironmentCreator Instance { get; private set; }

	public FogAmount fogAmount;

	public bool weather;

	private void Awake()
	{
		MainMenuEnvironmentCreator.Instance = this;
	}

	private void Start()
	{
		System.Random random = new System.Random();
		this.fogAmount = MainMenuEnvironmentCreator.Pick<FogAmount>(random);
		this.weather = random.Next(4) == 0;
		RandomEnvironmentGenerator.Instance.GenerateTerrain(new TerrainGenerationData(MainMenuEnvironmentCreator.Pick<TerrainHeightType>(random), MainMenuEnvironmentCreator.Pick<TerrainType>(random), TerrainSize.Default, CloudAmount.Middle, MainMenuEnvironmentCreator.Pick<WaterAmount>(random), this.fogAmount, true, true, true, this.weather, 0.3f + (float)random.NextDouble() * 0.4f, random.Next(-100000, 100000)), false);
	}

	private static T Pick<T>(System.Random random)
	{
		Array values = Enum.GetValues(typeof(T));
		// Next(n) gives 0 to n-1, so each declared value is equally likely.
		return (T)values.GetValue(random.Next(values.Length));
	}
}
