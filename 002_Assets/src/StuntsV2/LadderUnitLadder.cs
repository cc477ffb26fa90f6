/*
 * A ladder that stays inert until connected: Awake disables its collider and player interaction
 * part, ConnectLadder turns both on and places an empty GameObject at the ladder, and ResetLadder
 * kills every unit the tracker lists on the ladder, hides the interaction part and lets the body
 * fall under gravity with continuous collision.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class LadderUnitLadder : MonoBehaviour
{
    public Vector3 defaultPosition, defaultRotation;
    public GameObject playerInteractionPart;
    public Transform[] movementNodePositions;

    Collider thisCollider;
    Rigidbody rb;

    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        thisCollider = gameObject.GetComponent<Collider>();

        thisCollider.enabled = false;
        playerInteractionPart.SetActive(false);
    }

    public void ConnectLadder(Transform p1, Transform p2)
    {
        GameObject navMeshInstance = new GameObject("NavMeshLink");

        navMeshInstance.transform.position = transform.position;
         
        thisCollider.enabled = true;
        playerInteractionPart.SetActive(true);
    }

    public void ResetLadder()
    {
        List<GameObject> units = playerInteractionPart.GetComponent<LadderUnitTracker>().UnitsOnLadder;
        HealthComponent comp = null;
        for(int i = 0; i < units.Count; i++)
        {
            // Entries for destroyed units are skipped, and only units with a HealthComponent are
            // killed.
            if(units[i] != null)
            {
                if((comp = units[i].GetComponent<HealthComponent>()) != null)
                {
                    comp.ForceKill();
                }
            }
        }

        playerInteractionPart.SetActive(false);
        rb.isKinematic = false;
        // The collider stays enabled, so the falling ladder still collides.
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.useGravity = true;
    }
}
