/*
 * Attaches picked-up armor pieces to a character's slot bones and reports what is worn.
 * EquipEquipment branches on the object's receivable type: the Armor already found under that slot
 * is reset, then the new piece is parented to the bone, given its stored local position and
 * rotation, and made kinematic without gravity so it moves with the bone. Arm and leg plates are
 * duplicated so the picked-up object goes on the left limb and the copy, marked isRightPlate, on
 * the right. GetEquipmentNames reads the same slots back to build a list of names and types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CharacterArmorBones : MonoBehaviour {
    public Transform head_end;
    public Transform middle;
    public Transform rightArm;
    public Transform leftArm;
    public Transform rightLeg;
    public Transform leftLeg;

    public void EquipEquipment(IReceivableObject obj) {
        if(obj.GetReceivableObjectType() == IReceivableObjectType.Helmet) {
            // The helmet currently worn is whatever GetComponentInFirstChildRow finds on head_end;
            // it is reset before the new one takes the slot.
            Armor head = head_end.GetComponentInFirstChildRow<Armor>();
            if (head != null) {
                head.ResetArmor();
            }

            head = obj.GetGameObject().GetComponent<Armor>();
            if(head != null) { 
                head.transform.SetParent(head_end);
                head.transform.localPosition = head.defaultPosition;
                head.transform.localRotation = Quaternion.Euler(head.defaultRotation);
                if(head.Rb != null) {
                    head.Rb.useGravity = false;
                    head.Rb.isKinematic = true;
                }
            
                // Only in first person is the helmet moved to the OwnHelmetLayer layer and stored
                // on CameraTarget.Instance.helmet; in third person its layer is left unchanged.
                if(CameraTarget.Instance.FirstPerson) {
                    head.gameObject.layer = LayerMask.NameToLayer("OwnHelmetLayer");
                    CameraTarget.Instance.helmet = head.gameObject;
                }
            }

        } else if(obj.GetReceivableObjectType() == IReceivableObjectType.ChestPlate) {

            Armor chest = middle.GetComponentInFirstChildRow<Armor>();
            if (chest != null) {
                chest.ResetArmor();
            }
            
            chest = obj.GetGameObject().GetComponent<Armor>();
            if(chest != null) {
                chest.transform.SetParent(middle);
                chest.transform.localPosition = chest.defaultPosition;
                chest.transform.localRotation = Quaternion.Euler(chest.defaultRotation);
                if(chest.Rb != null) {
                    chest.Rb.useGravity = false;
                    chest.Rb.isKinematic = true;
                }

            }

        } else if(obj.GetReceivableObjectType() == IReceivableObjectType.ArmPlate) {
            
            Armor left1Armor = leftArm.GetComponentInFirstChildRow<Armor>();
            if (left1Armor != null) {
                left1Armor.ResetArmor();
            }
            
            Armor right1Armor = rightArm.GetComponentInFirstChildRow<Armor>();
            if (right1Armor != null) {
                right1Armor.ResetArmor();
            }
            
            Armor l1pa = obj.GetGameObject().GetComponent<Armor>();
            // The copy is made from the picked-up plate before the loop and becomes the right-side
            // piece.
            Armor r1pa = GameObject.Instantiate(l1pa.gameObject).GetComponent<Armor>();

            bool isRight;
            for (int i = 0; i < 2; i++) {
                // The first pass places the original on the left limb; the second switches to the
                // copy and marks it as the right plate.
                if(i == 1) {
                    l1pa = r1pa;
                    l1pa.isRightPlate = true;
                }

                isRight = i == 1;
                if (l1pa != null) {
                    l1pa.transform.SetParent (!isRight ? leftArm : rightArm);
                    // The right side takes rightArmPosition and rightArmRotation instead of the
                    // default pose.
                    l1pa.transform.localPosition = !isRight ? l1pa.defaultPosition : l1pa.rightArmPosition;
                    l1pa.transform.localRotation = Quaternion.Euler (!isRight ? l1pa.defaultRotation : l1pa.rightArmRotation);

                    if (l1pa.Rb != null) {
                        l1pa.Rb.useGravity = false;
                        l1pa.Rb.isKinematic = true;
                    }
                }
            }
        } else if(obj.GetReceivableObjectType() == IReceivableObjectType.LegPlate) {
            
            Armor left1Armor = leftLeg.GetComponentInFirstChildRow<Armor>();
            if (left1Armor != null) {
                left1Armor.ResetArmor();
            }
            
            Armor right1Armor = rightLeg.GetComponentInFirstChildRow<Armor>();
            if (right1Armor != null) {
                right1Armor.ResetArmor();
            }
            
            Armor l1pa = obj.GetGameObject().GetComponent<Armor>();
            Armor r1pa = GameObject.Instantiate(l1pa.gameObject).GetComponent<Armor>();

            bool isRight;
            for (int i = 0; i < 2; i++) {
                if(i == 1) {
                    l1pa = r1pa;
                    l1pa.isRightPlate = true;
                }

                isRight = i == 1;
                if (l1pa != null) {
                    l1pa.transform.SetParent (!isRight ? leftLeg : rightLeg);
                    // The right leg copy also takes its pose from the rightArmPosition and
                    // rightArmRotation fields.
                    l1pa.transform.localPosition = !isRight ? l1pa.defaultPosition : l1pa.rightArmPosition;
                    l1pa.transform.localRotation = Quaternion.Euler (!isRight ? l1pa.defaultRotation : l1pa.rightArmRotation);

                    if (l1pa.Rb != null) {
                        l1pa.Rb.useGravity = false;
                        l1pa.Rb.isKinematic = true;
                    }
                }
            }
        }
            
        
    }
    
    /// <summary>
    /// Returns one name and type entry per filled slot, or an empty list when nothing is found;
    /// "(Clone)", which Unity appends to instantiated objects, is removed from names.
    /// </summary>
    public List<(string,EquipmentDatabase.EquipmentType[])> GetEquipmentNames() {
        List<(string,EquipmentDatabase.EquipmentType[])> names = new List<(string, EquipmentDatabase.EquipmentType[])>();

        Armor helmet = head_end.GetComponentInFirstChildRow<Armor>();
        if (helmet != null) {
            names.Add((helmet.name.Replace("(Clone)", ""), new[]{EquipmentDatabase.EquipmentType.Helmet}));
        }

        Armor chestPlate = middle.GetComponentInFirstChildRow<Armor>();
        if (chestPlate != null) {
            names.Add((chestPlate.name.Replace("(Clone)", ""), new[]{EquipmentDatabase.EquipmentType.ChestPlate}));
        }

        // Arm plates are read from the left arm only, so the pair gives a single entry.
        Armor armPlate = leftArm.GetComponentInFirstChildRow<Armor>();
        if (armPlate != null) {
            names.Add((armPlate.name.Replace("(Clone)", ""), new[]{EquipmentDatabase.EquipmentType.ArmPlate}));
        }
        return names;
    }
}
