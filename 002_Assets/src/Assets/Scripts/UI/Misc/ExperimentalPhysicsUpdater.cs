using UnityEngine;

// Steps the physics by hand at the fixed time step while automatic simulation is off
// (debug console: experimental.manualphysicsupdate); lives until the scene ends.
public class ExperimentalPhysicsUpdater : MonoBehaviour
{
    public static ExperimentalPhysicsUpdater Instance { get; private set; }

    private float timer;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (Physics.autoSimulation || Time.fixedDeltaTime <= 0f)
            return;

        timer += Time.deltaTime;
        while (timer >= Time.fixedDeltaTime)
        {
            timer -= Time.fixedDeltaTime;
            Physics.Simulate(Time.fixedDeltaTime);
        }
    }

    private void OnDestroy()
    {
        Physics.autoSimulation = true;
    }
}
