// Stand-in for the Unity engine (UnityEngine.LayerMask): real; Unity's builtin layers and fixed numbers for the game's layers.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        // Builtin layers 0-5, then the layer names the game passes to NameToLayer/GetMask (ModernWeapon is set as 27 by number too).
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "TerrainPlane", "Character_MovementCollider", "EnvironmentObjects", "PlacementLayer", "CharacterPreviewLayer",
            "Character_ArmatureCollider", "MovementColliderDetectionOnly", "OwnHelmetLayer", "LandMovementObstacle",
            "Weapon_HelpCollider", "SupportEquipment", "Projectile_Collider", "CustomUnitCreatorHiddenLayer", "Armor",
            "ShipCollisionLayer", "Shield_Layer", "PlaneAvoidanceLayer", "FogVolume", "EquipmentPlacementLayer",
            "ModernWeapon", "Default_IgnoreVisiblityTest", null, null, null
        };

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// Layer numbers come from the fixed table above, not from the project's layer settings as
        /// in Unity.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
