using UnityEngine;

// Remembers the last noise a unit made (shots, blows), so the unit manager lets enemies within its range notice the unit.
public class NoiseController : MonoBehaviour
{
    // How long a noise can be heard after it was made.
    private const float noiseDuration = 2f;

    public float lastNoiseTimer;
    public float lastNoiseRange;

    public void MakeNoise(float range)
    {
        if (lastNoiseTimer <= 0 || range > lastNoiseRange)
            lastNoiseRange = range;

        lastNoiseTimer = noiseDuration;
    }

    private void Update()
    {
        if (lastNoiseTimer > 0)
            lastNoiseTimer -= Time.deltaTime;
    }
}
