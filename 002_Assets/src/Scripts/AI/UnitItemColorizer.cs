/*
 * Sets the renderer's shared material once on Start from the unit's team: Blue and Red take
 * GameManager's team materials, None keeps the current one, and any other type only prints a
 * message.
 */
using UnityEngine;

public class UnitItemColorizer : MonoBehaviour
{
    public Renderer r;
    public Unit unitComponent;

    void Start()
    {
        if(r != null)
        {
            switch (unitComponent.unitType)
            {
                case Unit.UnitType.None:
                    break;
                case Unit.UnitType.Blue:
                    r.sharedMaterial = GameManager.BlueUnitMaterial;
                    break;
                case Unit.UnitType.Red:
                    r.sharedMaterial = GameManager.RedUnitMaterial;
                    break;
                default:
                    print("Missing switch label!");
                    break;
            }
        }
    }
}
