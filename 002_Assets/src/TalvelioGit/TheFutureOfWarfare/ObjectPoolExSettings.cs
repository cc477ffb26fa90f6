using System;
using UnityEngine;

// The object pools GameManager creates at start, loaded from Resources "CustomAssets/ObjectPoolSettings".
public class ObjectPoolExSettings : ScriptableObject
{
    // Which pool a weapon takes its projectiles or shells from
    public enum ObjectPoolId
    {
        Bullet,
        Shell,
        BlueUnitBullet,
        RedUnitBullet,
        TankProjectile,
        TankShell,
        HealStickProjectile,
        LaserProjectile
    }

    [Serializable]
    public class ObjectPoolData
    {
        public ObjectPoolId id;
        public GameObject prefab;
        public int amountToPregenerate;
    }

    public ObjectPoolData[] objectPools;
}
