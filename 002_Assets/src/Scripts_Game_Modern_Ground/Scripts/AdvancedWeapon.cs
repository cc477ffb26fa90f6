using UnityEngine;

public class AdvancedWeapon : Weapon
{
    [Header("Advanced Settings")]
    public string animationName;

    public AdvancedWeaponUseOverloadType overloadType;
    public float useDelay;

    /// <summary>
    /// Says which argument callers pass. All three map to the one Use, whose target defaults to
    /// zero, and the base Use does nothing.
    /// </summary>
    public enum AdvancedWeaponUseOverloadType
    {
        None,                  //Will use Use()
        TargetPos,             //Will use Use(Vector3 targetPos)
        TargetDirection,       //Will use Use(Vector3 targetDirection)
    }

    public virtual void Use(Vector3 target = default(Vector3))
    {

    }
}
