/*
 * Drives the main camera around the player character, switching between a third-person follow view
 * and a first-person view attached to the head bone. Start caches the character's components and
 * detaches the camera from the hierarchy. Update toggles the view when the view key is pressed.
 * LateUpdate works out each frame whether the player is aiming, then moves the camera, blends the
 * field of view and sets the near clip plane for the current view. UpdateVisuals switches the head
 * and body renderers to shadow-only in first person so they cast shadows but do not block the
 * view. OnDisable resets the camera, and OnEnable re-applies the current view afterwards.
 */
using UnityEngine;
using UnityEngine.Events;

public class CameraTarget : MonoBehaviour
{
	private const float aimDistance = 0.3f;

	private bool firstPerson;

	private bool isAiming;

	private Camera cam;

	private CharacterArmorBones armorBones;

	private CharacterHelpComponent helpComponent;

	private CharacterMovementController cmc;

	private CharacterAnimationPolisher animPolisher;

	private Animator an;

	/// <summary>
	/// Only ever reset to zero in ChangeView, where it is written to the head bone's local
	/// rotation.
	/// </summary>
	private Vector3 lastHeadRotation;

	/// <summary>
	/// Invoked at the end of every ChangeView, after the camera has been reparented.
	/// </summary>
	[HideInInspector]
	public UnityEngine.Events.UnityEvent onViewChanged = new UnityEngine.Events.UnityEvent();

	/// <summary>
	/// Set to 0.5 while aiming in third person; the non-aiming branch of LateUpdate compares it
	/// against 0.5 to choose between a smoothed turn and an instant LookAt.
	/// </summary>
	private float smoothTimer;

	[HideInInspector]
	public GameObject helmet;

	private Renderer headRenderer;

	private Renderer middleRenderer;

	private Transform middleBone;

	private Transform headBone;

	private bool forceAiming;

	/// <summary>
	/// Seconds left from the last PlayRecoil call. LateUpdate counts it down and clamps it at 0.
	/// While it is positive, first-person aiming uses the faster Lerp instead of the speed-capped
	/// MoveTowards.
	/// </summary>
	private float recoilDelay;

	/// <summary>
	/// Guards Start so that ChangeView or SetCameraToFirstPerson can run it early without it
	/// running a second time.
	/// </summary>
	private bool started;

	/// <summary>
	/// Set by OnDisable so that OnEnable re-applies the view once.
	/// </summary>
	private bool needToBeEnabled;

	/// <summary>
	/// Assigned in Awake, so the most recently awakened CameraTarget wins.
	/// </summary>
	public static CameraTarget Instance { get; private set; }

	public bool FirstPerson
	{
		get
		{
			return firstPerson;
		}
		set
		{
			firstPerson = value;
		}
	}

