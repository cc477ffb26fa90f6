/*
 * Keeps a live list of GameObjects inside this trigger, adding on enter and removing one matching
 * entry on exit; callers get the list itself, not a copy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class LadderUnitTracker : MonoBehaviour
{
    public List<GameObject> UnitsOnLadder
    {
        get
        {
            return unitsOnLadder;
        }
    }

    List<GameObject> unitsOnLadder = new List<GameObject>();

    private void OnTriggerEnter(Collider other)
    {
        unitsOnLadder.Add(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        unitsOnLadder.Remove(other.gameObject);
    }
}
