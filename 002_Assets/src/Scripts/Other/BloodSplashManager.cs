using UnityEngine;

// Shows the blood splashes of hits from a ring of reused blood effects
public static class BloodSplashManager
{
	private const int splashAmount = 32;

	private static GameObject[] splashes = new GameObject[splashAmount];

	private static int index;

	public static void ShowBloodSplash(Vector3 position, Vector3 direction, Unit.UnitType type)
	{
		GameObject splash = splashes[index];
		if (splash == null)
			splash = splashes[index] = BloodManager.CreateBlood(type);
		else
			BloodManager.SetColor(splash, type);
		index = (index + 1) % splashAmount;

		splash.transform.position = position;
		if (direction != Vector3.zero)
			splash.transform.rotation = Quaternion.LookRotation(direction);
		ParticleSystem particles = splash.GetComponent<ParticleSystem>();
		if (particles != null)
			particles.Play();
	}

	// The splashes went with the old scene: build new ones when needed
	public static void SceneChanged()
	{
		splashes = new GameObject[splashAmount];
		index = 0;
	}
}
