using UnityEngine;

public class WolfWeapon : MonoBehaviour
{
  
	// The onTriggerEnter function is used to determine if it hits anything, if it hits something that is not part of itself, it does damage to it.

    public float damage;
	public AudioClip biteSound;
    public float biteSoundVolume;
	private bool deactivated = true;

    private Transform thisRoot;
    private Transform root;
    private HealthComponent hc;

    // Use this for initialization
    void Start()
    {
        thisRoot = transform.root;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (deactivated)
        {
            return;
        }

        root = other.transform.root;

        if (root == thisRoot)
        {
            return;
        }
        hc = root.GetComponent<HealthComponent>();


        if (hc == null)
        {
            return;
        }
        hc.AddDamage(damage);

		// One bite per activation: after dealing damage the weapon stays off until Activate is
		// called again.
		deactivated = true;

		if (biteSound != null)
		{
            AudioEffectManager.Play(ref biteSound, biteSoundVolume, 5f, transform.position);
		}
    }

    public void Activate(float time = 1.0f)
	{
		deactivated = false;
		// Cancel first so a repeated Activate restarts the window instead of an earlier Deactivate
		// ending it early.
		CancelInvoke("Deactivate");
		Invoke("Deactivate", time);
	}

	private void Deactivate()
	{
		deactivated = true;
	}
}
