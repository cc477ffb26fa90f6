/*
 * Procedurally kicks a character's arms and hands when a weapon fires, overriding the animated
 * local pose of the arm bones from CharacterArmorBones and the two hand transforms. Play captures
 * the current pose, computes target offsets from the weapon's bullet direction and axes, and sets
 * the animator's playerWeaponLayerSpeed parameter to 0. Update eases each bone from start to
 * target and, on arrival, swaps the two so the next leg retraces the path; when that second leg
 * ends, the parameter goes back to 1 and the recoil finishes. LateUpdate writes the computed
 * values after animation has run. Shots fired mid-recoil stack on a rest pose saved by the first
 * shot, and InitEnd sends everything back to that rest pose.
 */
using System;
using UnityEngine;
using ModelShark;

public class PlayerRecoilAnimation : MonoBehaviour
{
	/// <summary>
	/// Assigned in the Inspector; only their local rotation is driven, while the arm bones also get
	/// a position offset.
	/// </summary>
	public Transform rightHand;
	public Transform leftHand;

	private CharacterArmorBones armorBones;
	private Animator an;
	private CharacterHelpComponent helpComponent;

	/// <summary>
	/// Rest pose saved when a recoil starts from idle; stacked shots rebase on it and InitEnd
	/// returns every bone to it.
	/// </summary>
	private Vector3 laPos_Init;
	private Vector3 raPos_Init;
	private Quaternion laRot_Init;
	private Quaternion raRot_Init;
	private Quaternion lhRot_Init;
	private Quaternion rhRot_Init;

	/// <summary>
	/// Values computed in Update for the current frame and applied in LateUpdate.
	/// </summary>
	private Vector3 laPos; //left arm position
	private Vector3 raPos; //right arm position
	private Quaternion laRot; //left arm rotation
	private Quaternion raRot; //right arm rotation
	private Quaternion lhRot; //left hand rotation
	private Quaternion rhRot; //right hand rotation
	/// <summary>
	/// Ends of the current leg; after the kick leg Update swaps Start and Target so the return leg
	/// runs the same path backwards.
	/// </summary>
	private Vector3 laPos_Start;
	private Vector3 raPos_Start;
	private Quaternion laRot_Start;
	private Quaternion raRot_Start;
	private Quaternion lhRot_Start;
	private Quaternion rhRot_Start;
	private Vector3 laPos_Target;
	private Vector3 raPos_Target;
	private Quaternion laRot_Target;
	private Quaternion raRot_Target;
	private Quaternion lhRot_Target;
	private Quaternion rhRot_Target;
	/// <summary>
	/// A struct copy, so InitEnd can rescale its speed without touching the settings the caller
	/// passed in.
	/// </summary>
	private RecoilSettings cs; //current settings
	private bool firstDirection; //first direction of recoil
	private int overwrites; //how many times the trigger was pulled since the beginning of the recoil
	private bool reduceSpeed; //whether to reduce the animation speed when the trigger is released (for longer recoils)
	private bool endInited; //whether the ending animation has been initiated (in case this frame doesn't face away from the start)
	private float oneStepAngle; //angle of one recoil
	/// <summary>
	/// Normalized progress of the current leg from 0 to 1; at speed 10 a leg lasts about 0.1 s.
	/// </summary>
	private float t;

