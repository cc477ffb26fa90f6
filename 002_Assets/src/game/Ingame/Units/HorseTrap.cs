/*
 * Kills any horse that enters its trigger, outside the custom battle editor. A horse is recognized
 * by its root's tag and Horse component. After the kill its bodies are pushed forward.
 */
using UnityEngine;

public class HorseTrap : MonoBehaviour
{
    private void OnTriggerEnter(Collider col)
    {
        if (GameManager.IsCustomBattleEditor)
        {
            return;
        }

        if (col.transform.root.tag != "Animal")
        {
            return;
        }

        if (col.transform.root.GetComponent<Horse>() == null)
        {
            return;
        }

        HealthComponent hc = col.transform.root.GetComponent<HealthComponent>();

        Transform t = col.transform.root;

        if(hc != null)
        {
            // The kill goes through SuperInvoke with 0.2f, and hc is checked again because the
            // horse may be gone by then.
            this.SuperInvoke(() =>
            {
                if(hc != null)
                hc.ForceKill();
                Vector3 dir = t.forward;
                float power = 100;

                foreach (Rigidbody rb in t.GetComponentsInChildren<Rigidbody>())
                {
                    if (rb != null)
                    {
                        // Each child Rigidbody gets a force of 100 along the root's facing at the
                        // moment the callback runs.
                        rb.AddForce(dir.normalized * power);
                    }
                }

            }, 0.2f);
        }
    }
}
