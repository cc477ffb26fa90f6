using System;
using UnityEngine;

// Token: 0x020005BC RID: 1468
[RequireComponent(typeof(Rigidbody))]
public class VehicleController : MonoBehaviour
{
	// Token: 0x17000765 RID: 1893
	// (get) Token: 0x06002A1B RID: 10779 RVA: 0x000BF377 File Offset: 0x000BD577
	public bool PlayEngineSound
	{
		get
		{
			return this.playEngineSound;
		}
	}

	// Token: 0x17000766 RID: 1894
	// (get) Token: 0x06002A1C RID: 10780 RVA: 0x000BF37F File Offset: 0x000BD57F
	public float Speed
	{
		get
		{
			return this.speed;
		}
	}

	// Token: 0x06002A1D RID: 10781 RVA: 0x000BF387 File Offset: 0x000BD587
	public void EnableForRuntime()
	{
		this.rb.useGravity = true;
		this.rb.isKinematic = false;
		this.rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
	}

	// Token: 0x06002A1E RID: 10782 RVA: 0x000BF3B0 File Offset: 0x000BD5B0
	private void Start()
	{
		this.t = base.gameObject.transform;
		this.rb = base.gameObject.GetComponent<Rigidbody>();
		this.SuperInvoke(delegate
		{
			this.rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			this.rb.isKinematic = true;
			this.rb.useGravity = false;
		}, 1);
		// Start runs this once, so an inspector value of 10 becomes a runtime limit of 15.
		this.maxSpeed *= 1.5f;
	}

	// Token: 0x06002A1F RID: 10783 RVA: 0x000BF41C File Offset: 0x000BD61C
	private void Update()
	{
		// In Unity, substep settings apply to every WheelCollider on the same Rigidbody, so
		// configuring one wheel is enough. This requires at least one axis.
		this.axis[0].leftWheel.collider.ConfigureVehicleSubsteps(this.criticalSpeed, this.stepsBelow, this.stepsAbove);
		float num = this.rb.velocity.magnitude;
		// The sign of the local forward velocity makes reversing read as negative speed.
		// Mathf.Sign(0) is 1, so a stationary vehicle reads as +0.
		float num2 = Mathf.Sign(this.t.InverseTransformDirection(this.rb.velocity).z);
		num *= num2;
		this.speed = num;
		// The engine sound plays while moving faster than 0.05 or while any throttle is applied,
		// even when standing still.
		if (Mathp.Abs(num) > 0.05f || this.torquePercentage != 0f)
		{
			this.playEngineSound = true;
		}
		else
		{
			this.playEngineSound = false;
		}
		if (!this.isChainVehicle)
		{
			this.NonChainMovement(num);
		}
		else
		{
			this.ChainMovement(num);
		}
	}