	/// <summary>
	/// wvr is the Euler degrees the hands tilt along the weapon's right axis, whr the distance the
	/// arms move back against the bullet direction, and wsr the Euler degrees the arms roll along
	/// the weapon's forward axis.
	/// </summary>
	[Serializable]
	public struct RecoilSettings
	{
		[Header("Vertical Recoil")]
		[Range(0, float.PositiveInfinity)]
		public float wvr; //weapon vertical recoil
		[Header("Horizontal Recoil")]
		[Range(0, float.PositiveInfinity)]
		public float whr; //weapon horizontal recoil
		[Header("Side Recoil")]
		[Range(0, float.PositiveInfinity)]
		public float wsr; //weapon side recoil
		public bool randomDirection;
		/// <summary>
		/// Multiplies Time.deltaTime to advance t, so a leg takes 1/speed seconds: 0.2 s at 5,
		/// about 0.067 s at 15.
		/// </summary>
		[Space]
		[Range(5f, 15f)]
		public float speed;
		/// <summary>
		/// Number of stacked shots that still tilt the hands further; from then on they hold their
		/// current rotation.
		/// </summary>
		[Space]
		public int overwritesUntilRotationLimit;
	}

	/// <summary>
	/// Starts true so Update and LateUpdate leave the animated pose alone until the first Play.
	/// </summary>
	private bool finished = true;

	public bool IsPlaying
	{
		get
		{
			return !finished;
		}
	}

	private void Awake()
	{
		armorBones = base.gameObject.GetComponent<CharacterArmorBones>();
		an = base.gameObject.GetComponent<Animator>();
		helpComponent = base.gameObject.GetComponent<CharacterHelpComponent>();
	}

