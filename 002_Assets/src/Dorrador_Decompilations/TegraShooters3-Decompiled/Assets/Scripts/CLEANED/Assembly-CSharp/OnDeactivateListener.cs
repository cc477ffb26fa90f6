/*
 * Raises onDeactivate whenever this component or its GameObject is disabled, if anything has
 * subscribed.
 */
using UnityEngine;

public class OnDeactivateListener : MonoBehaviour
{
    public delegate void Deactivate();

    public event Deactivate onDeactivate;

    private void OnDisable()
    {
        if (this.onDeactivate != null)
        {
            this.onDeactivate();
        }
    }
}
