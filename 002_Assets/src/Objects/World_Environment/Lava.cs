/*
 * Burns and damages anything with a HealthComponent on its root that enters this trigger while not
 * already burning, except when it is within 2 units of a terrain hole's flat area.
 */
using UnityEngine;

public class Lava : MonoBehaviour
{
    HealthComponent hc;
    Vector3 pos;
    TerrainHole[] th;
    bool hasTerrainHoles;

    void Awake()
    {
        th = TerrainHole.Instances.ToArray();
        hasTerrainHoles = th != null && th.Length != 0;
    }

    void OnTriggerEnter(Collider other)
    {
        hc = other.transform.root.GetComponent<HealthComponent>();
        // A positive Flame means already burning, so re-entry adds nothing.
        if (hc != null && hc.Flame <= 0)
        {
            if (hasTerrainHoles)
            {
                pos = other.transform.position;
                for (int i = 0; i < th.Length; i++)
                {
                    if (th[i].FlatAreaContainsPoint(pos, 2f))
                        return;
                }
            }
            hc.AddFlame(300);
            hc.AddDamage(90);
        }
    }
}
