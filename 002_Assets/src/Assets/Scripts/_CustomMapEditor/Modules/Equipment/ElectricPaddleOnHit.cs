/*
 * On a hit, spawns a lightning particle effect and raycasts forward for a character armature
 * collider within lightningRange. If one is found, its root HealthComponent takes damage after a
 * delay.
 */
using UnityEngine;
using UnityEngine.Assertions;


public class ElectricPaddleOnHit : AncientWeaponOnHit
{
    public float damage;
    public float lightningRange;
    public GameObject particleSystemPrefab;
    public Vector3 particleOffset;

    public override void OnHit()
    {
        ParticleSystem ps = Instantiate(particleSystemPrefab, transform.position + transform.TransformDirection(particleOffset), Quaternion.LookRotation(transform.right)).GetComponent<ParticleSystem>();
        ParticleSystem.NoiseModule nm = ps.noise;
        // The noise stretches the effect by the full range along its local x axis and by 15% of
        // that on the other two axes.
        nm.strengthX = lightningRange;
        nm.strengthY = lightningRange * 0.15f;
        nm.strengthZ = lightningRange * 0.15f;
        ps.Play();
        // The effect is destroyed 10% after its duration so it can finish playing.
        Destroy(ps.gameObject, ps.main.duration * 1.1f);

        // Damage raycast
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, lightningRange, LayerMask.GetMask("Character_ArmatureCollider")))
        {
            HealthComponent hc = hit.transform.root.GetComponent<HealthComponent>();
            if (hc != null)
            {
                // The delay grows with distance up to 0.5 s; with a range of 10 and a hit at 4 it
                // is 0.2 s. The target is checked again inside the call because it may be gone by
                // then.
                this.SuperInvoke(() =>
                {
                    if (hc != null)
                        hc.AddDamage(damage);
                }, hit.distance / lightningRange * 0.5f);
            }
        }
    }
}
