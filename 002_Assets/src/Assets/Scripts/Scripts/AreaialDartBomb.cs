/*
 * A bomb that falls with physics once Drop is called. A quarter second later it breaks into its
 * dart projectiles, each armed with the bomb's damage, and then removes itself.
 */
using System;
using UnityEngine;

public class AreaialDartBomb : MonoBehaviour {
	public float damage;
	public Projectile[] darts;
	Rigidbody[] dartsRb;
	Transform[] dartsT;
	Rigidbody thisRb;
	void Awake () {
		thisRb = gameObject.GetComponent<Rigidbody>();

		dartsRb = new Rigidbody[darts.Length];
		dartsT = new Transform[darts.Length];
		// Darts start inert, and their bodies and transforms are cached for the release.
		for (int i = 0; i < darts.Length; i++) {
			darts[i].deactivated = true;
			darts[i].enabled = false;
			dartsRb[i] = darts[i].GetComponent<Rigidbody>();
			dartsT[i] = darts[i].transform;
		}
	}

	public void Drop (Vector3 planeDirection) {
		thisRb.isKinematic = false;
		thisRb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
		thisRb.useGravity = true;

		//Release darts body parts (so its fun)
		this.SuperInvoke(() => {
			for (int i = 0; i < darts.Length; i++) {
				dartsT[i].SetParent(null);
				dartsRb[i].isKinematic = false;
				dartsRb[i].collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				dartsRb[i].useGravity = true;
				darts[i].damage = damage;
				darts[i].deactivated = false;
				darts[i].enabled = true;
				dartsT[i].Rotate(-90f, 0f, 0f);
				// Example: random values 0.2 and 0.8 with plane direction (0,0,1) give (0,-1,0) +
				// (1,0,4) + (0,0,3) = (1,-1,7). The random spread adds 0 to 5 on x and z.
				dartsRb[i].velocity = Vector3.down + (new Vector3(UnityEngine.Random.value, 0f, UnityEngine.Random.value) * 0.5f) * 10f + planeDirection.normalized * 3f;
			}

			Destroy(gameObject);
		}, 0.25f);
	}
}
