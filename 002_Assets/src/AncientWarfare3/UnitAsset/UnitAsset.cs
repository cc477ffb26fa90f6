/*
 * Defines a ScriptableObject unit asset whose single serialized Data record gathers a unit's
 * health and damage values, its UnitType, one settings struct per AI role and its equipment data.
 * Each settings struct is serializable and defines a field-by-field == that its Equals(object)
 * reuses after a type check and unboxing. Data's own == chains through all of those nested
 * operators plus the equipment data's ==, so two records match only when every block matches.
 * PassiveUnitSettings also offers a Clone that rebuilds its bone-modification array so the copy
 * does not share that array with the source.
 */
using System;
using System.Collections.Generic;
using AncientWarfare3;
using AncientWarfare3.AW3AI;
using UnityEngine;

/// <summary>
/// Assigning data elsewhere copies its value-type fields, but GameObject, AnimationCurve and array
/// fields inside it still point at the same objects; PassiveUnitSettings.Clone is the only deeper
/// copy here, and only for its array.
/// </summary>
public class UnitAsset : ScriptableObject
{
    #region Class
    /// <summary>
    /// As a struct, its nested settings blocks are embedded rather than referenced, and every block
    /// is stored whatever UnitType is chosen.
    /// </summary>
    [Serializable]
    public struct Data
    {
        public float health;
        public bool canBePoisoned;
        public bool dontDismemberUntilLowHealth;
        public float damageMultiplier;
        /// <summary>
        /// Nothing in this struct links type to the settings blocks below; all of them are kept and
        /// compared regardless of the type set here.
        /// </summary>
        public UnitType type;
        /// <summary>
        /// Compared in == by Unity object identity, so two records pointing at different but
        /// identical prefabs are unequal.
        /// </summary>
        public GameObject customPrefab;


        /// AI Settings
        public BaseAISettings baseAISettings;
        public ModernAISettings modernAISettings;
        public GrenadeAISettings grenadeAISettings;
        public AdvancedAISettings advancedAISettings;
        public HealerAISettings healerAISettings;
        public LadderAISettings ladderAISettings;
        public ThrowerAISettings throwerAISettings;
        public PassiveUnitSettings passiveUnitSettings;


        /// Equipment
        public UnitEquipment.UnitEquipmentData equipmentData;


        #region Equality & Mitglieder
        /// <summary>
        /// health and damageMultiplier use exact float equality, so 1.0 and 0.99999 differ. Nested
        /// blocks go through their own == operators, so a field a nested operator ignores is
        /// ignored here too, and a new Data field must be added to this chain or records differing
        /// only in it compare equal.
        /// </summary>
        public static bool operator ==(Data a, Data b)
        {
            return a.health == b.health &&
                   a.canBePoisoned == b.canBePoisoned &&
                   a.dontDismemberUntilLowHealth == b.dontDismemberUntilLowHealth &&
                   a.damageMultiplier == b.damageMultiplier &&
                   a.type == b.type &&
                   a.customPrefab == b.customPrefab &&

                   a.baseAISettings == b.baseAISettings &&
                   a.modernAISettings == b.modernAISettings &&
                   a.grenadeAISettings == b.grenadeAISettings &&
                   a.advancedAISettings == b.advancedAISettings &&
                   a.healerAISettings == b.healerAISettings &&
                   a.ladderAISettings == b.ladderAISettings &&
                   a.throwerAISettings == b.throwerAISettings &&
                   a.passiveUnitSettings == b.passiveUnitSettings &&

                   a.equipmentData == b.equipmentData;
        }
        public static bool operator !=(Data a, Data b) => !(a == b);

        /// <summary>
        /// The is test is false for null and for any other type, including the nested settings
        /// structs, so those return false instead of failing on the cast.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Data))
                return false;

