using UnityEngine;

// Gives the renderers the material of a faction
public class MaterialChanger : MonoBehaviour
{
    // All renderers of the object when empty
    public Renderer[] renderers;
    public Material blueMaterial;
    public Material redMaterial;
    public Material noneMaterial;

    // Uses the faction of the unit on the same object
    public void AdjustMaterials()
    {
        Unit unit = gameObject.GetComponent<Unit>();
        if (unit != null)
            AdjustMaterials(unit.unitType);
    }

    public void AdjustMaterials(Unit.UnitType type)
    {
        Material material = type == Unit.UnitType.Blue ? blueMaterial : type == Unit.UnitType.Red ? redMaterial : noneMaterial;
        if (material == null)
            return;

        Renderer[] targets = renderers != null && renderers.Length > 0 ? renderers : gameObject.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i] != null)
                targets[i].sharedMaterial = material;
        }
    }
}
