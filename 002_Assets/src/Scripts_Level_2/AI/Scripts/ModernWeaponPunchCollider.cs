/*
 * Activate opens a timed window in which the first collision with another object that has a
 * HealthComponent takes damage; an enemy, a unit without health of its own, or anyone under
 * friendly fire counts.
 */
using UnityEngine;

// Lets a firearm's colliders hit like a melee weapon for a moment (a punch with the weapon)
public class ModernWeaponPunchCollider : MonoBehaviour
{
    public float damage;

    private bool active;

    public void Activate(float time)
    {
        active = true;
        // A new activation restarts the window instead of adding a second timer.
        CancelInvoke("Deactivate");
        Invoke("Deactivate", time);
    }

    private void Deactivate()
    {
        active = false;
    }

    private void OnCollisionEnter(Collision col)
    {
        if (!active || col.transform == null)
            return;

        Transform root = col.transform.root;
        // Hits on the wielder's own hierarchy are ignored.
        if (root == transform.root)
            return;

        HealthComponent hc = root.GetComponent<HealthComponent>();
        if (hc == null)
            return;

        HealthComponent own = transform.root.GetComponent<HealthComponent>();
        if (own == null || hc.Type != own.Type || GameManager.FriendlyFire)
        {
            hc.AddDamage(damage);
            // One hit per activation.
            active = false;
        }
    }
}