	/// <summary>
	/// Starts a kick from idle, or restarts one while a recoil is still playing.
	/// </summary>
	public void Play(RecoilSettings settings, ModernWeapon weapon)
	{
		// Update sets this back to 1 when the return leg ends, and ForceStop does so at once.
		an.SetFloat("playerWeaponLayerSpeed", 0);
		bool recoilSpecialCondition = false;
		if (finished == false) {
			// Once the return to rest has begun, the stack count is rebuilt from how far the right
			// hand still is from rest: 12 degrees off with a 4 degree step gives 3, then 4 after
			// the increment below.
			if (endInited == true) {
				int currentOverwrites = Mathf.RoundToInt(Quaternion.Angle(rhRot, rhRot_Init) / (oneStepAngle != 0f ? oneStepAngle : 1));
				overwrites = currentOverwrites;
				if (overwrites < 0) {
					overwrites = 0;
				}
			}
			recoilSpecialCondition = true;
			overwrites++;
		} else {
			overwrites = 0;
			reduceSpeed = false;
		}
		finished = false;
		firstDirection = true;
		t = 0;
		cs = settings;
		endInited = false;
		// The pose at this moment becomes the start of the kick leg.
		laPos = armorBones.leftArm.localPosition;
		raPos = armorBones.rightArm.localPosition;
		laRot = armorBones.leftArm.localRotation;
		raRot = armorBones.rightArm.localRotation;
		lhRot = leftHand.localRotation;
		rhRot = rightHand.localRotation;
		laPos_Start = laPos;
		raPos_Start = raPos;
		laRot_Start = laRot;
		raRot_Start = raRot;
		lhRot_Start = lhRot;
		rhRot_Start = rhRot;
		// The reversed bullet direction and weapon axes are converted into each bone's parent
		// space, because the bones are driven through local position and rotation.
		Vector3 laDir = armorBones.leftArm.parent.InverseTransformDirection(-weapon.GlobalBulletDirection.normalized);
		Vector3 laTangent = armorBones.leftArm.parent.InverseTransformDirection(weapon.transform.right);
		Vector3 lhTangent = leftHand.parent.InverseTransformDirection(weapon.transform.right);
		Vector3 laRotTangent = armorBones.leftArm.parent.InverseTransformDirection(weapon.transform.forward);
		Vector3 raDir = armorBones.rightArm.parent.InverseTransformDirection(-weapon.GlobalBulletDirection.normalized);
		Vector3 raTangent = armorBones.rightArm.parent.InverseTransformDirection(weapon.transform.right);
		Vector3 rhTangent = rightHand.parent.InverseTransformDirection(weapon.transform.right);
		Vector3 raRotTangent = armorBones.rightArm.parent.InverseTransformDirection(weapon.transform.forward);
		laPos_Target = laPos_Start + laDir * cs.whr;
		raPos_Target = raPos_Start + raDir * cs.whr;
		lhRot_Target = Quaternion.Euler(lhTangent * cs.wvr) * lhRot_Start;
		rhRot_Target = Quaternion.Euler(rhTangent * cs.wvr) * rhRot_Start;
		float finalWsr = cs.wsr;
		if (cs.randomDirection == true) {
			// Flips the roll sign with even odds on each shot.
			finalWsr *= UnityEngine.Random.value > 0.5f ? -1 : 1;
		}
		laRot_Target = Quaternion.Euler(laRotTangent * finalWsr) * laRot_Start;
		raRot_Target = Quaternion.Euler(raRotTangent * finalWsr) * raRot_Start;
		// Only a recoil from idle records the rest pose and the hand angle of one step, which
		// later divides hand angles into step counts.
		if (recoilSpecialCondition == false) {
			laPos_Init = laPos;
			raPos_Init = raPos;
			laRot_Init = laRot;
			raRot_Init = raRot;
			lhRot_Init = lhRot;
			rhRot_Init = rhRot;
			oneStepAngle = Quaternion.Angle(rhRot_Start, rhRot_Target);
			// A zero step, as when wvr is 0, is replaced by a tiny value so the later divisions
			// never divide by zero.
			if (oneStepAngle == 0) {
				oneStepAngle = 0.00001f;
			}
		}
		// Stacked shot: positions restart from rest and move back only 70 percent of whr, arm roll
		// restarts from rest, and the hand tilt starts from its current rotation.
		if (recoilSpecialCondition == true) {
			laPos_Start = laPos_Init;
			raPos_Start = raPos_Init;
			laRot_Start = laRot_Init;
			raRot_Start = raRot_Init;
			lhRot_Target = lhRot_Init;
			rhRot_Target = rhRot_Init;
			laPos_Target = laPos_Start + armorBones.leftArm.parent.InverseTransformDirection(-weapon.GlobalBulletDirection.normalized) * cs.whr * 0.7f;
			raPos_Target = raPos_Start + armorBones.rightArm.parent.InverseTransformDirection(-weapon.GlobalBulletDirection.normalized) * cs.whr * 0.7f;
			// With a limit of 3, the second and third shots (overwrites 1 and 2) tilt the hands
			// one more step each; from the fourth on, the targets equal the current rotations and
			// the climb stops.
			if (overwrites < cs.overwritesUntilRotationLimit)
			{
				lhRot_Target = Quaternion.Euler(lhTangent * cs.wvr) * lhRot_Start;
				rhRot_Target = Quaternion.Euler(rhTangent * cs.wvr) * rhRot_Start;
				laRot_Target = Quaternion.Euler(laRotTangent * finalWsr) * laRot_Start;
				raRot_Target = Quaternion.Euler(raRotTangent * finalWsr) * raRot_Start;
			} else {
				lhRot_Target = lhRot;
				rhRot_Target = rhRot;
				laRot_Target = laRot;
				raRot_Target = raRot;
			}
		}
	}

	/// <summary>
	/// A single shot (overwrites 0) is left to finish on its own; after stacked shots the recoil is
	/// sent to rest, at once if already on the return leg, or through reduceSpeed once the kick leg
	/// completes.
	/// </summary>
	public void Stop()
	{
		if (overwrites > 0)
		{
			if (firstDirection)
				reduceSpeed = true;
			else
				InitEnd();
		}
	}

	/// <summary>
	/// Stops immediately when the animation player settings (animation speed, layer weight) are wrong and recoil animation doesn't work properly.
	/// </summary>
	public void ForceStop()
	{
		// The bones keep whatever pose they have; LateUpdate simply stops writing them.
		an.SetFloat("playerWeaponLayerSpeed", 1);
		finished = true;
	}

