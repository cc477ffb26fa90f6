/*
 * Stuns AIs near an exploding grenade: on the Grenade's explode event it finds movement colliders
 * within a fixed radius and sets each AI's DeactivatedTimer to a random 4 to 6.1 seconds.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Grenade))]
public class Flashbang : MonoBehaviour
{
	private void Awake()
	{
		base.gameObject.GetComponent<Grenade>().onExplode += delegate()
		{
			Collider[] array = Physics.OverlapSphere(base.gameObject.transform.position, 14.583334f, LayerMask.GetMask(new string[]
			{
				"Character_MovementCollider"
			}));
			AI ai = null;
			for (int i = 0; i < array.Length; i++)
			{
				ai = array[i].GetComponent<AI>();
				if (ai != null)
				{
					ai.DeactivatedTimer = UnityEngine.Random.Range(4f, 6.1f);
					ai = null;
				}
			}
		};
	}
}
