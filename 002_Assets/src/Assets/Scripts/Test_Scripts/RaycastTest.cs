/*
 * Each frame casts 1000 Physics.Raycast calls whose origins and directions take random components
 * in [0, 1], and the hits are discarded. Persistent native arrays of 1000 RaycastCommands and
 * results are also held; Start fills the commands with random rays, and OnDestroy disposes both
 * arrays.
 */
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Jobs;
using Unity.Collections;

public class RaycastTest : MonoBehaviour
{
    const int amount = 1000;
    NativeArray<RaycastHit> results = new NativeArray<RaycastHit>(amount, Allocator.Persistent);

    NativeArray<RaycastCommand> commands = new NativeArray<RaycastCommand>(amount, Allocator.Persistent);

    void Start()
    {
        for (int i = 0; i < commands.Length; i++)
        {
            commands[i] = new RaycastCommand(new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value), new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value), float.MaxValue, Physics.DefaultRaycastLayers, 1);
        }
    }

    void Update()
    {
        for (int i = 0; i < amount; i++)
        {
            Physics.Raycast(new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value), new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value), out RaycastHit hit);
        }
    }

    /// <summary>
    /// Persistent native allocations are not freed automatically, so both arrays are disposed here.
    /// </summary>
    private void OnDestroy()
    {
        commands.Dispose();
        results.Dispose();
    }
}
