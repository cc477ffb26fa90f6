/*
 * Progress record for one campaign: current and unlocked level, inventory and health. Save writes
 * it as XML to CS_<id>.xml in the progress folder under the persistent data path and overwrites
 * any earlier file. The folder must already exist.
 */
using UnityEngine;

[System.Serializable]
public class CampaignSave
{
    public ulong id;
    public int levelIndex;
    public int unlockedIndex;
    public ArsenalInventoryPanel.ArsenalInventoryData inventoryData;
    public float hp;

    public void Save()
    {
        string defaultProgressSavePath = Application.persistentDataPath + CampaignsPanel.defaultProgressSavePath;
        using (System.IO.StreamWriter file = new System.IO.StreamWriter(defaultProgressSavePath + "CS_" + id + ".xml"))
        {
            System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(CampaignSave));
            writer.Serialize(file, this);
        }
    }
}
