/*
 * Flags its GameObject in Awake so that Unity keeps it alive across scene loads.
 */
using UnityEngine;

public class DontDestroyThisOnLoad : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(base.gameObject);
    }
}
