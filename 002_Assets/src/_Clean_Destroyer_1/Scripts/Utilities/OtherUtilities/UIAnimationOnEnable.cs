/*
 * Replays the object's Animation every time the object becomes enabled.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class UIAnimationOnEnable : MonoBehaviour
{
    void OnEnable()
    {
        gameObject.GetComponent<Animation>().Play();
    }
}
