using UnityEngine;

// The camera's night vision image effect, switched on by CameraImageEffects; it only renders, which the engine does.
public class NightVision : MonoBehaviour
{
}
