/*
 * Moves this object's transform through a list of keyframe positions, each leg at its own speed,
 * once Init is given equal-length, non-empty arrays; invalid input leaves it idle. After the last
 * keyframe it raises OnFinished and removes itself.
 */
using UnityEngine;

public class TransformAnimation : MonoBehaviour
{
	private Vector3[] keyframes;
	public float[] speeds;
	public event Finished OnFinished;
	private bool started;
	private int index;
	private Transform t;

	public delegate void Finished();
	public void Init(Vector3[] keyframes, float[] speeds)
	{
		if(keyframes == null || keyframes.Length == 0 || speeds == null || keyframes.Length != speeds.Length)
		{
			return;
		}

		this.keyframes = keyframes;
		this.speeds = speeds;
		index = 0;
		t = this.gameObject.transform;
		started = true;
	}

	void Update()
	{
		if(!started)
		{
			return;
		}
		if(t == null)
		{
			return;
		}
		if(index >= keyframes.Length)
		{
			Destroy(this);
			return;
		}
		Vector3 pos = t.position;
		pos = Vector3.MoveTowards(pos, keyframes[index], Time.deltaTime * speeds[index]);
		t.position = pos;
		// A keyframe counts as reached within 0.1 units, and then the next leg begins.
		if(Vector3.Distance(pos, keyframes[index]) < 0.1f)
		{
			index += 1;
			if(index >= keyframes.Length)
			{
				if(OnFinished != null)
				OnFinished();
				Destroy(this);
			}
		}
	}
}