            return this == (Data)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct BaseAISettings
    {
        public PriorityQueue priorityQueue;
        public float followDistance;
        public float attackDistance;
        public bool forceMinAttackDistance;
        public float minAttackDistance;
        public float movementSpeed;
        public float fieldOfView;


        /// <summary>
        /// Copies each argument unchecked, so a minAttackDistance above attackDistance or a
        /// negative speed is stored as given.
        /// </summary>
        public BaseAISettings(PriorityQueue priorityQueue, float followDistance, float attackDistance, bool forceMinAttackDistance, float minAttackDistance, float movementSpeed, float fieldOfView)
        {
            this.priorityQueue = priorityQueue;
            this.followDistance = followDistance;
            this.attackDistance = attackDistance;
            this.forceMinAttackDistance = forceMinAttackDistance;
            this.minAttackDistance = minAttackDistance;
            this.movementSpeed = movementSpeed;
            this.fieldOfView = fieldOfView;
        }


        #region Equality
        /// <summary>
        /// priorityQueue uses whatever == its own type defines; the distances, speed, flags and
        /// fieldOfView are compared exactly, so any change to one makes the settings unequal.
        /// </summary>
        public static bool operator ==(BaseAISettings a, BaseAISettings b)
        {
            return a.priorityQueue == b.priorityQueue &&
                   a.followDistance == b.followDistance &&
                   a.attackDistance == b.attackDistance &&
                   a.forceMinAttackDistance == b.forceMinAttackDistance &&
                   a.minAttackDistance == b.minAttackDistance &&
                   a.movementSpeed == b.movementSpeed &&
                   a.fieldOfView == b.fieldOfView;
        }
        public static bool operator !=(BaseAISettings a, BaseAISettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is BaseAISettings))
                return false;

