/*
 * Forwards an animation event to the parent Catapult's Shoot, releasing the loaded stone.
 */
using UnityEngine;

public class CatapultMechanics : MonoBehaviour
{
    // Cached reference to Catapult
    private Catapult catapult;

    private void Awake()
    {
        catapult = gameObject.GetComponentInParent<Catapult>();
    }

    public void AnimEvent()
    {
        catapult.Shoot();
    }
}
