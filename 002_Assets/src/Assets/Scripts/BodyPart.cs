using UnityEngine;

// A hit zone of a character: weapons scale their damage by its multiplier before passing it to the HealthComponent,
// CharacterBodyParts cuts it off and turns it into a ragdoll part
public class BodyPart : MonoBehaviour
{
    public float damageMultiplier = 1f;
    public bool removable;
    // Cut this part's vertices (marked with vertexGroup) off the combined mesh when it is dismembered
    public bool detachGroup;
    public Color vertexGroup;

    [HideInInspector]
    public bool addCharacterJoint = true;
    [HideInInspector]
    public bool needsActivation;
    [HideInInspector]
    public CharacterJoint joint;

    private Collider ownCollider;
    private Rigidbody rb;

    public Collider OwnCollider
    {
        get
        {
            if (ownCollider == null)
                ownCollider = gameObject.GetComponent<Collider>();
            return ownCollider;
        }
    }

    public void CreateRigidbody()
    {
        if (needsActivation && OwnCollider != null)
        {
            OwnCollider.enabled = true;
            needsActivation = false;
        }

        rb = gameObject.GetComponent<Rigidbody>();
        if (rb == null)
            rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
    }

    // Joins the part to the next body part above it
    public void CreateCharacterJoint()
    {
        if (!addCharacterJoint || joint != null || transform.parent == null)
            return;

        BodyPart parentPart = transform.parent.GetComponentInParent<BodyPart>();
        if (parentPart == null || parentPart.rb == null)
            return;

        joint = gameObject.AddComponent<CharacterJoint>();
        joint.connectedBody = parentPart.rb;
    }
}
