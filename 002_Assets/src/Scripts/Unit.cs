using UnityEngine;

public class Unit : MonoBehaviour
{
    public enum UnitType
    {
        Blue,
        Red,
        None
    }

    public enum UnitEra
    {
        All,
        Modern,
        WWII,
        WWI,
        Future,
        StoneAge,
        HighCulture,
        Medieval,
        Apocalypse,
        WildWest,
        /// <summary>
        /// Prominent is pinned to 100, which makes CustomUnit 101. The earlier values run from 0
        /// (All) to 9 (WildWest), so reordering them changes their stored numbers.
        /// </summary>
        Prominent = 100,
        CustomUnit
    }

    public UnitType unitType;
    public UnitEra unitArea;
    public bool isPlayer;

    public bool nonTargetable;

    [SerializeField]
    private bool isSkeleton;

    //We need it in case we want to shoot a destroyed bot from another instances event (for example NuclearExplosion)
    [System.NonSerialized]
    [HideInInspector]
    public bool nativeIsDestroyed;

    public bool IsSkeleton => isSkeleton;

    public bool dontCount;

    void OnDestroy()
    {
        nativeIsDestroyed = true;
    }
}
