/*
 * Tracks placement links between runtime objects: what this object rests on, with an offset and a
 * terrain flag, and which objects were placed on it. Once CreateDestructionListener has hooked the
 * HealthComponent's kill event, killing this object collapses what was placed on it. Each
 * dependent is force-killed. Then, unless it is a Tower, a dependent marked as an object becomes a
 * falling physics body that despawns after a random delay, and one marked as equipment is reset by
 * its tag. ResetPlacedOn itself goes at most two levels below the killed object.
 */
using System.Collections.Generic;
using UnityEngine;

public class RuntimeDependencyObject : MonoBehaviour, IPlacementDependency
{
    private RuntimeDependencyObject dependsOn;
    private float dependsOnOffset;
    private List<RuntimeDependencyObject> placedOn = new List<RuntimeDependencyObject>();

    private bool isTerrain;
    private bool isObject;
    private bool isEquipment;

    public GameObject GO => gameObject;

    public bool PlacedOnTerrain => isTerrain;
    /// <summary>
    /// Unity's overloaded == treats a destroyed component as null, so a destroyed dependency reads
    /// as null here.
    /// </summary>
    public GameObject DependsOn => dependsOn == null ? null : dependsOn.gameObject;

    public void Init(bool isObject, bool isEquipment)
    {
        this.isObject = isObject;
        this.isEquipment = isEquipment;
    }

    /// <summary>
    /// A GameObject without this component adds a null entry; the loops that read placedOn skip
    /// nulls.
    /// </summary>
    public void AddPlacedOn(GameObject obj)
    {
        if (obj != null)
        {
            placedOn.Add(obj.GetComponent<RuntimeDependencyObject>());
        }
    }

    /// <summary>
    /// A null obj leaves all three values unchanged, including the terrain flag.
    /// </summary>
    public void SetDependsOn(GameObject obj, bool isTerrain, float offset)
    {
        if (obj != null)
        {
            dependsOn = obj.GetComponent<RuntimeDependencyObject>();
            dependsOnOffset = offset;
            this.isTerrain = isTerrain;
        }
    }

    /// <summary>
    /// Does nothing without a HealthComponent, and each call adds another handler, so it should be
    /// called once per object.
    /// </summary>
    public void CreateDestructionListener()
    {
        HealthComponent hp = gameObject.GetComponent<HealthComponent>();

        if (hp != null)
        {
            hp.onKill += () =>
            {
                for (int i = 0; i < placedOn.Count; i++)
                {
                    var o = placedOn[i];

                    if (o != null)
                    {
                        ResetPlacedOn(o, true);
                    }
                }
            };
        }
    }

    private void ResetPlacedOn(RuntimeDependencyObject obj, bool recursionAllowed = false)
    {
        var hp = obj.GetComponent<HealthComponent>();

        if (hp != null)
        {
            hp.ForceKill();
        }

        if (obj.GetComponent<Tower>() == null)
        {
            if (obj.isObject)
            {
                // Collects colliders on children too, including inactive ones, before any collider
                // is added below.
                var colliders = obj.GetComponentsInChildren<Collider>(true);

                // With no collider at all, a convex MeshCollider is built from the MeshFilter's
                // mesh so the falling body can collide. With no mesh either, the object is
                // destroyed at once, and nothing further happens to it or to its own dependents.
                if (colliders.Length == 0)
                {
                    var mf = obj.GetComponent<MeshFilter>();

                    if (mf != null)
                    {
                        var newMc = obj.gameObject.AddComponent<MeshCollider>();

                        newMc.sharedMesh = mf.sharedMesh;
                        newMc.convex = true;
                    }
                    else
                    {
                        Destroy(obj.gameObject);
                        return;
                    }
                }

                for (int i = 0; i < colliders.Length; i++)
                {
                    // Unity requires mesh colliders on a non-kinematic Rigidbody to be convex, so
                    // existing ones are switched before the body is made dynamic.
                    if (colliders[i].GetType() == typeof(MeshCollider))
                    {
                        ((MeshCollider)colliders[i]).convex = true;
                    }
                }

                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb == null)
                {
                    rb = obj.gameObject.AddComponent<Rigidbody>();
                }

                rb.isKinematic = false;
                rb.useGravity = true;
                rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

                // The detached object falls under gravity and is destroyed after a random delay
                // between DespawnData's two limits.
                Destroy(obj.gameObject, Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
            }
            else if (obj.isEquipment)
            {
                // Equipment is not dropped; it is reset through the component that matches its
                // tag, and tags other than these four are left alone.
                if (obj.CompareTag("Weapon"))
                {
                    Weapon w = obj.GetComponent<Weapon>();

                    if (w != null)
                    {
                        w.ResetWeapon();
                    }
                }
                else if (obj.CompareTag("SupportEquipment"))
                {
                    SupportEquipment s = obj.GetComponent<SupportEquipment>();

                    if (s != null)
                    {
                        s.ResetSupport();
                    }
                }
                else if (obj.CompareTag("Shield"))
                {
                    Shield s = obj.GetComponent<Shield>();

                    if (s != null)
                    {
                        s.ResetShield();
                    }
                }
                else if (obj.CompareTag("Armor"))
                {
                    Armor s = obj.GetComponent<Armor>();

                    if (s != null)
                    {
                        s.ResetArmor();
                    }
                }
            }

            // Only the call made with recursionAllowed true goes deeper, and it passes false, so
            // this reaches the dependents of dependents and stops there.
            if (obj.placedOn.Count > 0)
            {
                if (recursionAllowed)
                {
                    for (int i = 0; i < obj.placedOn.Count; i++)
                    {
                        var o = obj.placedOn[i];

                        if (o != null)
                        {
                            ResetPlacedOn(o, false);
                        }
                    }
                }
            }
        }
    }
}
