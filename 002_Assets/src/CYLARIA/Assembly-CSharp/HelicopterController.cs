/*
 * AI flight for a helicopter. Each frame, unless in the custom battle editor or under player
 * control, it eases toward a randomized cruise height and turns and flies toward Target with
 * limited pitch. Velocity changes gradually. Once within minFlatAttackDistance horizontally, it
 * sets a new target beyond its current heading so it overshoots and comes back, or clears the
 * target. The per-frame displacement is kept as LastVelocity. Start must run first to set the
 * height and the last position.
 */
using UnityEngine;

public class HelicopterController : MonoBehaviour, IAirVehicleController {
	[SerializeField]
	[Readonly]
	private Vector3 target;

	[Header("Height Movement")]
	public float defaultHeight = 30f;

	public float defaultHeightVariation = 7.5f;

	[HideInInspector]
	public float originalDefaultHeight;

	public float minUpSpeed;

	public float maxUpSpeed = 3f;

	public float upSpeedMultiplier = 0.5f;
	private float currentUpSpeed;
	private float timeSinceUpLerp;
	private const float heightSmoothFactor = 2f;

	[Header("Side Movement")]
	public float minFlatAttackDistance;

	public float maxFlatAttackDistance;

	public float minMovementSpeed;

	public float maxMovementSpeed;

	private float currentMovementSpeed;
	private Vector3 targetVelocity;

	[Header("Other")]
	public float rotationSpeed = 5f;

	public bool dontAutoTarget;

	[HideInInspector]
	public bool isPlayerControlled;

	[HideInInspector]
	public bool ignoreFlatAttackDistances;

	public float xAxisRotationRestriction = 17.5f;

	private Vector3 cv;
	private Vector3 lp;

	private Rigidbody rb;
	private float debug_lastDistance;

	private Vector3 currentVelocity = Vector3.zero;

	public Vector3 Target {
		get {
			return target;
		}
		set {
			// New targets are ignored if they lie within 1.25 × minFlatAttackDistance while a
			// target exists; with 20 that means within 25 units.
			if (target == Vector3.zero || ignoreFlatAttackDistances || Vector3.Distance(base.transform.position, value) > minFlatAttackDistance * 1.25f) {
				target = value;
			}
		}
	}

	public Vector3 LastVelocity => cv;

	public float lastSpeed => currentMovementSpeed;

	public bool Enabled { get => enabled; set => enabled = value; }
	public float OriginalDefaultHeight => originalDefaultHeight;

	public float DefaultHeight => defaultHeight;

	private void Start() {
		rb = base.gameObject.GetComponent<Rigidbody>();
		originalDefaultHeight = defaultHeight;
		// The height is varied by up to half the variation each way: 30 with 7.5 gives 26.25 to
		// 33.75, and the unvaried value is kept.
		defaultHeight += Random.Range(-defaultHeightVariation * 0.5f, defaultHeightVariation * 0.5f);
		currentMovementSpeed = maxMovementSpeed;
		lp = base.transform.position;
	}

	private void Update() {
		if (GameManager.IsCustomBattleEditor) {
			return;
		}
		if (isPlayerControlled) {
			return;
		}
		Vector3 p = base.transform.position;
		p.y = defaultHeight;
		Vector3 vector = new Vector3(0f, base.transform.position.y, 0f);
		Vector3 vector2 = new Vector3(0f, defaultHeight, 0f);
		// Only the height differs between the two points, so this is the vertical gap alone.
		float num = Vector3.Distance(base.transform.position, p);
		if (num < 0.1f) {
			currentUpSpeed = minUpSpeed;
			timeSinceUpLerp = 0f;
		}
		else {
			// The climb speed ramps from minUpSpeed to maxUpSpeed while off height; with a
			// multiplier of 0.5 it peaks after 2 s.
			timeSinceUpLerp += Time.deltaTime * upSpeedMultiplier;
			currentUpSpeed = Mathf.Lerp(minUpSpeed, maxUpSpeed, timeSinceUpLerp);
		}
		if (num > 0.01f) {
			// The height error is clamped to 2 units, so 5 units too high at an up speed of 3
			// sinks at 2 × 1.5 = 3 units per second.
			base.transform.position -= (Vector3.ClampMagnitude(vector - vector2, 2f) * (currentUpSpeed * 0.5f)) * Time.deltaTime;
		}
		if (target == Vector3.zero) {
			// Without a target, it levels to yaw only and lets velocity decay by about deltaTime
			// each frame.
			base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.Euler(0f, base.transform.eulerAngles.y, 0f), Time.deltaTime * rotationSpeed);
			currentVelocity *= 1f - Time.deltaTime;
			// currentVelocity is a per-frame step at 60 fps, so it is scaled by deltaTime × 60 to
			// stay frame-rate independent.
			base.transform.position += currentVelocity * (Time.deltaTime * 60f);
		}
		else {
			Vector3 vector3 = target - base.transform.position;
			float num2 = Vector3.Distance(new Vector3(target.x, 0f, target.z), new Vector3(base.transform.position.x, 0f, base.transform.position.z));
			debug_lastDistance = num2;
			if (num2 > minFlatAttackDistance || ignoreFlatAttackDistances) {
				Quaternion b = Quaternion.LookRotation(vector3);
				base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, b, Time.deltaTime * rotationSpeed);
				Vector3 eulerAngles = base.transform.rotation.eulerAngles;
				// Euler x is 0–360, so it is mapped to −180 to 180 before the pitch is clamped to
				// ± xAxisRotationRestriction.
				if (eulerAngles.x > 180f) {
					eulerAngles.x -= 360f;
				}
				if (eulerAngles.x < 0f - xAxisRotationRestriction) {
					base.transform.rotation = Quaternion.Euler(0f - xAxisRotationRestriction, eulerAngles.y, eulerAngles.z);
				}
				if (eulerAngles.x > xAxisRotationRestriction) {
					base.transform.rotation = Quaternion.Euler(xAxisRotationRestriction, eulerAngles.y, eulerAngles.z);
				}
				vector3.y = 0f;
				vector3.Normalize();
				targetVelocity = new Vector3(vector3.x * Time.deltaTime * currentMovementSpeed, 0, vector3.z * Time.deltaTime * currentMovementSpeed);
				// Acceleration is capped at 0.05 × deltaTime per frame, giving slow, banking-free
				// speed changes.
				currentVelocity = Vector3.MoveTowards(currentVelocity, targetVelocity, Time.deltaTime * 0.05f);
				base.transform.position += currentVelocity * (Time.deltaTime * 60f);
			}
			else {
				// Too close: the vertical part is reduced to a third and the new target is set 3 ×
				// minFlatAttackDistance ahead along that direction.
				vector3.y /= 3f;
				vector3.Normalize();
				if (!dontAutoTarget) {
					target = base.transform.position + vector3 * minFlatAttackDistance * 3f;
				} else {
					target = Vector3.zero;
				}
			}
		}
		// Displacement this frame, not divided by time.
		cv = base.transform.position - lp;
		lp = base.transform.position;
	}
}
