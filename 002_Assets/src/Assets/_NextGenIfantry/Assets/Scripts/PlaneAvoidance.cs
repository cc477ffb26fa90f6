/*
 * Keeps war planes apart through trigger volumes. While an avoidance trigger overlaps another one,
 * it overrides its plane's input to steer sideways away. It clears the override when anything
 * leaves. Outside custom battle runtimes the object is destroyed.
 */
using AncientWarfare3.AW3Aero;
using System;
using UnityEngine;

public class PlaneAvoidance : MonoBehaviour
{
    private WarPlaneController wpc;

    private static int priorityCounter;

    private int priority;

    private PlaneAvoidance otherPA;

    public WarPlaneController WPC
    {
        get
        {
            return this.wpc;
        }
    }

    private void Awake()
    {
        if (!GameManager.IsCustomBattleRuntime)
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
        // The static counter gives every instance a distinct, increasing priority in creation
        // order. Destroy is deferred, so this still runs for objects about to be removed.
        this.priority = PlaneAvoidance.priorityCounter++;
        base.gameObject.layer = LayerMask.NameToLayer("PlaneAvoidanceLayer");
        this.wpc = base.transform.root.GetComponent<WarPlaneController>();
        base.gameObject.GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerExit(Collider other)
    {
        this.wpc.OverrideInput(0f, 0f, 0f);
    }

    private void OnTriggerStay(Collider other)
    {
        if (this.wpc != null)
        {
            this.otherPA = other.GetComponent<PlaneAvoidance>();
            if (this.otherPA != null)
            {
                Vector3 vector3 = base.transform.InverseTransformDirection(this.otherPA.transform.position - base.transform.position).normalized;
                // -vector3.x, between -1 and 1 after normalizing, steers away from the side the
                // other plane is on. Only the earlier-created plane of a pair also gets -0.2 on
                // the second input, so the two respond differently.
                this.wpc.OverrideInput(0f, (this.priority < this.otherPA.priority ? -0.2f : 0f), -vector3.x);
            }
        }
    }
}
