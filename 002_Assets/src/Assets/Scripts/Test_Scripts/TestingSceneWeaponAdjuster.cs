using UnityEngine;

/// <summary>
/// Has no members; TestingScene only toggles its GameObject on and off.
/// </summary>
public class TestingSceneWeaponAdjuster : MonoBehaviour
{
}