	/// <summary>
	/// Retargets every bone to the rest pose and rescales the speed; runs at most once per Play,
	/// since Play clears endInited.
	/// </summary>
	private void InitEnd()
	{
		if (endInited == true) {
			return;
		}
		reduceSpeed = false;
		endInited = true;
		//change speed of animation
		float adjustSpeed = ((Quaternion.Angle(rhRot, rhRot_Init) / (oneStepAngle != 0f ? oneStepAngle : 1))*0.5f)*0.5f;
		if (adjustSpeed == 0) {
			adjustSpeed = 1;
		}
		cs.speed /= adjustSpeed;
		laPos_Target = laPos_Init;
		raPos_Target = raPos_Init;
		laRot_Target = laRot_Init;
		raRot_Target = raRot_Init;
		lhRot_Target = lhRot_Init;
		rhRot_Target = rhRot_Init;
	}
	
	private void Update()
	{
		if (finished)
			return;
		
		t += Time.deltaTime * cs.speed; //easing time
		// Clamped so a long frame ends the leg exactly at its target instead of overshooting.
		t = Mathp.Clamp01(t);
		
		//transfer settings from original position to recoil
		laPos = new Vector3(Mathf.SmoothStep(laPos_Start.x, laPos_Target.x, t), Mathf.SmoothStep(laPos_Start.y, laPos_Target.y, t), Mathf.SmoothStep(laPos_Start.z, laPos_Target.z, t));
		raPos = new Vector3(Mathf.SmoothStep(raPos_Start.x, raPos_Target.x, t), Mathf.SmoothStep(raPos_Start.y, raPos_Target.y, t), Mathf.SmoothStep(raPos_Start.z, raPos_Target.z, t));
		// Rotations slerp linearly in t, unlike the SmoothStep-eased positions above.
		laRot = Quaternion.Slerp(laRot_Start, laRot_Target, t);
		raRot = Quaternion.Slerp(raRot_Start, raRot_Target, t);
		lhRot = Quaternion.Slerp(lhRot_Start, lhRot_Target, t);
		rhRot = Quaternion.Slerp(rhRot_Start, rhRot_Target, t);
		
		if (t >= 1)
		{
			// End of the kick leg: the swap makes the next leg run back, and a reduceSpeed set by
			// Stop turns it into a return to rest.
			if (firstDirection)
			{
				firstDirection = false;
				//swap settings
				Vector3 tVec3 = laPos_Start;
				laPos_Start = laPos_Target;
				laPos_Target = tVec3;
				tVec3 = raPos_Start;
				raPos_Start = raPos_Target;
				raPos_Target = tVec3;
				Quaternion tQuat = laRot_Start;
				laRot_Start = laRot_Target;
				laRot_Target = tQuat;
				tQuat = raRot_Start;
				raRot_Start = raRot_Target;
				raRot_Target = tQuat;
				tQuat = lhRot_Start;
				lhRot_Start = lhRot_Target;
				lhRot_Target = tQuat;
				tQuat = rhRot_Start;
				rhRot_Start = rhRot_Target;
				rhRot_Target = tQuat;
				t = 0;
				if (reduceSpeed)
				{
					InitEnd();
				}
			}
			else
			{
				//original position was reached, set the speed to normal:
				an.SetFloat("playerWeaponLayerSpeed", 1);
				// The recoil is over until the next Play.
				finished = true;
			}
		}
	}

	/// <summary>
	/// Place the arms and hands into calculated positions.
	/// </summary>
	private void LateUpdate()
	{
		// Runs after the Animator has evaluated the pose for this frame, so these writes override
		// it.
		if (finished)
			return;
		
		armorBones.leftArm.localPosition = laPos;
		armorBones.rightArm.localPosition = raPos;
		armorBones.leftArm.localRotation = laRot;
		armorBones.rightArm.localRotation = raRot;
		leftHand.localRotation = lhRot;
		rightHand.localRotation = rhRot;
	}
}
