/*
 * Holds the settings a random battle is built from, and can roll a full set of them itself.
 * CreateRandom reseeds the random generator, turns on exactly one of deathmatch or reach point,
 * picks eras that have units without Modern_AI, and scales the unit cap to the processor count.
 * RandomBattleGenerator.GenerateCustomBattle then turns such an object into a CustomBattleData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[Serializable]
public class RandomBattleData
{
    public bool allRandom;

    public bool allowDeathmatch;
    public bool allowReachPoint;
    public bool allowZombieSurvival;

    /// <summary>
    /// When more than one era is listed, the generator deals these out alternately to blue and red,
    /// up to maxDifferentEras.
    /// </summary>
    public Unit.UnitEra[] allowedEras;

    public bool allowRangedWeapons;

    public bool overwritePlayerEquipment;
    public EquipmentPanel.EquipmentPanelData playerData;

    public bool controlPlayer;

    public int maxUnitAmount;
    public int maxDifferentEras;

    public RandomBattleData(bool allRandom, bool allowDeathmatch, bool allowReachPoint, bool allowZombieSurvival,
        Unit.UnitEra[] allowedEras, bool allowRangedWeapons, bool overwritePlayerEquipment,
        EquipmentPanel.EquipmentPanelData playerData, bool controlPlayer, int maxUnitAmount, int maxDifferentEras)
    {
        this.allRandom = allRandom;
        this.allowDeathmatch = allowDeathmatch;

        this.allowReachPoint = allowReachPoint;
        this.allowZombieSurvival = allowZombieSurvival;
        this.allowedEras = allowedEras;
        this.allowRangedWeapons = allowRangedWeapons;
        this.overwritePlayerEquipment = overwritePlayerEquipment;
        this.playerData = playerData;
        this.controlPlayer = controlPlayer;
        this.maxUnitAmount = maxUnitAmount;
        this.maxDifferentEras = maxDifferentEras;
    }


    /// <summary>
    /// Maps processor count to a unit cap: 2 cores give 50, 4 give 75, 8 give 100 and 16 give 125.
    /// </summary>
    private static readonly AnimationCurve cpuUnitAmountCurve = new AnimationCurve(new[]
    {
        new Keyframe(0, 25),

        new Keyframe(2, 50),
        new Keyframe(4, 75),
        new Keyframe(8, 100),
        new Keyframe(16, 125)
    });
    public static RandomBattleData CreateRandom()
    {
        RandomExtension.RandomSeed();

        RandomBattleData rbd = new RandomBattleData();
        rbd.allRandom = true;
        rbd.controlPlayer = true;

        // The int overload excludes the upper bound, so this yields 0 or 1 and only one of the two
        // modes is enabled.
        int ranGamemode = UnityEngine.Random.Range(0, 2);

        rbd.allowDeathmatch = (ranGamemode == 0 ? true : false);
        rbd.allowReachPoint = (ranGamemode == 1 ? true : false);
        rbd.allowZombieSurvival = false;

        List<Unit.UnitEra> availableUnitEras = new List<Unit.UnitEra>();
        foreach (Unit.UnitEra era in Enum.GetValues(typeof(Unit.UnitEra)))
        {
            if (era != Unit.UnitEra.All)
            {
                // An era counts only if at least one database unit of that era has a prefab
                // without a Modern_AI component.
                if(GameManager.unitDatabase.units.FirstOrDefault(n => n.area == era && n.Prefab != null && n.Prefab.GetComponent<Modern_AI>() == null) != null)
                {
                    availableUnitEras.Add(era);
                }
            }
        }
        // The upper bound is exclusive: 10 available eras give 10 / 2 = 5, so one to four eras are
        // drawn below. Each drawn era is removed, so none repeats.
        rbd.maxDifferentEras = UnityEngine.Random.Range(1, availableUnitEras.Count / 2);
        List<Unit.UnitEra> allowedUnitEras = new List<Unit.UnitEra>();

        for (int i = 0; i < rbd.maxDifferentEras; i++)
        {
            var tempRemIndex = UnityEngine.Random.Range(0, availableUnitEras.Count);
            allowedUnitEras.Add(availableUnitEras[tempRemIndex]);
            availableUnitEras.RemoveAt(tempRemIndex);
        }
        rbd.allowedEras = allowedUnitEras.ToArray();

        int maxUnitAmount = 75;
        int processorCount = SystemInfo.processorCount;
        // A reported count of zero keeps the default cap of 75.
        if (processorCount != 0)
        {
            maxUnitAmount = (int)cpuUnitAmountCurve.Evaluate(processorCount);
        }
        // For example, a curve value of 100 gives 33 to 99.
        rbd.maxUnitAmount = UnityEngine.Random.Range((int)(maxUnitAmount * 0.33f), maxUnitAmount);

        rbd.overwritePlayerEquipment = false;
        rbd.allowRangedWeapons = RandomExtension.GetBool(75f);
        return rbd;
    }

    public RandomBattleData()
    {
    }
}