	// Token: 0x06002A20 RID: 10784 RVA: 0x000BF518 File Offset: 0x000BD718
	private void NonChainMovement(float currentSpeed)
	{
		for (int i = 0; i < this.axis.Length; i++)
		{
			if (this.axis[i].isRotationAxis)
			{
				// Lerping by deltaTime*5 eases the wheels toward the target angle. At 60 fps each
				// frame closes about 8% of the gap. invertRotation flips the target, for example
				// on rear-steering axles.
				this.axis[i].leftWheel.collider.steerAngle = Mathp.Lerp(this.axis[i].leftWheel.collider.steerAngle, this.axis[i].maxSteer * this.steerPercentage * ((!this.axis[i].invertRotation) ? 1f : -1f), Time.deltaTime * 5f);
				this.axis[i].rightWheel.collider.steerAngle = Mathp.Lerp(this.axis[i].rightWheel.collider.steerAngle, this.axis[i].maxSteer * this.steerPercentage * ((!this.axis[i].invertRotation) ? 1f : -1f), Time.deltaTime * 5f);
			}
			// Motor torque is cut at or above maxSpeed. Braking below handles the overspeed case.
			if (this.axis[i].isEngineAxis && Mathp.Abs(currentSpeed) < this.maxSpeed)
			{
				this.axis[i].leftWheel.collider.motorTorque = this.axis[i].force * this.torquePercentage;
				this.axis[i].rightWheel.collider.motorTorque = this.axis[i].force * this.torquePercentage;
			}
			else
			{
				this.axis[i].leftWheel.collider.motorTorque = 0f;
				this.axis[i].rightWheel.collider.motorTorque = 0f;
			}
			// Brake when the throttle opposes travel beyond the ±0.05 dead zone, or when over
			// maxSpeed. Brake torque scales with |torquePercentage|, so with zero throttle it is 0
			// even when over maxSpeed.
			if ((currentSpeed > 0.05f && this.torquePercentage < 0f) || (currentSpeed < -0.05f && this.torquePercentage > 0f) || Mathf.Abs(currentSpeed) > this.maxSpeed)
			{
				this.axis[i].leftWheel.collider.brakeTorque = this.axis[i].brakeForce * Mathf.Abs(this.torquePercentage);
				this.axis[i].rightWheel.collider.brakeTorque = this.axis[i].brakeForce * Mathf.Abs(this.torquePercentage);
			}
			else
			{
				this.axis[i].leftWheel.collider.brakeTorque = 0f;
				this.axis[i].rightWheel.collider.brakeTorque = 0f;
			}
			this.ApplyLocalPositionToVisuals(this.axis[i]);
		}
	}

	// Token: 0x06002A21 RID: 10785 RVA: 0x000BF7F0 File Offset: 0x000BD9F0
	private void ChainMovement(float currentSpeed)
	{
		// These are per-side torque multipliers, both fixed at 1, so the left and right wheels get
		// equal torque.
		float num = 1f;
		float num2 = 1f;
		for (int i = 0; i < this.axis.Length; i++)
		{
			if (this.axis[i].isRotationAxis)
			{
				// Chain vehicles set the angle directly with no easing. It is clamped to
				// ±maxSteer: steerPercentage 1.5 with maxSteer 30 gives 30.
				this.axis[i].leftWheel.collider.steerAngle = Mathf.Clamp(this.axis[i].maxSteer * this.steerPercentage * ((!this.axis[i].invertRotation) ? 1f : -1f), -this.axis[i].maxSteer, this.axis[i].maxSteer);
				this.axis[i].rightWheel.collider.steerAngle = Mathf.Clamp(this.axis[i].maxSteer * this.steerPercentage * ((!this.axis[i].invertRotation) ? 1f : -1f), -this.axis[i].maxSteer, this.axis[i].maxSteer);
			}
			if (this.axis[i].isEngineAxis && Mathp.Abs(currentSpeed) < this.maxSpeed)
			{
				this.axis[i].leftWheel.collider.motorTorque = this.axis[i].force * this.torquePercentage * num;
				this.axis[i].rightWheel.collider.motorTorque = this.axis[i].force * this.torquePercentage * num2;
			}
			else
			{
				this.axis[i].leftWheel.collider.motorTorque = 0f;
				this.axis[i].rightWheel.collider.motorTorque = 0f;
			}
			if ((currentSpeed > 0.05f && this.torquePercentage < 0f) || (currentSpeed < -0.05f && this.torquePercentage > 0f) || Mathf.Abs(currentSpeed) > this.maxSpeed)
			{
				this.axis[i].leftWheel.collider.brakeTorque = this.axis[i].brakeForce * Mathf.Abs(this.torquePercentage);
				this.axis[i].rightWheel.collider.brakeTorque = this.axis[i].brakeForce * Mathf.Abs(this.torquePercentage);
			}
			else
			{
				this.axis[i].leftWheel.collider.brakeTorque = 0f;
				this.axis[i].rightWheel.collider.brakeTorque = 0f;
			}
			this.ApplyLocalPositionToVisuals(this.axis[i]);
		}
	}

