/*
 * A shield that never attacks. At start its parts are merged into one combined object. When its
 * health is killed, that object is hidden and each part is shown again as a falling rigidbody.
 */
using UnityEngine;

public class SiegeShield : SiegeWeapon
{
    public GameObject[] _parts;
    private GameObject combinedObject;

    protected override void OnStart()
    {
        combinedObject = DynamicMeshCombiner.CombineObjects(_parts, gameObject, false, false, true, false, false, true)[0];
        gameObject.GetComponent<HealthComponent>().onKill += delegate
        {
            combinedObject.SetActive(false);
            for (int i = 0; i < _parts.Length; ++i)
            {
                _parts[i].GetComponent<Renderer>().enabled = true;
                Rigidbody rb = _parts[i].GetComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                rb.useGravity = true;
            }
        };
    }

    /// <summary>
    /// Left empty, so the base update loop never makes the shield attack.
    /// </summary>
    protected override void OnAttackPossible()
    {
    }
}
