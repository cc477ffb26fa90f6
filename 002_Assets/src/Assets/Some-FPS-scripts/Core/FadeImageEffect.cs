using UnityEngine;

// The camera's screen fade image effect; it only renders, which the engine does.
public class FadeImageEffect : MonoBehaviour
{
}
