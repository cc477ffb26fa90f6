/*
 * Deals 33 contact damage to whatever an elephant body part collides with while the elephant
 * walks. It deals none in the editor and none to the elephant's own hierarchy, and it removes
 * itself if no elephant is linked.
 */
using UnityEngine;
using UnityEngine.AI;

public class ElephantBodyPart : MonoBehaviour
{
    public Elephant elephant;

    private Transform root;
    private HealthComponent hc;

    void Awake()
    {
        // Cache root
        root = gameObject.transform.root;

        if (GameManager.IsCustomBattleRuntime)
        {
            Rigidbody rb = gameObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = false;
                rb.useGravity = true;
                // A non-kinematic body with every axis frozen raises collision events without
                // physics moving the part, and ContinuousDynamic detection keeps fast contacts
                // from being missed.
                rb.constraints = RigidbodyConstraints.FreezeAll;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
        }
    }

    public void OnCollisionEnter(Collision col)
    {
        if (GameManager.IsCustomBattleEditor)
        {
            return;
        }

        if (elephant == null)
        {
            Destroy(this);
            return;
        }

        if (!elephant.IsWalking)
        {
            return;
        }

        // Return if root object is the elephants
        if (col.transform.root == root)
        {
            return;
        }
        // Damage goes to the HealthComponent on the hit object's root, not on the collider itself.
        hc = col.transform.root.GetComponent<HealthComponent>();

        if (hc != null)
        {
            hc.AddDamage(33);
            hc = null;
        }
    }
}
