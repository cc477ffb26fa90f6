/*
 * While a collider tagged ControlledPlayer stays in this trigger, calls InteractLadder on its
 * movement controller every physics step if it has one.
 */
using UnityEngine;

public class Ladder : MonoBehaviour
{
    void OnTriggerStay(Collider col)
    {
        if(col.transform.tag == "ControlledPlayer")
        {
            if(col.gameObject.GetComponent<CharacterMovementController>() != null)
            {
                col.gameObject.GetComponent<CharacterMovementController>().InteractLadder();
            }
        }
    }
}
