using UnityEngine;

//carrier for the array of sound data
public class AncientWeaponSoundDataAsset : ScriptableObject
{
    /// <summary>
    /// Per-sound-type hit audio for melee weapons, stored as an asset.
    /// </summary>
    public GameManager.AncientWeaponSoundData[] data;
}
