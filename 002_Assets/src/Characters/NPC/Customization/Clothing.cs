/*
 * Describes one piece of clothing: the bone or skinned area it attaches to, its local pose there,
 * its colouring and faction material options, and a perk it grants. On Start it applies the stored
 * pose, but only when the object is already parented. The context menu action copies the current
 * pose back into those fields for authoring.
 */
using UnityEngine;

public class Clothing : MonoBehaviour
{
    [Header("Positioning")]
    public ClothingBone clothingBone;
    public Vector3 localPosition;
    public Vector3 localRotation;
    public bool isSkinned;
    public SkinnedClothingArea skinnedArea;
    public int[] colorIndices;

    [Header("Rendering")]
    public bool allowColorChange = true;
    public bool useTextureChange;
    public int textureSlots;

    [Header("Faction")]
    public bool changeMaterialBasedOnUnit;
    public Material blueMaterial;
    public Material redMaterial;
    public Material noneMaterial;

    [Header("Other")]
    public Perks perks;

    public enum ClothingBone
    {
        Middle,
        RightArm,
        LeftArm,
        RightHand,
        LeftHand,
        RightLeg_1,
        LeftLeg_1,
        RightLeg_2,
        LeftLeg_2,
        LeftFoot,
        RightFoot,
        Head
    }

    public enum SkinnedClothingArea
    {
        Body,
        Legs
    }

    public enum Perks
    {
        None,
        GasResistance,
        NightVision,
        _10Strength,
        _20Strength
    }

    private void Start()
    {
        SetPosRot();
    }

    /// <summary>
    /// This does nothing without a parent, since the stored pose is relative to the attachment
    /// bone.
    /// </summary>
    public void SetPosRot()
    {
        if (transform.parent != null)
        {
            transform.localPosition = localPosition;
            transform.localRotation = Quaternion.Euler(localRotation);
        }
    }

    [ContextMenu("Copy Position & Rotation from Transform")]
    private void CopyPositionRotationFromTransform()
    {
        // The rotation is stored as Euler angles, matching how SetPosRot rebuilds it with
        // Quaternion.Euler.
        localPosition = transform.localPosition;
        localRotation = transform.localRotation.eulerAngles;
    }
}
