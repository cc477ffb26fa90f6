/*
 * Opens the arena by hiding the gate object whenever Activate runs.
 */
using UnityEngine;

public class GladiatorArenaGate : MonoBehaviour
{
    public Transform[] spawnPoints;
    public GameObject gate;

    public void Activate() {
        // An already hidden gate is left alone, so repeated calls change nothing.
        if (gate.activeInHierarchy) {
            gate.SetActive(false);
        }
    }
}
