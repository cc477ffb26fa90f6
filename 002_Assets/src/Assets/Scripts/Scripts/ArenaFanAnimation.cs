/*
 * Bobs the object's local height along a curve: each hop rises up to 0.2 and comes back down
 * within one second. The point then resets to a random value in -1..0, where the curve is flat,
 * which gives a random pause before the next hop.
 */
using UnityEngine;

public class ArenaFanAnimation : MonoBehaviour {
	static readonly AnimationCurve yCurve = new AnimationCurve(new Keyframe(-1f, 0f), new Keyframe(0f, 0f), new Keyframe(0.5f, 0.2f), new Keyframe(1f, 0f));

	float defaultYPos;
	float evaluatePoint;

	void Start () {
		defaultYPos = gameObject.transform.localPosition.y;
	}

	void Update() {
		gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, defaultYPos + yCurve.Evaluate(evaluatePoint), gameObject.transform.localPosition.z);
		evaluatePoint += Time.deltaTime;
		if (evaluatePoint > 1f) {
			evaluatePoint = UnityEngine.Random.Range(-1f, 0f);
		}
	}
}
