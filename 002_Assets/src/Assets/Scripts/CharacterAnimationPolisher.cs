/*
 * Adjusts a character's skeleton by code on top of its animation: it swings a created hip pivot
 * toward the movement direction, tilts the middle bone forward and sideways with speed and
 * turning, and lets the player lean with Q and E. Movement values arrive through SetMovementData,
 * Update turns them into target euler angles held in fields, and LateUpdate writes those angles to
 * the bones after Unity has applied the animation for the frame. Nothing runs unless
 * GameManager.IsCustomBattleRuntime is true and isOn is set.
 */
using UnityEngine;

public class CharacterAnimationPolisher : MonoBehaviour {
    public bool isOn = true;
    public bool moveLegsToDirection;
    public float maxHipAngle = 45f;
    public float hipRotationSpeed = 5f;
    public bool moveMiddleForward;
    public bool moveMiddleSideways;
    public float forwardRotationSpeed = 10f;
    public float forwardRotationLimit = 3f;
    public float sideRotationSpeed = 15f;
    public float sideRotationLimit = 10f;
    public bool leanSideways;
    public float leanSidewaysLimit = 15f;
    public float leanSidewaysFirstPersonLimit = 30f;
    public float leanSidewaysSpeed = 5f;

    Transform middleBone;
    Transform headBone;
    Transform hipBone;
    Transform shoulderBone;

    /// <summary>
    /// middleRotation is the working target for this frame, while currentMiddleRot keeps the last
    /// angles written in LateUpdate so the next frame's smoothing starts from them.
    /// </summary>
    Vector3 middleRotation;
    Vector3 currentMiddleRot;
    Vector3 hipRotation;
    Vector3 shoulderRotation;
    Vector3 headRotation;

    bool updateShoulderBone;
    bool updateHeadBone;

    float horizontal;
    float vertical;
    float nHorizontal;
    float nVertical;
    float rotation;
    float nRotation;
    float normSpeed;

    bool isPlayer;
    /// <summary>
    /// Rest angles of the middle bone: forward tilt and lean are offsets from its z and y, and
    /// switching to first person resets to it.
    /// </summary>
    static readonly Vector3 defaultMiddleRotation = new Vector3(0f, 90f, 90f);

    CameraTarget ct;
    CharacterWeaponAnimationHelper animHelper;
    CharacterMovementController movementController;

    void Awake () {
        middleBone = UnitArmorizer.GetBone (gameObject, "Middle");
        headBone = UnitArmorizer.GetBone (gameObject, "Head 1");
        
        shoulderBone = UnitArmorizer.GetBone (gameObject, "Shoulder");

        // Same values as defaultMiddleRotation, so the first smoothing step starts from the rest
        // pose.
        currentMiddleRot = new Vector3 (0, 90, 90);

        // Only characters with a PlayerHelpComponent count as the player; for all others
        // animHelper and movementController stay null and the player-only branches are skipped.
        isPlayer = gameObject.GetComponent<PlayerHelpComponent> () != null;
        if (isPlayer) {
            animHelper = gameObject.GetComponent<CharacterWeaponAnimationHelper> ();
            movementController = gameObject.GetComponent<CharacterMovementController> ();
        }
    }

   
    void Start () {
        if (GameManager.IsCustomBattleRuntime == false)
            return;

        if (isOn == false)
            return;

        ct = gameObject.GetComponent<CameraTarget> ();
       

        // The hip pivot is created only after both runtime checks pass, and Update and LateUpdate
        // use it whenever moveLegsToDirection is set.
        CreateHipBone();

        if (isPlayer) {
            // On a switch to first person, the middle, shoulder and head targets go back to rest,
            // so no tilt or lean carries over into that view.
            ct.onViewChanged.AddListener (()=>{
                if (ct != null && ct.FirstPerson) {
                    if (moveMiddleForward || moveMiddleSideways) {
                        currentMiddleRot = defaultMiddleRotation;
                        middleRotation = currentMiddleRot;
                        shoulderRotation = Mathp.zeroVector;
                        headRotation = Mathp.zeroVector;
                    }
                }
            });

            ct.ChangeView ();
            ct.ChangeView();
        }
    }

    /// <summary>
    /// Values are only stored here and are read by the next Update, so they persist until the next
    /// call.
    /// </summary>
    public void SetMovementData(float horizontal, float vertical, float nHorizontal, float nVertical, float rotation, float nRotation, float normSpeed) {
        this.horizontal = horizontal;
        this.vertical = vertical;
        this.nHorizontal = nHorizontal;
        this.nVertical = nVertical;
        this.rotation = rotation;
        this.nRotation = nRotation;
        this.normSpeed = normSpeed;
    }