	public bool IsAiming
	{
		get
		{
			return isAiming;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		// Start may already have run through ChangeView or SetCameraToFirstPerson before Unity
		// calls it.
		if (started)
		{
			return;
		}
		started = true;
		armorBones = base.gameObject.GetComponent<CharacterArmorBones>();
		// The helmet is taken to be the first Armor found under the parent of the head_end bone.
		Armor componentInChildren = armorBones.head_end.transform.parent.GetComponentInChildren<Armor>();
		if (componentInChildren != null)
		{
			helmet = componentInChildren.gameObject;
		}
		helpComponent = base.gameObject.GetComponent<CharacterHelpComponent>();
		an = base.gameObject.GetComponent<Animator>();
		cmc = base.gameObject.GetComponent<CharacterMovementController>();
		animPolisher = base.gameObject.GetComponent<CharacterAnimationPolisher>();
		cam = Camera.main;
		// Places the camera at the default third-person spot (unitHeight 1), then unparents it so
		// it stays in world space.
		cam.transform.position = GetThirdPersonTargetPos();
		cam.transform.SetParent(null);
		// Requires direct children named "Head" and "Body" that have Renderers; a missing one
		// throws here.
		headRenderer = base.gameObject.transform.Find("Head").GetComponent<Renderer>();
		middleRenderer = base.gameObject.transform.Find("Body").GetComponent<Renderer>();
		middleBone = armorBones.middle;
		headBone = armorBones.head_end.parent;
	}

	private void Update()
	{
		if (Input.GetKeyDown(InputControls.Current.changeViewKey.code))
		{
			ChangeView();
			// The renderer and shadow changes are applied here. ChangeView on its own does not
			// apply them.
			UpdateVisuals();
		}
	}

	private void LateUpdate()
	{
		// Aiming requires a modern weapon, not running (a missing movement controller counts as
		// not running), no "Reload"-tagged state on the weapon layer when in first person, and the
		// aim key held.
		isAiming = helpComponent.currentModernWeapon != null && (cmc == null || !cmc.IsRunning) && (!firstPerson || !an.GetCurrentAnimatorStateInfo(helpComponent.GetCurrentWeaponLayer()).IsTag("Reload")) && Input.GetKey(InputControls.Current.aimKey.code);
		if (!firstPerson)
		{
			// Vertical scale multiplies every third-person offset. For example, y = 2 gives a
			// follow spot 8 units back and 8 units up instead of 4 and 4.
			float y = base.transform.localScale.y;
			// The camera looks at a point 2 units above the pivot; while aiming it looks 5 units
			// ahead of that point instead.
			Vector3 vector = base.transform.position + Vector3.up * 2f;
			Vector3 point = vector + base.transform.forward * 5f;
			if (isAiming)
			{
				// A Lerp factor of deltaTime*15 closes about a quarter of the remaining gap per
				// frame at 60 fps, so the camera eases in rather than snapping.
				cam.transform.position = Vector3.Lerp(cam.transform.position, GetThirdPersonAimPos(y), Time.deltaTime * 15f);
				cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, Quaternion.LookRotation(point - cam.transform.position), Time.deltaTime * 30f);
				smoothTimer = 0.5f;
			}
			else
			{
				cam.transform.position = Vector3.Lerp(cam.transform.position, GetThirdPersonTargetPos(y), Time.deltaTime * 5f);
				if (smoothTimer > 0.5f)
				{
					cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, Quaternion.LookRotation(vector - cam.transform.position), Time.deltaTime * 10f);
					smoothTimer -= Time.deltaTime;
				}
				else
				{
					cam.transform.LookAt(vector);
				}
			}
		}
		// The recoil countdown runs in both views, so a recoil started in third person still
		// affects first person if the view changes.
		recoilDelay -= Time.deltaTime;
		if (recoilDelay < 0f)
		{
			recoilDelay = 0f;
		}
		if (!firstPerson)
		{
			// In third person the FOV is snapped to the setting and the method returns, so none of
			// the first-person logic below runs.
			if (cam.fieldOfView != Settings.thirdPersonFov)
			{
				cam.fieldOfView = Settings.thirdPersonFov;
			}
			return;
		}
		if (isAiming)
		{
			if (helpComponent.currentModernWeapon.fpsCameraTransform != null)
			{
				float num = 0f;
				// With num at 0, the target is simply the weapon's camera transform position.
				Vector3 target = helpComponent.currentModernWeapon.fpsCameraTransform.position + helpComponent.currentModernWeapon.fpsCameraTransform.forward * num;
				if (helpComponent.currentModernWeapon.currentWeaponSight != null)
				{
					target = helpComponent.currentModernWeapon.currentWeaponSight.aimPoint.position;
				}
				// Shifts the target down along the weapon camera's up axis by 0.3 plus the
				// weapon's extra aim distance.
				target += -helpComponent.currentModernWeapon.fpsCameraTransform.up * (0.3f + helpComponent.currentModernWeapon.additionalAimDistance);
				if (recoilDelay <= 0f)
				{
					// MoveTowards caps the approach at 5 units per second.
					cam.transform.position = Vector3.MoveTowards(cam.transform.position, target, Time.deltaTime * 5f);
				}
				else
				{
					cam.transform.position = Vector3.Lerp(cam.transform.position, target, Time.deltaTime * 15f);
				}
			}
			else
			{
				// Without a weapon camera transform, the camera moves in the local space of its
				// parent (the head bone). The y value comes from the sight centre when a sight is
				// fitted.
				Vector3 b = helpComponent.currentModernWeapon.fpsCameraLocalPosition;
				if (helpComponent.currentModernWeapon.currentWeaponSight != null)
				{
					cam.nearClipPlane = 0.1f;
					b.y = cam.transform.parent.InverseTransformPoint(helpComponent.currentModernWeapon.currentWeaponSight.center.position).y;
				}
				else
				{
					cam.nearClipPlane = 0.05f;
				}
				cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, b, Time.deltaTime * 15f);
			}
			if (helpComponent.currentModernWeapon.currentWeaponSight != null)
			{
				// Sight zoom divides the first-person FOV. For example, 60 / 4 blends toward 15.
				cam.fieldOfView = Mathp.Lerp(cam.fieldOfView, Settings.firstPersonFov / helpComponent.currentModernWeapon.currentWeaponSight.zoom, Time.deltaTime * 15f);
			}
			else if (cam.fieldOfView != Settings.firstPersonFov)
			{
				cam.fieldOfView = Mathp.Lerp(cam.fieldOfView, Settings.firstPersonFov, Time.deltaTime * 15f);
			}
			// Whatever the branch above set, the near plane ends each aiming frame at 0.01.
			cam.nearClipPlane = 0.01f;
			// A WalkingState of 0 selects the still aiming pose; any other value clears it.
			if (an.GetInteger("WalkingState") == 0)
			{
				an.SetBool("Aim_HoldStill", true);
			}
			else
			{
				an.SetBool("Aim_HoldStill", false);
			}
			return;
		}
		// Not aiming in first person: the camera eases back to the same head offset that
		// SetCameraToFirstPerson sets.
		cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, new Vector3(-0.00184f, -0.00236f, 0f), Time.deltaTime * 15f);
		cam.nearClipPlane = 0.25f;
		if (cam.fieldOfView != Settings.firstPersonFov)
		{
			cam.fieldOfView = Mathp.Lerp(cam.fieldOfView, Settings.firstPersonFov, Time.deltaTime * 15f);
		}
		an.SetBool("Aim_HoldStill", false);
	}

	/// <summary>
	/// Only sets the countdown; LateUpdate reads it.
	/// </summary>
	public void PlayRecoil(float duration)
	{
		recoilDelay = duration;
	}

	public void ChangeView()
	{
		// A null armorBones means Start has not run yet, for example when ChangeView is called
		// from OnEnable or from other scripts.
		if (armorBones == null)
		{
			Start();
		}
		firstPerson = !firstPerson;
		if (!firstPerson)
		{
			// Going to third person detaches the camera and resets the head bone to zero rotation.
			// LateUpdate then lerps the camera back behind the character.
			cam.transform.SetParent(null);
			Camera.main.nearClipPlane = 0.3f;
			lastHeadRotation = new Vector3(0f, 0f, 0f);
			armorBones.head_end.localRotation = Quaternion.Euler(lastHeadRotation);
			an.SetBool("Aim_HoldStill", false);
		}
		else
		{
			SetCameraToFirstPerson();
		}
		cam.transform.localScale = new Vector3(1f, 1f, 1f);
		if (onViewChanged != null)
		{
			onViewChanged.Invoke();
		}
	}

	/// <summary>
	/// Shadow-only mode keeps the character's shadow while hiding its meshes from the first-person
	/// camera.
	/// </summary>
	public void UpdateVisuals()
	{
		if (firstPerson)
		{
			if (helmet != null)
			{
				// The helmet is moved to a named layer, presumably so the camera can be set to
				// skip it.
				helmet.layer = LayerMask.NameToLayer("OwnHelmetLayer");
			}
			headRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
			middleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
			// Only the direct children of the middle bone are changed, but every descendant of the
			// head bone is.
			Renderer[] componentsInFirstChildRow = middleBone.GetComponentsInFirstChildRow<Renderer>();
			foreach (Renderer obj in componentsInFirstChildRow)
			{
				obj.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
			}
			Renderer[] componentsInChildren = headBone.GetComponentsInChildren<Renderer>();
			foreach (Renderer obj2 in componentsInChildren)
			{
				obj2.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
			}
			return;
		}
		if (helmet != null)
		{
			helmet.layer = LayerMask.NameToLayer("Default");
		}
		headRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		middleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		Renderer[] componentsInFirstChildRow2 = middleBone.GetComponentsInFirstChildRow<Renderer>();
		foreach (Renderer obj3 in componentsInFirstChildRow2)
		{
			obj3.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		}
		Renderer[] componentsInChildren2 = headBone.GetComponentsInChildren<Renderer>();
		foreach (Renderer obj4 in componentsInChildren2)
		{
			obj4.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		}
	}

	public void SetCameraToFirstPerson()
	{
		if (!started)
		{
			Start();
		}
		// Parents the camera to head_end so it follows head animation. The fixed offset and the
		// 270° yaw are relative to that bone.
		cam.transform.SetParent(armorBones.head_end);
		cam.transform.localPosition = new Vector3(-0.00184f, -0.00236f, 0f);
		cam.transform.localRotation = Quaternion.Euler(0f, 270f, 0f);
		cam.transform.localScale = new Vector3(1f, 1f, 1f);
		cam.nearClipPlane = 0.25f;
		cam.transform.localScale = new Vector3(1f, 1f, 1f);
	}

	private Vector3 GetThirdPersonTargetPos(float unitHeight = 1f)
	{
		// Gives a point 4 units behind and 4 units above the pivot, scaled by unitHeight.
		return base.gameObject.transform.position - base.gameObject.transform.forward * 4f * unitHeight + Vector3.up * 4f * unitHeight;
	}

	private Vector3 GetThirdPersonAimPos(float unitHeight = 1f)
	{
		// Gives a point 1.5 units back, 3 up and 1 to the right, scaled by unitHeight. For
		// example, unitHeight 2 gives 3 back, 6 up and 2 right.
		return base.gameObject.transform.position - base.gameObject.transform.forward * 1.5f * unitHeight + Vector3.up * 3f * unitHeight + base.gameObject.transform.right * 1f * unitHeight;
	}

	private void OnEnable()
	{
		if (needToBeEnabled)
		{
			// Toggling twice returns to the same view but reruns the reparenting and camera setup
			// for it.
			ChangeView();
			ChangeView();
			needToBeEnabled = false;
		}
	}

	private void OnDisable()
	{
		// Resets the near plane, the FOV and the hold-still animator flag. It marks that OnEnable
		// must re-apply the view.
		needToBeEnabled = true;
		if (cam != null)
		{
			cam.nearClipPlane = 0.25f;
			if (cam.fieldOfView != Settings.defaultFov)
			{
				cam.fieldOfView = Settings.defaultFov;
			}
			an.SetBool("Aim_HoldStill", false);
		}
	}
}
