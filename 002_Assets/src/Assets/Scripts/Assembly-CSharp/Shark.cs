/*
 * Moves a shark between random points on the generated terrain where the height is below -5,
 * keeping it 2 units above the ground and facing its heading at speed units per second. A zero
 * target means none is set, so Update keeps drawing points until one qualifies. A new point is
 * drawn once the shark is within 5 units of its target.
 */
using System;
using UnityEngine;

public class Shark : MonoBehaviour
{
	private void Start()
	{
		this.an = base.gameObject.GetComponent<Animator>();
		this.t = base.gameObject.transform;
		// For example, a terrain size value of 5 gives (5 - 1) * 3 = 12, so targets fall in 0–12
		// on x and z.
		this.size = ((int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize - 1) * 3;
	}

	private void Update()
	{
		if (!Mathp.CompareVector3(this.target, Shark.zero))
		{
			this.sourcePos = this.t.position;
			this.direction = this.target - this.sourcePos;
			this.t.position += this.direction.normalized * Time.deltaTime * this.speed;
			if (this.direction != Shark.zero)
			{
				base.gameObject.transform.rotation = Quaternion.LookRotation(this.direction);
			}
			if (Vector3.Distance(this.sourcePos, this.target) < 5f)
			{
				this.UpdateTarget();
			}
		}
		else
		{
			this.UpdateTarget();
		}
	}

	private void UpdateTarget()
	{
		this.target = new Vector3(UnityEngine.Random.Range(0f, (float)this.size), 0f, UnityEngine.Random.Range(0f, (float)this.size));
		float height = RandomEnvironmentGenerator.CurrentHeightmap.GetHeight(this.target.x, this.target.z);
		if (height < -5f)
		{
			this.target.y = height + 2f;
		}
		else
		{
			this.target = Shark.zero;
		}
	}

	public float speed = 5f;

	private Animator an;

	private Transform t;

	private Vector3 target;

	private Vector3 direction;

	private Vector3 sourcePos;

	private int size;

	private static Vector3 zero = Vector3.zero;
}
