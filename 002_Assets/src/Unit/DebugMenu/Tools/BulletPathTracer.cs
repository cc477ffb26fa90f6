/*
 * Draws each traced projectile's flight as a black LineRenderer polyline that grows by one point
 * per frame while the projectile lives and is destroyed four seconds after tracing began.
 * TraceBullet starts a trace, Update extends and expires traces, and DeleteBullet detaches the
 * projectile and adds its last position. Tracing requires active, and non-player shots also
 * require traceAll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BulletPathTracer : DebugToolBehaviour
{
	public static BulletPathTracer Instance { get; private set; }
	public bool TraceAll { get { return traceAll; } }

	bool active;
	bool traceAll;
	Material lineMaterial;

	/// <summary>
	/// Lifetime counted from the start of the trace, not from impact.
	/// </summary>
	const float despawnTime = 4f;

	[Serializable]
	class Trace
	{
		public Projectile projectile;
		public Transform transform;
		public float time;
		public LineRenderer lr;
		/// <summary>
		/// Kept equal to lr.positionCount so that a new point can be appended.
		/// </summary>
		public int positionCount;
	}
	List<Trace> traces = new List<Trace>();

	void Awake()
	{
		Instance = this;
		lineMaterial = new Material(Shader.Find("Sprites/Default"));
	}

	void Update()
	{
		// While inactive, traces neither age nor grow, so they stay until the tool is reactivated.
		if (!active)
		{
			return;
		}

		// Iterates backwards so that RemoveAt does not skip the next trace.
		for (int i = traces.Count - 1; i >= 0; i--)
		{
			traces[i].time -= Time.deltaTime;
			if (traces[i].time <= 0)
			{
				if (traces[i].lr != null)
				{
					Destroy(traces[i].lr.gameObject);
				}

				traces.RemoveAt(i);
			}
			else
			{
				// Once DeleteBullet has cleared the projectile, the line stays frozen until its
				// time runs out.
				if (traces[i].projectile == null)
				{
					// bullet was deleted but trace still there, skip
				}
				else
				{
					// still flying
					traces[i].positionCount++;
					traces[i].lr.positionCount = traces[i].positionCount;
					traces[i].lr.SetPosition(traces[i].positionCount - 1, traces[i].transform.position);
				}
			}
		}
	}

	public override void Activate(bool on)
	{
		active = on;
	}

	public override void ResetTool()
	{
		traces.Clear();
	}

	public void SetTraceMode(bool all)
	{
		traceAll = all;
	}

	public void TraceBullet(bool player, Projectile p)
	{
		// When active, player shots are always traced; other shots are traced only in trace-all
		// mode.
		if (!active || (!player && !traceAll))
		{
			return;
		}

		var go = new GameObject("LR") { hideFlags = HideFlags.HideInHierarchy };
		LineRenderer lr = go.AddComponent<LineRenderer>();
		lr.sharedMaterial = lineMaterial;

		lr.useWorldSpace = true;
		lr.widthMultiplier = 0.025f;

		var color = Color.black;
		lr.colorGradient = new Gradient()
		{
			colorKeys = new GradientColorKey[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) },
			alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(color.a, 0f), new GradientAlphaKey(color.a, 1f) }
		};

		lr.positionCount = 1;
		lr.SetPosition(0, p.transform.position);


		traces.Add(new Trace()
		{
			projectile = p,
			transform = p.transform,
			time = despawnTime,
			lr = lr,
			positionCount = 1
		});
	}

	public void DeleteBullet(Projectile projectile)
	{
		for (int i = 0; i < traces.Count; i++)
		{
			if (traces[i].projectile == projectile)
			{
				traces[i].projectile = null;
				traces[i].transform = null;

				if (traces[i].lr != null)
				{
					// add last "explosion" marker
					traces[i].positionCount++;
					traces[i].lr.positionCount = traces[i].positionCount;
					// Reads the position from the parameter because the stored transform was
					// cleared just above. Only the first matching trace is updated.
					traces[i].lr.SetPosition(traces[i].positionCount - 1, projectile.transform.position);
				}
				break;
			}
		}
	}
}
