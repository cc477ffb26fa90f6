/*
 * Advances a time of day in the range [0, 1) while a battle runs and passes it to
 * RandomEnvironmentGenerator every frame to relight the scene. Init sets the cycle length; until
 * it is called, stepSize is 0 and time stands still.
 */
using UnityEngine;

public class DayNightController : MonoBehaviour
{
    public void Init(int cycleTime, float currentTime, FogAmount fogAmount, bool weather)
    {
        this.stepSize = 1f / (float)cycleTime;
        this.currentTime = currentTime;
        this.weather = weather;
        this.fogAmount = fogAmount;
    }

    private void Update()
    {
        bool running = RandomEnvironmentGenerator.Instance != null && CustomBattleRuntime.BattleStarted;
        if (running)
        {
            // Time runs three times faster between 0.25 and 0.75. With cycleTime 100 the step is
            // 0.01, giving 0.015 per second there and 0.005 per second elsewhere.
            this.currentTime += ((this.currentTime > 0.25f && this.currentTime < 0.75f) ? (this.stepSize * 1.5f) : (this.stepSize * 0.5f)) * Time.deltaTime;
            bool dayPassed = this.currentTime >= 1f;
            if (dayPassed)
            {
                this.currentTime -= 1f;
            }
            RandomEnvironmentGenerator.Instance.SetupLighting(this.currentTime, this.fogAmount, this.weather);
        }
    }

    private float stepSize;

    private float currentTime;

    private FogAmount fogAmount;

    private bool weather;
}
