using UnityEngine;

//calls when OnHit()
public abstract class AncientWeaponOnHit : MonoBehaviour
{
    //if the method should be called when the animation ends (e.g. stop the magic effects)
    public bool alsoOnEndAnimation;

    /// <summary>
    /// Invoked at most once per resolved hit, and only when the weapon's forwardOnHit is set.
    /// </summary>
    public abstract void OnHit();
}
