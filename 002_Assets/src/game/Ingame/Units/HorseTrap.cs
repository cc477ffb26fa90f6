using UnityEngine;

public class HorseTrap : MonoBehaviour
{
    private HealthComponent hc;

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

        hc = col.transform.root.GetComponent<HealthComponent>();

        Transform t = col.transform.root;
        HealthComponent target = hc;

        if(hc != null)
        {
            this.SuperInvoke(() =>
            {
                if(target != null)
                target.ForceKill();
                Vector3 dir = t.forward;
                float power = 100;

                foreach (Rigidbody rb in t.GetComponentsInChildren<Rigidbody>())
                {
                    if (rb != null)
                    {
                        rb.AddForce(dir.normalized * power);
                    }
                }

                hc = null;

            }, 0.2f);
        }
    }
}
