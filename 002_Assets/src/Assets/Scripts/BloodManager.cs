/*
 * GetBlood creates an effect through CreateBlood, drops destroyed entries from the list and
 * remembers the new one; Clear destroys whatever is still alive and empties the list. CreateBlood
 * and SetColor are also callable directly, and effects made that way are not tracked.
 */
using System.Collections.Generic;
using UnityEngine;

// Hands out the team coloured blood effects (ResourceReferences.bloodParticleSystem) for cut-off body parts
// and hit splashes; the ones it handed out are cleared on a scene change
public static class BloodManager
{
    private static readonly List<GameObject> bloods = new List<GameObject>();

    public static GameObject GetBlood(Unit.UnitType type)
    {
        GameObject blood = CreateBlood(type);
        // Removes entries whose objects were already destroyed, so the list does not grow with
        // dead references.
        bloods.RemoveAll(b => b == null);
        bloods.Add(blood);
        return blood;
    }

    public static void Clear()
    {
        for (int i = 0; i < bloods.Count; i++)
        {
            if (bloods[i] != null)
                Object.Destroy(bloods[i]);
        }
        bloods.Clear();
    }

    internal static GameObject CreateBlood(Unit.UnitType type)
    {
        GameObject prefab = GameManager.ResourceReferences.bloodParticleSystem;
        // Falls back to an empty object named "Blood" when no prefab is set, which SetColor then
        // leaves unchanged.
        GameObject blood = prefab != null ? Object.Instantiate(prefab) : new GameObject("Blood");
        SetColor(blood, type);
        return blood;
    }

    internal static void SetColor(GameObject blood, Unit.UnitType type)
    {
        Material material = type == Unit.UnitType.Blue ? GameManager.ResourceReferences.blueBloodParticleMaterial : GameManager.ResourceReferences.redBloodParticleMaterial;
        foreach (ParticleSystemRenderer renderer in blood.GetComponentsInChildren<ParticleSystemRenderer>())
            renderer.sharedMaterial = material;
    }
}
