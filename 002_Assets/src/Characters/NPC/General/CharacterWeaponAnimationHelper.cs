/*
 * Lets a character's head and upper body pitch with vertical mouse movement. Init, run from Awake,
 * inserts a Shoulder transform and an ArmHook transform under the middle bone and moves both arm
 * bones beneath them, so turning the shoulder swings both arms together. Update reads the current
 * angles, then either adds the mouse delta in first person or aim mode or eases the angles back to
 * zero, and clamps them. LateUpdate writes them back after animation has posed the bones.
 */
using UnityEngine;

public class CharacterWeaponAnimationHelper : MonoBehaviour
{
    CharacterHelpComponent helpComponent;
    Transform middleBone;
    Transform shoulderBone;
    Transform rightArmBone;
    Transform leftArmBone;
    Transform headBone;

    Vector3 middleBoneRotation;
    Vector3 shoulderBoneRotation;
    Vector3 rightArmBoneRotation;
    Vector3 leftArmBoneRotation;
    Vector3 headBoneRotation;

    private static readonly Vector3 defaultShoulderRotation = Vector3.zero;
    private static readonly Vector3 defaultHeadRotation = Vector3.zero;

    public Vector3 HeadBoneRotation => headBoneRotation;
    public Vector3 ShoulderBoneRotation => shoulderBoneRotation;

    private void Awake()
    {
        helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
        Init();
    }

    private void Update()
    {
        // The angles are read every frame, so the stored values start from the animated pose
        // before they are changed.
        headBoneRotation = headBone.localEulerAngles;
        shoulderBoneRotation = shoulderBone.localEulerAngles;
        if (GameManager.IsCustomBattleEditor)
        {
            return;
        }
        if (transform.root != null)
        {
            // Input is skipped while the character sits under an AirVehicle or WarPlane root. The
            // angles then stay as read, so LateUpdate leaves the pose unchanged.
            if (transform.root != transform && (transform.root.tag == "AirVehicle" || transform.root.tag == "WarPlane"))
            {
                return;
            }
        }
        if (PauseMenu.Instance != null && PauseMenu.Instance.isActive)
        {
            return;
        }
        // The vertical mouse delta is scaled by sensitivity, a fixed 1/60 step and 7.5, not by
        // frame time.
        float dif = Input.GetAxis("Mouse Y") * (1f / 60f) * Settings.mouseSensitivity * 7.5f;
        if (CameraTarget.Instance != null && (CameraTarget.Instance.FirstPerson || CameraTarget.Instance.IsAiming))
        {
            headBoneRotation.z -= dif;
            shoulderBoneRotation.z -= dif;
        }
        else
        {
            headBoneRotation.z = Mathf.LerpAngle(headBoneRotation.z, defaultHeadRotation.z, Time.deltaTime * 10);
            shoulderBoneRotation.z = Mathf.LerpAngle(shoulderBoneRotation.z, defaultShoulderRotation.z, Time.deltaTime * 10);
        }
        headBoneRotation.z = Mathp.NormalizeAngle(headBoneRotation.z);
        shoulderBoneRotation.z = Mathp.NormalizeAngle(shoulderBoneRotation.z);
        // Angles strictly between 55 and 305 are pulled to the nearer limit. For example, 100
        // gives a DeltaAngle of -100, so it becomes 55; 250 gives 110, so it becomes 305.
        if (headBoneRotation.z > 55f && headBoneRotation.z < 305)
        {
            float delta = Mathf.DeltaAngle(headBoneRotation.z, 0);
            headBoneRotation.z = delta < 0 ? 55 : 305;
        }
        if (shoulderBoneRotation.z > 55f && shoulderBoneRotation.z < 305)
        {
            float delta = Mathf.DeltaAngle(shoulderBoneRotation.z, 0);
            shoulderBoneRotation.z = delta < 0 ? 55 : 305;
        }
    }

    private void LateUpdate()
    {
        headBone.localRotation = Quaternion.Euler(headBoneRotation);
        shoulderBone.localRotation = Quaternion.Euler(shoulderBoneRotation);
    }

    private void Init()
    {
        var bones = gameObject.GetComponent<CharacterArmorBones>();

        middleBone = bones.middle;
        rightArmBone = bones.rightArm;
        leftArmBone = bones.leftArm;
        headBone = bones.head_end.parent;

        var armHook = new GameObject("ArmHook").transform;
        armHook.SetParent(middleBone);
        armHook.transform.localScale = Vector3.one;
        armHook.transform.localRotation = Quaternion.identity;
        armHook.transform.localPosition = Vector3.zero;

        shoulderBone = new GameObject("Shoulder").transform;
        shoulderBone.transform.SetParent(middleBone);
        shoulderBone.transform.localScale = Vector3.one;
        shoulderBone.transform.localRotation = Quaternion.identity;
        // The shoulder pivot sits midway between the two arm bones' local positions.
        shoulderBone.transform.localPosition = (rightArmBone.localPosition + leftArmBone.localPosition) / 2f;


        // SetParent keeps world poses by default, so the arms and ArmHook don't jump when
        // regrouped. Afterwards, rotating Shoulder moves both arms.
        rightArmBone.SetParent(armHook);
        leftArmBone.SetParent(armHook);
        armHook.transform.SetParent(shoulderBone);
    }
}
