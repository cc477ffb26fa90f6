/*
 * Breaks a training doll apart when its HealthComponent reports a kill: the combined mesh is
 * removed, each part drops as a loose rigidbody that despawns after a random time, and the doll
 * object is destroyed.
 */
using UnityEngine;
public class TrainingDoll : MonoBehaviour
{
	public GameObject combinedObject;
	public Rigidbody[] parts;

	void Awake()
	{
		HealthComponent.Kill kill = new HealthComponent.Kill(() => {

			Destroy(combinedObject);
			for (int i = 0; i < parts.Length; i++)
            {
				parts[i].isKinematic = false;
				parts[i].collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				parts[i].useGravity = true;
				// Detaching each part first keeps it alive when the doll object is destroyed
				// below.
				parts[i].transform.SetParent(null);
				Destroy(parts[i].gameObject, UnityEngine.Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
			}
			Destroy(this.gameObject);
		});
		// Awake needs a HealthComponent on this object.
		this.gameObject.GetComponent<HealthComponent>().onKill += kill;
	}
}