    void Update () {
        // Cleared before the early returns, so LateUpdate writes the shoulder and head only in
        // frames where the lean branch ran.
        updateHeadBone = false;
        updateShoulderBone = false;

        if (GameManager.IsCustomBattleRuntime == false)
            return;

        if (isOn == false)
            return;

        if (isPlayer && movementController.CurrentAnimal != null)
            return;
        
        if (moveLegsToDirection) {
            // Reads the hip's current angles so the lerp continues from where the bone is now.
            hipRotation = hipBone.localRotation.eulerAngles;

            float ang = 0f;
            // The ratio is left at zero when either axis is zero, which also avoids dividing by
            // zero; for example horizontal 0.5 and vertical 1 give 0.5, so the target is 22.5
            // degrees with maxHipAngle 45.
            if (horizontal != 0 && vertical != 0) {
                ang = horizontal / vertical;
            }
            float to = Mathf.Clamp (ang, -1f, 1f) * maxHipAngle;
            // LerpAngle takes the short way around 360, which matters because eulerAngles returns
            // values from 0 to 360.
            hipRotation.z = Mathf.LerpAngle(hipRotation.z, to, Time.deltaTime * hipRotationSpeed);
        }

        if (!isPlayer || (ct != null && !ct.FirstPerson)) {
            if (moveMiddleForward || leanSideways || moveMiddleSideways) {
                middleRotation = currentMiddleRot;
                
            }
            if (moveMiddleForward) {
                // Target z is 90 plus nVertical times normSpeed times the limit; for example
                // nVertical 1, normSpeed 1 and a limit of 3 give 93.
                middleRotation.z = Mathf.Lerp (middleRotation.z, defaultMiddleRotation.z + nVertical * normSpeed * forwardRotationLimit, Time.deltaTime * 10);
            }
            if (moveMiddleSideways) {
                if ((!isPlayer || (ct != null && !ct.IsAiming))) {
                    // Target x is -nRotation times sideRotationLimit, so nRotation 0.5 with limit
                    // 10 gives -5; while the player aims, x goes straight back to rest.
                    middleRotation.x = Mathf.Lerp (middleRotation.x, -nRotation * sideRotationLimit, Time.deltaTime * sideRotationSpeed);
                } else {	
                    middleRotation.x = defaultMiddleRotation.x;
                }
            }
        }

        if (isPlayer && leanSideways) {
            // Starts from the animation helper's shoulder and head angles when one is present,
            // otherwise from the bones' current angles.
            shoulderRotation = animHelper != null ? animHelper.ShoulderBoneRotation : shoulderBone.localRotation.eulerAngles;
            headRotation = animHelper != null ? animHelper.HeadBoneRotation : headBone.localRotation.eulerAngles;

            // Leaning is allowed only at or below half the normalized speed; faster movement eases
            // all three angles back to rest.
            if (normSpeed <= 0.5f) {
                float ls = 0f;
                if (Input.GetKey (KeyCode.Q)) {
                    ls = -1f;
                } else if (Input.GetKey (KeyCode.E)) {
                    ls = 1f;
                }
			
                // For example holding Q in first person sets the middle y target to 90 - 30 = 60
                // and the shoulder and head x targets to 30.
                float lsLimit = ((ct != null) && (ct.FirstPerson)) ? leanSidewaysFirstPersonLimit : leanSidewaysLimit;
                middleRotation.y = Mathf.LerpAngle (middleRotation.y, defaultMiddleRotation.y + ls * lsLimit, Time.deltaTime * leanSidewaysSpeed);
                shoulderRotation.x = Mathf.LerpAngle (shoulderRotation.x, -ls * lsLimit, Time.deltaTime * leanSidewaysSpeed);
                headRotation.x = Mathf.LerpAngle (headRotation.x, -ls * lsLimit, Time.deltaTime * leanSidewaysSpeed);
            } else {
                middleRotation.y = Mathf.LerpAngle (middleRotation.y, defaultMiddleRotation.y, Time.deltaTime * leanSidewaysSpeed);
                shoulderRotation.x = Mathf.LerpAngle (shoulderRotation.x, 0, Time.deltaTime * leanSidewaysSpeed);
                headRotation.x = Mathf.LerpAngle (headRotation.x, 0, Time.deltaTime * leanSidewaysSpeed);
            }

            updateShoulderBone = true;
            updateHeadBone = true;
        }
    }
    void LateUpdate() {
        if (GameManager.IsCustomBattleRuntime == false)
            return;

        if (isOn == false)
            return;

        // The hip is written before the animal check, so while riding it keeps its last angle
        // because Update stops changing it.
        if (moveLegsToDirection) {
            hipBone.localRotation = Quaternion.Euler(hipRotation);
        }

        if (isPlayer && movementController.CurrentAnimal != null)
            return;
        
        if (moveMiddleSideways || moveMiddleForward || leanSideways) {
            middleBone.localRotation = Quaternion.Euler (middleRotation);
            currentMiddleRot = middleRotation;
		
        }

        if (leanSideways) {
            if (updateShoulderBone)
                shoulderBone.localRotation = Quaternion.Euler (shoulderRotation);
            if (updateHeadBone)
                headBone.localRotation = Quaternion.Euler (headRotation);
        }
    }

    /// <summary>
    /// Places a new pivot at a fixed offset and rotation under the middle bone, then moves it up to
    /// the middle bone's parent, and hangs both upper legs from it so a single rotation swings the
    /// two legs together.
    /// </summary>
    void CreateHipBone() {
        // Create bones
        hipBone = new GameObject("HipBone").transform;
        hipBone.SetParent(middleBone);
        hipBone.transform.localPosition = new Vector3(0, -0.01227f, 0);
        hipBone.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
        hipBone.transform.localScale = Vector3.one;
        // SetParent keeps world placement by default, so the pivot stays where it was put under
        // the middle bone.
        hipBone.SetParent(hipBone.parent.parent);
        
        Transform rightLeg1 = UnitArmorizer.GetBone (gameObject, "LegRight 1");
        Transform leftLeg1 = UnitArmorizer.GetBone (gameObject, "LegLeft 1");
        // A leg bone that GetBone does not find is skipped by the null-conditional call.
        rightLeg1?.SetParent(hipBone);
        leftLeg1?.SetParent(hipBone);
    }

}
