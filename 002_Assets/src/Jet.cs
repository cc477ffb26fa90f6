/*
 * Flies a jet from a fixed height across the map past a target and releases bombs as it passes
 * randomly placed drop points near that target. Init sets the start position, flight end and drop
 * points and schedules destruction after 25 seconds; Update then moves the jet and spawns each
 * bomb once.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Jet : MonoBehaviour
{
	public GameObject bombPrefab;

	public Vector2 bombAmountRange;

	public float speed;

	public Transform bombSpawnPoint;

	private Vector3 targetPos;

	private Vector3 endPosition;

	private Vector3 currentPos;

	public void Init(Vector3 targetPos)
    {
		this.targetPos = targetPos;

		gameObject.transform.position = new Vector3(-500, 150, UnityEngine.Random.Range( -250f, 550f) );

		// Only the local copy is raised to flight height, so drop points sit at 150 and can come
		// within the 3-unit release range.
		targetPos.y = 150;

		// Scales the start-to-target vector a hundredfold, so the jet keeps flying well past the
		// target.
		endPosition = gameObject.transform.position + (targetPos - gameObject.transform.position) * 100.0f;

		Vector3 dir = (targetPos - gameObject.transform.position).normalized;

		//calculate drop points
		{
			// Integer Random.Range excludes the maximum, so the count runs from x to y - 1.
			int bombAmount = UnityEngine.Random.Range( (int) bombAmountRange.x, (int) bombAmountRange.y);

			for( int i = 0; i < bombAmount; i++)
            {
				dropPoints.Add(new Tuple<Vector3, bool>( targetPos + (dir * UnityEngine.Random.Range( -20f, 20f)), false) );
            }
		}

		Destroy(gameObject, 25);
	}


	private List<Tuple<Vector3, bool>> dropPoints = new List<Tuple<Vector3, bool>>();

	void Update()
    {
		gameObject.transform.position = Vector3.MoveTowards(gameObject.transform.position, endPosition, Time.deltaTime * speed );

		gameObject.transform.LookAt(endPosition);

		// Applied after LookAt resets the rotation each frame, so the extra pitch never
		// accumulates.
		gameObject.transform.Rotate(-90, 0, 0);

		currentPos = gameObject.transform.position;

		for(int i = 0; i < dropPoints.Count; i++)
        {
			// item2 marks a point as used, so each drop point releases one bomb only.
			if (!dropPoints[i].item2 && Vector3.Distance(currentPos, dropPoints[i].item1) < 3)
			{
				dropPoints[i].item2 = true;

				//drop bomb here
				GameObject bomb = Instantiate(bombPrefab, bombSpawnPoint.TransformPoint(Mathp.zeroVector), Quaternion.Euler(90, 0, 0));

				Grenade nade = bomb.GetComponent<Grenade>();

				nade.deactivated = false;
			}
		}
	}
}
