/*
 * Component holding a unit's armor, clothing and equipment renderer arrays.
 */
using UnityEngine;

public class UnitArmorizerPassData : MonoBehaviour
{
    public Renderer[] armorRenderer;
    public Renderer[] clothingRenderer;
    public Renderer[] equipmentRenderer;
}