            return this == (BaseAISettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct ModernAISettings
    {
        public Vector2 shootInterval;
        public bool calcShootCurve;
        public bool useBayonet;


        /// <summary>
        /// useBayonet has no parameter but a struct constructor must still assign it, so it starts
        /// as false and has to be set on the returned value when needed.
        /// </summary>
        public ModernAISettings(Vector2 shootInterval, bool calcShootCurve)
        {
            this.shootInterval = shootInterval;
            this.calcShootCurve = calcShootCurve;
            useBayonet = false;
        }


        #region Equality
        /// <summary>
        /// Unity's Vector2 == treats vectors within a tiny distance of each other as equal, unlike
        /// the exact bool comparisons beside it.
        /// </summary>
        public static bool operator ==(ModernAISettings a, ModernAISettings b)
        {
            return a.shootInterval == b.shootInterval &&
                   a.calcShootCurve == b.calcShootCurve &&
                   a.useBayonet == b.useBayonet;
        }
        public static bool operator !=(ModernAISettings a, ModernAISettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is ModernAISettings))
                return false;

            return this == (ModernAISettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct GrenadeAISettings
    {
        /// <summary>
        /// Prefab reference; == below compares it by Unity object identity and treats a destroyed
        /// object like null.
        /// </summary>
        public GameObject grenadePrefab;
        public Vector2 throwTimerRange;
        public bool calcUnitHeight;
        public float throwForceMultiplier;
        public bool waitUntilPreviousObjectHasBeenDestroyed;


        public GrenadeAISettings(GameObject grenadePrefab, Vector2 throwTimerRange, bool calcUnitHeight, float throwForceMultiplier, bool waitUntilPreviousObjectHasBeenDestroyed)
        {
            this.grenadePrefab = grenadePrefab;
            this.throwTimerRange = throwTimerRange;
            this.calcUnitHeight = calcUnitHeight;
            this.throwForceMultiplier = throwForceMultiplier;
            this.waitUntilPreviousObjectHasBeenDestroyed = waitUntilPreviousObjectHasBeenDestroyed;
        }


        #region Equality
        /// <summary>
        /// The prefab compares by identity, throwTimerRange with Unity's tolerant Vector2 ==, the
        /// multiplier as an exact float, and the two flags directly.
        /// </summary>
        public static bool operator ==(GrenadeAISettings a, GrenadeAISettings b)
        {
            return a.grenadePrefab == b.grenadePrefab &&
                   a.throwTimerRange == b.throwTimerRange &&
                   a.calcUnitHeight == b.calcUnitHeight &&
                   a.throwForceMultiplier == b.throwForceMultiplier &&
                   a.waitUntilPreviousObjectHasBeenDestroyed == b.waitUntilPreviousObjectHasBeenDestroyed;

        }
        public static bool operator !=(GrenadeAISettings a, GrenadeAISettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is GrenadeAISettings))
                return false;

            return this == (GrenadeAISettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct AdvancedAISettings
    {
        public Vector2 shootInterval;

        public AdvancedAISettings(Vector2 shootInterval)
        {
            this.shootInterval = shootInterval;
        }


        #region Equality
        public static bool operator ==(AdvancedAISettings a, AdvancedAISettings b)
        {
            return a.shootInterval == b.shootInterval;
        }
        public static bool operator !=(AdvancedAISettings a, AdvancedAISettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is AdvancedAISettings))
                return false;

            return this == (AdvancedAISettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct HealerAISettings
    {
        /// <summary>
        /// Stored as passed, with no sign or range check, and compared with exact float equality.
        /// </summary>
        public float healAmount;

        public HealerAISettings(float healAmount)
        {
            this.healAmount = healAmount;
        }


        #region Equality
        public static bool operator ==(HealerAISettings a, HealerAISettings b)
        {
            return a.healAmount == b.healAmount;
        }
        public static bool operator !=(HealerAISettings a, HealerAISettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is HealerAISettings))
                return false;

            return this == (HealerAISettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct LadderAISettings
    {
        public GameObject ladderPrefab;

        public LadderAISettings(GameObject ladderPrefab)
        {
            this.ladderPrefab = ladderPrefab;
        }


        #region Equality
        public static bool operator ==(LadderAISettings a, LadderAISettings b)
        {
            // True when both reference the same prefab object, or when both are null or destroyed,
            // per UnityEngine.Object's == overload.
            return a.ladderPrefab == b.ladderPrefab;
        }
        public static bool operator !=(LadderAISettings a, LadderAISettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is LadderAISettings))
                return false;

            return this == (LadderAISettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct ThrowerAISettings
    {
        /// <summary>
        /// Unity stores this enum by integer value, Axe as 0 and Spear as 1, so reordering the
        /// entries would switch the type read from existing assets.
        /// </summary>
        public enum ThrowerAnimType
        {
            Axe, Spear
        }


        public Vector2 throwInterval;
        public GameObject throwPrefab;
        /// <summary>
        /// Rotation is kept as a Vector3, not a Quaternion; both vectors are compared with Unity's
        /// tolerant Vector3 ==.
        /// </summary>
        public Vector3 throwObjectPosition, throwObjectRotation;
        /// <summary>
        /// AnimationCurve is a reference type, so copies of this struct share one curve object.
        /// </summary>
        public AnimationCurve flyCurve;
        public ThrowerAnimType animType;


        public ThrowerAISettings(Vector2 throwInterval, GameObject throwPrefab, Vector3 throwObjectPosition, Vector3 throwObjectRotation, AnimationCurve flyCurve, ThrowerAnimType animType)
        {
            this.throwInterval = throwInterval;
            this.throwPrefab = throwPrefab;
            this.throwObjectPosition = throwObjectPosition;
            this.throwObjectRotation = throwObjectRotation;
            this.flyCurve = flyCurve;
            this.animType = animType;
        }


        #region Equality
        /// <summary>
        /// flyCurve is left out of this comparison, so settings differing only in their curve
        /// compare equal.
        /// </summary>
        public static bool operator ==(ThrowerAISettings a, ThrowerAISettings b)
        {
            return a.throwInterval == b.throwInterval &&
                   a.throwPrefab == b.throwPrefab &&
                   a.throwObjectPosition == b.throwObjectPosition &&
                   a.throwObjectRotation == b.throwObjectRotation &&
                   a.animType == b.animType;
        }
        public static bool operator !=(ThrowerAISettings a, ThrowerAISettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is ThrowerAISettings))
                return false;

            return this == (ThrowerAISettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion
    }

    [Serializable]
    public struct PassiveUnitSettings
    {
        /// <summary>
        /// Both animation names are compared with string ==, which matches by value and is
        /// case-sensitive.
        /// </summary>
        public string animationName;
        public GameObject rightHandItemPrefab, leftHandItemPrefab, noneHandItemPrefab;
        public string legAnimationName;
        /// <summary>
        /// Copying the struct shares this array, which is why Clone below builds a new one.
        /// </summary>
        public PassiveUnitController.BoneModification[] boneModifications;

        /// <summary>
        /// The flag and both offsets are compared independently, so differing offsets make settings
        /// unequal even when modifyArmature is false.
        /// </summary>
        public bool modifyArmature;
        public Vector3 armaturePositionOffset;
        public Vector3 armatureRotationOffset;

        public bool cantFlee, isLying;


        public PassiveUnitSettings(string animationName, GameObject rightHandItemPrefab, GameObject leftHandItemPrefab, GameObject noneHandItemPrefab, string legAnimationName, PassiveUnitController.BoneModification[] boneModifications, bool modifyArmature, Vector3 armaturePositionOffset, Vector3 armatureRotationOffset, bool cantFlee, bool isLying)
        {
            this.animationName = animationName;
            this.rightHandItemPrefab = rightHandItemPrefab;
            this.leftHandItemPrefab = leftHandItemPrefab;
            this.noneHandItemPrefab = noneHandItemPrefab;
            this.legAnimationName = legAnimationName;
            this.boneModifications = boneModifications;
            this.modifyArmature = modifyArmature;
            this.armaturePositionOffset = armaturePositionOffset;
            this.armatureRotationOffset = armatureRotationOffset;
            this.cantFlee = cantFlee;
            this.isLying = isLying;
        }


        #region Equality
        /// <summary>
        /// Every field except boneModifications is compared, so settings whose arrays differ, or
        /// where one array is null, still compare equal when the rest matches.
        /// </summary>
        public static bool operator ==(PassiveUnitSettings a, PassiveUnitSettings b)
        {
            return a.animationName == b.animationName &&
                   a.rightHandItemPrefab == b.rightHandItemPrefab &&
                   a.leftHandItemPrefab == b.leftHandItemPrefab &&
                   a.noneHandItemPrefab == b.noneHandItemPrefab &&
                   a.legAnimationName == b.legAnimationName &&
                   a.modifyArmature == b.modifyArmature &&
                   a.armaturePositionOffset == b.armaturePositionOffset &&
                   a.armatureRotationOffset == b.armatureRotationOffset &&
                   a.cantFlee == b.cantFlee &&
                   a.isLying == b.isLying;
        }
        public static bool operator !=(PassiveUnitSettings a, PassiveUnitSettings b) => !(a == b);

        public override bool Equals(object obj)
        {
            if (!(obj is PassiveUnitSettings))
                return false;

            return this == (PassiveUnitSettings)obj;
        }
        public override int GetHashCode() => base.GetHashCode();
        #endregion


        #region Clone
        /// <summary>
        /// Returns a copy with a fresh boneModifications array filled with each element's own
        /// Clone; prefab references and strings pass through unchanged and the offsets and flags
        /// are copied as values.
        /// </summary>
        internal PassiveUnitSettings Clone()
        {
            // A null source array stays null; otherwise the new array has the same length, e.g. 3
            // modifications give a new 3-slot array and an empty array gives a new empty array.
            var boneModifications = this.boneModifications == null ? null : new PassiveUnitController.BoneModification[this.boneModifications.Length];

            // The null test in the loop condition skips the loop for a null array; slot i receives
            // the clone of source slot i, keeping the order.
            for (int i = 0; boneModifications != null && i < boneModifications.Length; i++)
                boneModifications[i] = this.boneModifications[i].Clone();

            // Going through the constructor sets every field; passing the local array rather than
            // this.boneModifications is what separates the copy from the source.
            return new PassiveUnitSettings(this.animationName,
                this.rightHandItemPrefab,
                this.leftHandItemPrefab,
                this.noneHandItemPrefab,
                this.legAnimationName,
                boneModifications,
                this.modifyArmature,
                this.armaturePositionOffset,
                this.armatureRotationOffset,
                this.cantFlee,
                this.isLying);
        }
        #endregion
    }
    #endregion


    #region Data
    /// <summary>
    /// The asset's whole configuration, serialized with the ScriptableObject.
    /// </summary>
    public Data data;
    #endregion


    #region Types
    /// <summary>
    /// Values are explicit and Unity stores enum fields as integers, so existing assets keep their
    /// meaning only while these numbers stay unchanged.
    /// </summary>
    public enum UnitType
    {
        Custom = 0,
        Ancient = 1,
        Modern = 2,
        Grenade = 3,
        Healer = 4,
        Ladder = 5,
        Thrower = 6,

        /// <summary>
        /// Numbering jumps from 6 to 14; an asset holding 7 to 13 reads back as an unnamed UnitType
        /// value rather than failing.
        /// </summary>
        Skeleton = 14,
        Advanced = 15,
        PassiveUnit = 16
    }
    #endregion
}
