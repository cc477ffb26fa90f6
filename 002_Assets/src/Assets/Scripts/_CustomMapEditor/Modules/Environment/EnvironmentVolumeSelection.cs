/*
 * When the percentage control changes, every terrain ambient audio source is set to its stored
 * base volume times the control's value. For example, a base of 0.8 at a value of 0.5 plays at
 * 0.4; entries with a null source are skipped.
 */
using UnityEngine;

public class EnvironmentVolumeSelection : MonoBehaviour
{
    void Start()
    {
        GetComponent<UI_PercentageSelection>().onValueChanged += delegate
        {
            // Change volume of all ambient environment audiosources
            if (CustomTerrain.Instance != null && CustomTerrain.Instance.audioSources != null)
            {
                for (int j = 0; j < CustomTerrain.Instance.audioSources.Count; j++)
                {
                    if (CustomTerrain.Instance.audioSources[j].Item1 != null)
                        CustomTerrain.Instance.audioSources[j].Item1.volume = CustomTerrain.Instance.audioSources[j].Item2 * GetComponent<UI_PercentageSelection>().Value;
                }
            }
        };
    }
}
