/*
 * The Test context-menu entry sends this object's MovementAgent to other's CurrentNode and clears
 * IsStopped.
 */
using AncientWarfare3.ShipMovement;
using UnityEngine;

public class MovementAgentTest : MonoBehaviour
{
    public MovementAgent other;

    [ContextMenu("Test")]
    public void Test()
    {
        gameObject.GetComponent<MovementAgent>().ForceSetDestination(other.CurrentNode);
        gameObject.GetComponent<MovementAgent>().IsStopped = false;
    }
}
