/*
 * Describes what a unit wears and carries, and keeps that description on the unit's GameObject.
 * UnitEquipmentData stores part ids, mount and siege settings and per-part colour arrays. It
 * compares by value over all its fields, and its Clone gives the copy its own arrays so the copy
 * can be edited without touching the source. IsDefaultUnit on the component and on the data both
 * report false for a horse, an elephant or a positive siege weapon id; the component also reports
 * false when it has no data. FaceEquipment entries compare by id and customColor only.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class UnitEquipment : MonoBehaviour
{
    /// <summary>
    /// Assigned by UnitDatabase when an instance is spawned; the null check in IsDefaultUnit covers
    /// the case where nothing was assigned.
    /// </summary>
    public UnitEquipmentData data;

    public bool IsDefaultUnit
    {
        get
        {
            if (data == null || data.useHorse || data.useElephant || data.siegeWeaponPrefab > 0)
                return false;
            else
                return true;
        }
    }

    [Serializable]
    public class UnitEquipmentData : ICloneable
    {
        public int weaponId;
        public int shieldId;
        public int helmetId;
        public int chestPlateId;
        public int armPlateId;
        public int lowerArmPlateId;

        public int legPlateId;
        public int lowerLegPlateId;

        public bool useHorse;
        public bool useElephant;
        /// <summary>
        /// Only values above 0 count as a siege weapon in IsDefaultUnit and
        /// CannotBeUsedInSpawnerAndTransportVehicle, so 0 and negative values both mean none.
        /// </summary>
        public int siegeWeaponPrefab;

        public bool lap;
        public bool ulp;
        public bool dw;
        public bool ignoreAnimationController;//To use with AnimationEventController

        public int bodyClothingId;
        public int legClothingId;
        public int feetClothingId;
        public bool customBodyClothingColor;
        public SerializableColor[] bcColors;
        public bool customLegClothingColor;
        public SerializableColor[] lcColors;
        public bool customFeetClothingColor;
        public SerializableColor[] fcColors;

        public FaceEquipment[] faceEquipments;

        public int gloveClothingId;
        public bool customGloveClothingColor;
        public SerializableColor[] gcColors;

        public int backpackClothingId;
        public bool customBackpackClothingColor;
        public SerializableColor[] bpColors;

        public SerializableColor[] helmetColors;
        public SerializableColor[] chestPlateColors;
        public SerializableColor[] armPlateColors;
        public SerializableColor[] lowerArmPlateColors;

        public SerializableColor[] legPlateColors;
        public SerializableColor[] lowerLegPlateColors;

        public bool IsDefaultUnit
        {
            get
            {
                if (useHorse || useElephant || siegeWeaponPrefab > 0)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Clothing, glove and backpack ids default to -1 here, while the parameterless constructor
        /// leaves every id at 0. gloveId and backpackId fill gloveClothingId and
        /// backpackClothingId.
        /// </summary>
        public UnitEquipmentData(int weaponId, int shieldId, int helmetId, int chestPlateId, int armPlateId, int lowerArmPlateId, int legPlateId, int lowerLegPlateId, int bodyClothingId = -1, int legClothingId = -1, int feetClothingId = -1, FaceEquipment[] faceEquipments = null, int gloveId = -1, int backpackId = -1)
        {
            this.weaponId = weaponId;
            this.shieldId = shieldId;
            this.helmetId = helmetId;
            this.chestPlateId = chestPlateId;
            this.armPlateId = armPlateId;
            this.lowerArmPlateId = lowerArmPlateId;
            this.legPlateId = legPlateId;
            this.lowerLegPlateId = lowerLegPlateId;
            this.bodyClothingId = bodyClothingId;
            this.legClothingId = legClothingId;
            this.feetClothingId = feetClothingId;
            this.faceEquipments = faceEquipments;
            this.gloveClothingId = gloveId;
            this.backpackClothingId = backpackId;
        }

        public UnitEquipmentData(){ }

        /// <summary>
        /// Delegates to the == operator, so the same value equality applies through Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this == (UnitEquipmentData)obj;
        }

        /// <summary>
        /// Value equality over every field. Two nulls are equal, and a null paired with a non-null
        /// is not. Face equipment lists must both be null, or have the same length with pairwise
        /// equal entries, so a null list and an empty one differ. Colour arrays are compared with
        /// ArrayExtensions.AreEqual.
        /// </summary>
        public static bool operator ==(UnitEquipmentData a, UnitEquipmentData b)
        {
            // XOR is true exactly when one side is null, which rules out a mixed pair before any
            // field is read.
            if (((object)a == null) ^ ((object)b == null))
                return false;

            if ((object)a == null && (object)b == null)
                return true;

            //Check face equipments
            bool faceEquipmentFlag = true;
            if (a.faceEquipments == null || b.faceEquipments == null)
            {
                //One is null, but not the other
                if(a.faceEquipments == null ^ b.faceEquipments == null)
                    faceEquipmentFlag = false;
            }
            else
            {
                //Check lengths
                if(a.faceEquipments.Length != b.faceEquipments.Length)
                    faceEquipmentFlag = false;
                else
                {
                    // The loop runs to the end even after a mismatch; the flag can only go from
                    // true to false.
                    for(int i = 0; i < a.faceEquipments.Length; i++)
                    {
                        if (a.faceEquipments[i] != b.faceEquipments[i])
                            faceEquipmentFlag = false;
                    }
                }
            }

            return a.weaponId == b.weaponId &&
                a.shieldId == b.shieldId &&
                a.helmetId == b.helmetId &&
                a.chestPlateId == b.chestPlateId &&
                a.armPlateId == b.armPlateId &&
                a.useHorse == b.useHorse &&
                a.useElephant == b.useElephant &&
                a.siegeWeaponPrefab == b.siegeWeaponPrefab &&
                a.lap == b.lap &&
                a.ulp == b.ulp &&
                a.dw == b.dw &&
                a.ignoreAnimationController == b.ignoreAnimationController &&
                a.bodyClothingId == b.bodyClothingId &&
                a.legClothingId == b.legClothingId &&
                a.feetClothingId == b.feetClothingId &&
                a.customBodyClothingColor == b.customBodyClothingColor &&
                a.customLegClothingColor == b.customLegClothingColor &&
                a.customFeetClothingColor == b.customFeetClothingColor &&
                faceEquipmentFlag && 
                a.gloveClothingId == b.gloveClothingId &&
                a.backpackClothingId == b.backpackClothingId &&
                a.lowerArmPlateId == b.lowerArmPlateId &&
                a.legPlateId == b.legPlateId &&
                a.lowerLegPlateId == b.lowerLegPlateId &&
                a.customGloveClothingColor == b.customGloveClothingColor &&
                a.customBackpackClothingColor == b.customBackpackClothingColor &&
                ArrayExtensions.AreEqual(a.bcColors, b.bcColors) &&
                ArrayExtensions.AreEqual(a.lcColors, b.lcColors) &&
                ArrayExtensions.AreEqual(a.fcColors, b.fcColors) &&
                ArrayExtensions.AreEqual(a.gcColors, b.gcColors) &&
                ArrayExtensions.AreEqual(a.bpColors, b.bpColors) &&
                ArrayExtensions.AreEqual(a.helmetColors, b.helmetColors) &&
                ArrayExtensions.AreEqual(a.chestPlateColors, b.chestPlateColors) &&
                ArrayExtensions.AreEqual(a.armPlateColors, b.armPlateColors) &&
                ArrayExtensions.AreEqual(a.lowerArmPlateColors, b.lowerArmPlateColors) &&
                ArrayExtensions.AreEqual(a.legPlateColors, b.legPlateColors) &&
                ArrayExtensions.AreEqual(a.lowerLegPlateColors, b.lowerLegPlateColors);
        }

        /// <summary>
        /// Same condition as a false IsDefaultUnit: a horse, an elephant, or a siege weapon id
        /// above 0.
        /// </summary>
        internal bool CannotBeUsedInSpawnerAndTransportVehicle()
        {
            return useHorse || useElephant || siegeWeaponPrefab > 0;
        }

        public static bool operator !=(UnitEquipmentData a, UnitEquipmentData b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies the value fields and gives the copy its own arrays. Array.Clone is shallow, so
        /// the FaceEquipment objects inside faceEquipments are the same objects the source holds.
        /// </summary>
        public object Clone()
        {
            var eq = new UnitEquipmentData();

            //Default
            eq.weaponId = this.weaponId;
            eq.shieldId = this.shieldId;
            eq.helmetId = this.helmetId;
            eq.chestPlateId = this.chestPlateId;
            eq.armPlateId = this.armPlateId;
            eq.lowerArmPlateId = this.lowerArmPlateId;
            eq.legPlateId = this.legPlateId;
            eq.lowerLegPlateId = this.lowerLegPlateId;


            eq.useHorse = this.useHorse;
            eq.useElephant = this.useElephant;
            eq.siegeWeaponPrefab = this.siegeWeaponPrefab;

            eq.lap = this.lap;
            eq.ulp = this.ulp;
            eq.dw = this.dw;
            eq.ignoreAnimationController = ignoreAnimationController;

            //Ids
            eq.bodyClothingId = this.bodyClothingId;
            eq.legClothingId = this.legClothingId;
            eq.feetClothingId = this.feetClothingId;
            eq.gloveClothingId = this.gloveClothingId;
            eq.backpackClothingId = this.backpackClothingId;

            //Custom colors
            eq.customBodyClothingColor = this.customBodyClothingColor;
            eq.customLegClothingColor = this.customLegClothingColor;
            eq.customFeetClothingColor = this.customFeetClothingColor;
            eq.customGloveClothingColor = this.customGloveClothingColor;
            eq.customBackpackClothingColor = this.customBackpackClothingColor;

            //Simple
            eq.faceEquipments = this.faceEquipments == null ? null : (FaceEquipment[])this.faceEquipments.Clone();

            //Colors
            if (this.bcColors != null)
                eq.bcColors = (SerializableColor[])this.bcColors.Clone();

            // Each colour array is copied only when present; a null source array leaves the copy's
            // field at its default of null.
            if (this.lcColors != null)
                eq.lcColors = (SerializableColor[])this.lcColors.Clone();

            if (this.fcColors != null)
                eq.fcColors = (SerializableColor[])this.fcColors.Clone();

            if (this.gcColors != null)
                eq.gcColors = (SerializableColor[])this.gcColors.Clone();

            if (this.bpColors != null)
                eq.bpColors = (SerializableColor[])this.bpColors.Clone();

            if (this.helmetColors != null)
                eq.helmetColors = (SerializableColor[])this.helmetColors.Clone();

            if (this.chestPlateColors != null)
                eq.chestPlateColors = (SerializableColor[])this.chestPlateColors.Clone();

            if (this.armPlateColors != null)
                eq.armPlateColors = (SerializableColor[])this.armPlateColors.Clone();

            if (this.lowerArmPlateColors != null)
                eq.lowerArmPlateColors = (SerializableColor[])this.lowerArmPlateColors.Clone();

            if (this.legPlateColors != null)
                eq.legPlateColors = (SerializableColor[])this.legPlateColors.Clone();

            if (this.lowerLegPlateColors != null)
                eq.lowerLegPlateColors = (SerializableColor[])this.lowerLegPlateColors.Clone();

            return eq;
        }

        /// <summary>
        /// One face item: an id, a custom colour flag and its colours.
        /// </summary>
        [Serializable]
        public class FaceEquipment : ICloneable
        {
            public int id;
            public bool customColor;
            public SerializableColor[] colors;

            public FaceEquipment(int id, bool customColor, SerializableColor[] colors)
            {
                this.id = id;
                this.customColor = customColor;
                this.colors = colors;
            }

            public FaceEquipment()
            {

            }

            /// <summary>
            /// Builds a new FaceEquipment with the same id and flag. The colors array is shared,
            /// not copied, so editing its elements affects both objects.
            /// </summary>
            public object Clone()
            {
                return new FaceEquipment(id, customColor, colors);
            }

            public override bool Equals(object obj)
            {
                return this == (FaceEquipment)obj;
            }

            /// <summary>
            /// Equal when both are null, or when both are non-null with the same id and
            /// customColor; colors are not compared.
            /// </summary>
            public static bool operator ==(FaceEquipment a, FaceEquipment b)
            {
                if ((object)a == null && (object)b == null)
                    return true;
                else if ((object)a == null && (object)b != null)
                    return false;
                else if ((object)a != null && (object)b == null)
                    return false;
                else
                    return a.id == b.id && a.customColor == b.customColor;
            }

            public static bool operator !=(FaceEquipment a, FaceEquipment b)
            {
                return !(a == b);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
