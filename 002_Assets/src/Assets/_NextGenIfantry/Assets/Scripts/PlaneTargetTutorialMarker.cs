/*
 * Removes this marker when any collider whose root holds a Unit enters its trigger.
 */
using System;
using UnityEngine;

public class PlaneTargetTutorialMarker : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.transform.root.GetComponent<Unit>() != null)
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}
