/*
 * Serializable data for a player-made campaign: its metadata, an ordered list of levels that each
 * carry battle data and optional equipment rules, and flags for the arsenal and for carrying
 * health between levels. The panels pick a level by the save's levelIndex, and DrawCampaignPanel
 * copies unlockedInventoryData into a new save.
 */
using UnityEngine;

[System.Serializable]
public class Campaign
{
    public string name;
    public string description;
    public int version;
    public string author;

    /// <summary>
    /// This field is not written to the XML. The workshop item id is assigned to it after loading,
    /// and the progress save file is named after it.
    /// </summary>
    [System.NonSerialized]
    public ulong id;

    public CampaignLevel[] levels;

    public bool playerHasArsenal = true;
    public ArsenalInventoryPanel.ArsenalInventoryData unlockedInventoryData = new ArsenalInventoryPanel.ArsenalInventoryData();
    public bool keepHealthFromPreviousLevel = true;

    [System.Serializable]
    public class CampaignLevel
    {
        public string name;
        public string description;
        public CustomBattleData levelData;

        public bool forcePlayerEquipment = false;
        public EquipmentRestrictions playerEquipmentRestrictions = new EquipmentRestrictions();
        public EquipmentPanel.EquipmentPanelData forcedEquipment = new EquipmentPanel.EquipmentPanelData();
    }

    [System.Serializable]
    public class EquipmentRestrictions
    {
        public Unit.UnitEra[] allowedEras;
        public bool allowRanged = true;
        public bool allowMelee = true;
        public bool allowGrenades = true;
        public bool allowSupportEquipment = true;
        public bool allowHelmets = true;
        public bool allowChestPlates = true;
        public bool allowArmPlates = true;

        /// <summary>
        /// Starts with nine eras allowed, and every flag above defaults to true.
        /// </summary>
        public EquipmentRestrictions()
        {
            allowedEras = new Unit.UnitEra[] { Unit.UnitEra.Apocalypse, Unit.UnitEra.Future, Unit.UnitEra.HighCulture, Unit.UnitEra.Medieval, Unit.UnitEra.Modern, Unit.UnitEra.StoneAge, Unit.UnitEra.WildWest, Unit.UnitEra.WWI, Unit.UnitEra.WWII };
        }
    }
}