	// Token: 0x06002A22 RID: 10786 RVA: 0x000BFB30 File Offset: 0x000BDD30
	public void ForceBrake()
	{
		for (int i = 0; i < this.axis.Length; i++)
		{
			// This applies the full brakeForce regardless of input. The next Update rewrites
			// brakeTorque from the current inputs.
			this.axis[i].leftWheel.collider.brakeTorque = this.axis[i].brakeForce;
			this.axis[i].rightWheel.collider.brakeTorque = this.axis[i].brakeForce;
		}
	}

	// Token: 0x06002A23 RID: 10787 RVA: 0x000BFBAC File Offset: 0x000BDDAC
	public void Move(float torquePercentage, float steerPercentage)
	{
		// This only stores the inputs; they take effect in the next Update. The sign of
		// torquePercentage selects forward or reverse.
		this.torquePercentage = torquePercentage;
		this.steerPercentage = steerPercentage;
	}

	// Token: 0x06002A24 RID: 10788 RVA: 0x000BFBBC File Offset: 0x000BDDBC
	private void ApplyLocalPositionToVisuals(VehicleController.Axis axis)
	{
		// The visual transform is optional per wheel, but the collider is always read.
		if (axis.leftWheel.transform != null)
		{
			Vector3 position;
			Quaternion rotation;
			axis.leftWheel.collider.GetWorldPose(out position, out rotation);
			axis.leftWheel.transform.position = position;
			axis.leftWheel.transform.rotation = rotation;
		}
		if (axis.rightWheel.transform != null)
		{
			Vector3 position2;
			Quaternion rotation2;
			axis.rightWheel.collider.GetWorldPose(out position2, out rotation2);
			axis.rightWheel.transform.position = position2;
			axis.rightWheel.transform.rotation = rotation2;
		}
	}

	// Token: 0x04002766 RID: 10086
	public VehicleController.Axis[] axis;

	// Token: 0x04002767 RID: 10087
	private Transform t;

	// Token: 0x04002768 RID: 10088
	private Rigidbody rb;

	// Token: 0x04002769 RID: 10089
	public float maxSpeed = 10f;

	// Token: 0x0400276A RID: 10090
	public float criticalSpeed = 5f;

	// Token: 0x0400276B RID: 10091
	public int stepsBelow = 5;

	// Token: 0x0400276C RID: 10092
	public int stepsAbove = 1;

	// Token: 0x0400276D RID: 10093
	public bool isChainVehicle;

	// Token: 0x0400276E RID: 10094
	private float torquePercentage;

	// Token: 0x0400276F RID: 10095
	private float steerPercentage;

	// Token: 0x04002770 RID: 10096
	private bool playEngineSound;

	// Token: 0x04002771 RID: 10097
	private float speed;

	// Token: 0x020005BD RID: 1469
	[Serializable]
	public class WheelData
	{
		// Token: 0x04002772 RID: 10098
		public WheelCollider collider;

		// Token: 0x04002773 RID: 10099
		public Transform transform;
	}

	// Token: 0x020005BF RID: 1471
	[Serializable]
	public class Axis
	{
		// Token: 0x04002774 RID: 10100
		public VehicleController.WheelData leftWheel;

		// Token: 0x04002775 RID: 10101
		public VehicleController.WheelData rightWheel;

		// Token: 0x04002776 RID: 10102
		[Space]
		public bool isRotationAxis;

		// Token: 0x04002777 RID: 10103
		public bool isEngineAxis;

		// Token: 0x04002778 RID: 10104
		public bool invertRotation;

		// Token: 0x04002779 RID: 10105
		[Space]
		public float maxSteer = 30f;

		// Token: 0x0400277A RID: 10106
		public float force = 300f;

		// Token: 0x0400277B RID: 10107
		public float brakeForce = 30000f;
	}
}
