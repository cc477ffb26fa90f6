/*
 * Turns a RandomBattleData into a playable CustomBattleData. GenerateCustomBattle picks an enabled
 * game mode, rolls terrain settings, splits a random unit count between blue and red, deals eras
 * to each side and filters the unit database per side, then hands off to a mode-specific placement
 * method. Every mode starts from DeathmatchUnitPlacement, which lays rows of units on two opposing
 * sides of a random axis and stores that origin and axis in static fields. ReachPointUnitPlacement
 * reads those fields right after that call. Finally one unit of the player's side is swapped for
 * the player slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public static class RandomBattleGenerator
{
    [Serializable]
    public struct QuickBounds
    {
        public Vector3 min;
        public Vector3 max;

        public QuickBounds(Vector3 min, Vector3 max)
        {
            this.min = min;
            this.max = max;
        }
    }
    /// <summary>
    /// A ground segment that one row of identical units is spread along. isMiddleLine marks rows of
    /// the central column, where DeathmatchUnitPlacement tries to avoid Modern_AI units.
    /// </summary>
    [Serializable]
    public struct Line
    {
        public Vector3 p1;
        public Vector3 p2;
        public bool isMiddleLine;

        /// <summary>
        /// Gap between neighbouring spawn points along a row.
        /// </summary>
        private const float spawnDistance = 1.75f;

        public Line(Vector3 p1, Vector3 p2)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.isMiddleLine = false;
        }
        public Line(Vector3 p1, Vector3 p2, bool isMiddleLine)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.isMiddleLine = isMiddleLine;
        }

        public float Length
        {
            get
            {
                return Vector3.Distance(this.p1, this.p2);
            }
        }
        /// <summary>
        /// Midpoint of the segment. When p1 equals p2, the normalized direction is zero and the
        /// result is p1.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                return this.p1 + ((this.p2 - this.p1).normalized * (this.Length * 0.5f));
            }
        }
        /// <summary>
        /// Points are spawnDistance apart, starting from p1 toward p2, and the count comes from
        /// Length / spawnDistance through Mathp.FloorToInt. The first offset is half the length
        /// divided by the larger of (count - 1) / 2 and 1. For example, 2 points on a row of length
        /// 3.5 give a first offset of 1.75 / max(0.5, 1) = 1.75, so the points sit at 1.75 and 3.5
        /// from p1.
        /// </summary>
        public Vector3[] UnitSpawnPoints
        {
            get
            {
                Vector3[] points = new Vector3[Mathp.FloorToInt(Length / spawnDistance)];
                float dist = (Vector3.Distance(this.p1, this.Center) / Mathf.Max((points.Length - 1) * 0.5f, 1));
                for (int i = 0; i < (points.Length); i++)
                {
                    points[i] = this.p1 + ((this.p2 - this.p1).normalized * dist);
                    dist += spawnDistance;
                }

                return points;
            }
        }
    }

    /// <summary>
    /// Source settings of the most recent GenerateCustomBattle call; it is set before anything else
    /// is generated.
    /// </summary>
    public static RandomBattleData lastData { get; private set; }

    /// <summary>
    /// One of these is picked uniformly for the terrain.
    /// </summary>
    private static readonly TerrainType[] allowedTerrainTypes = new TerrainType[]
    {
        TerrainType.Plains,
        TerrainType.Desert,
        TerrainType.Forest,
        TerrainType.Conifer_Forest,

        TerrainType.Snow_Plains,
        TerrainType.Snow_Conifer_Forest
    };
    private static int[] allowedObjectsToPlace = new int[]
    {
        8,
        9,
        23,
        24,
        25
    };

    /// <summary>
    /// Written by DeathmatchUnitPlacement and read by ReachPointUnitPlacement immediately
    /// afterwards. Each new placement overwrites them.
    /// </summary>
    private static Vector3 lastOrigin;
    private static Vector3 lastMainBattleAxis;

    /// <summary>
    /// The caller's RandomBattleData is stored in lastData. The result mixes System.Random and
    /// UnityEngine.Random draws, so it is not reproducible from one seed.
    /// </summary>
    public static CustomBattleData GenerateCustomBattle(RandomBattleData source, bool debug = false)
    {
        lastData = source;

        System.Random r = new System.Random();
        // Next(0, 5) yields 0 to 4, but GameModeAllowed accepts only 0, 1 and 4. That is why up to
        // 100 redraws look for an index that source enables.
        int gameModeIndex = r.Next(0, 5);
        for (int attempt = 0; attempt < 100 && !GameModeAllowed(source, gameModeIndex); attempt++)
        {
            gameModeIndex = r.Next(0, 5);
        }
        // If every redraw failed, this falls back to the first enabled mode in the order
        // deathmatch, reach point, zombie survival. If none is enabled, the last drawn index stays
        // and only a log line is written.
        if (GameModeAllowed(source, gameModeIndex))
        {
        }
        else if (source.allowDeathmatch)
        {
            gameModeIndex = 0;
        }
        else if (source.allowReachPoint)
        {
            gameModeIndex = 1;
        }
        else if (source.allowZombieSurvival)
        {
            gameModeIndex = 4;
        }
        else
        {
            UnityEngine.Debug.Log("Missing game mode index");
        }

        List<CustomBattleData.CustomBattleObject> unitArray = new List<CustomBattleData.CustomBattleObject>();
        CustomBattleData.CustomTerrainData terrainData = new CustomBattleData.CustomTerrainData();

        #region Terrain Generation
        WaterAmount water = WaterAmount.None;
        if(RandomExtension.GetBool(45f))  // 45%
        {
            water = WaterAmount.River;
        }
        // This roll runs after the river roll, so a swamp result replaces a river.
        if (RandomExtension.GetBool(5f))  // 5%
        {
            water = WaterAmount.Swamp;
        }

        // This first draw survives only when the roll below lands from 0.35 to 0.65. Under 0.075
        // or above 0.925 (15 percent in all) gives height 0. From 0.075 to 0.35 gives 0.265 to
        // 0.35, and from 0.65 to 0.925 gives 0.65 to 0.725.
        float playerHeight = RandomExtension.NextFloat(0.35f, 0.65f);
        float tempCurveValue = (float)r.NextDouble();
        if (tempCurveValue < 0.075f || tempCurveValue > 0.925f)
        {
            playerHeight = 0f;
        }
        else if (tempCurveValue < 0.35f)
        {
            playerHeight = RandomExtension.NextFloat(0.265f, 0.35f);
        }
        else if (tempCurveValue > 0.65f)
        {
            playerHeight = RandomExtension.NextFloat(0.65f, 0.725f);
        }

        terrainData = new CustomBattleData.CustomTerrainData( 
            allowedTerrainTypes[UnityEngine.Random.Range(0, allowedTerrainTypes.Length)],   // terrainType
            TerrainHeightType.Flat,  // terrainHeightType
            TerrainSize.Default,  // terrainSize
            CloudAmount.Middle,  // cloudAmount
            water,  // waterAmount
            FogAmount.Light,  // fogAmount
            DayNightCycleSetting.Off,  // dayNightCycleSettings
            new System.Random().Next(-100000, 100000),  // terrainSeed (better randomization than just unity based)

            playerHeight,

            RandomExtension.GetBool(25f),  // hostileTreesEnabled
            true,  // bombingCraters
            true,  // toolUsageCraters
            true  // shellCraters
        );
        #endregion
        #region Unit Generation

        // For example, a cap of 90 gives 90 / 3.33 = 27 as the lower bound, so 27 to 89 units,
        // since the upper bound is exclusive.
        int unitAmount = UnityEngine.Random.Range((int)(source.maxUnitAmount / 3.33f), source.maxUnitAmount);
        // Blue's share normally lies from 0.4 to 0.6. When the player controls blue the low end
        // drops to 0.35, and when they control red the high end rises to 0.65, so the player's
        // side can come out smaller.
        float armyValuePercentage = UnityEngine.Random.Range(
            0.4f - ((source.controlPlayer && Settings.playerType == Unit.UnitType.Blue) ? 0.05f : 0f),
            0.6f + ((source.controlPlayer && Settings.playerType == Unit.UnitType.Red) ? 0.05f : 0f));
        // Index 0 is blue and 1 is red, matching the placement methods. Both halves are truncated,
        // so their sum can fall one short: 25 units at 0.5 give 12 and 12.
        int[] factionAmount = new int[2]
        {
            (int)(unitAmount * armyValuePercentage),
            (int)(unitAmount * (1f - armyValuePercentage))
        };

        List<Unit.UnitEra> blueEras = new List<Unit.UnitEra>();
        List<Unit.UnitEra> redEras = new List<Unit.UnitEra>();
        if (source.allowedEras.Length == 1)  // every unit has to be from one era
        {
            blueEras.Add(source.allowedEras[0]);
            redEras.Add(source.allowedEras[0]);
        }
        else if(source.maxDifferentEras == 1 && source.allowedEras.Length > 0)
        {
            // Several eras are listed but only one may be used, so both sides share one randomly
            // chosen era.
            Unit.UnitEra chosenUnitEra = source.allowedEras[UnityEngine.Random.Range(0, source.allowedEras.Length)];
            blueEras.Add(chosenUnitEra);
            redEras.Add(chosenUnitEra);
        }
        else
        {
            // Eras are dealt without repeats, even picks to blue and odd picks to red, until
            // maxDifferentEras picks are made or the list runs out. For example, three picks give
            // blue two eras and red one. With no allowed eras, both lists stay empty and no unit
            // passes the filters below.
            List<Unit.UnitEra> availableEras = new List<Unit.UnitEra>();
            for(int i = 0; i < source.allowedEras.Length; i++)
            {
                availableEras.Add(source.allowedEras[i]);
            }

            for (int i = 0; i < source.maxDifferentEras; i++)
            {
                if(availableEras.Count <= 0)
                {
                    break;
                }
                int randomIndex = UnityEngine.Random.Range(0, availableEras.Count);
                if(i%2 == 0)
                {
                    blueEras.Add(availableEras[randomIndex]);
                }
                else
                {
                    redEras.Add(availableEras[randomIndex]);
                }
                availableEras.RemoveAt(randomIndex);
            }
        }

        // Keeps database units whose prefab has a Unit of a type other than None and whose era is
        // in blueEras. Modern_AI and Thrower_AI units are rejected unless ranged weapons are
        // allowed. Vehicles, ships, siege weapons, horse or elephant riders, entries without
        // equipment data and blacklisted entries are always rejected.
        UnitDatabase.UD_Unit[] allowedBlueUnits = GameManager.unitDatabase.units.Where(n =>
        {
            if (n.Prefab != null && n.Prefab.GetComponent<Unit>() != null &&
            (n.Prefab.GetComponent<Unit>().unitType != Unit.UnitType.None) &&
            blueEras.Contains(n.area))
            {
                if (source.allowRangedWeapons || (n.Prefab.GetComponent<Modern_AI>() == null && n.Prefab.GetComponent<Thrower_AI>() == null))
                {
                    if (n.Prefab.GetComponent<Vehicle>() == null && n.equipmentData != null &&
                        n.equipmentData.siegeWeaponPrefab == 0 && !n.equipmentData.useHorse &&
                        !n.equipmentData.useElephant && n.Prefab.GetComponent<Ship>() == null)
                    {
                        return (!n.blackListed);
                    }
                }
            }
            return false;
        }).ToArray();

        // Same filter as for blue, applied to redEras.
        UnitDatabase.UD_Unit[] allowedRedUnits = GameManager.unitDatabase.units.Where(n =>
        {
            if (n.Prefab != null && n.Prefab.GetComponent<Unit>() != null &&
            (n.Prefab.GetComponent<Unit>().unitType != Unit.UnitType.None) &&
            redEras.Contains(n.area))
            {
                if (source.allowRangedWeapons || (n.Prefab.GetComponent<Modern_AI>() == null && n.Prefab.GetComponent<Thrower_AI>() == null))
                {
                    if (n.Prefab.GetComponent<Vehicle>() == null && n.equipmentData != null &&
                        n.equipmentData.siegeWeaponPrefab == 0 && !n.equipmentData.useHorse &&
                        !n.equipmentData.useElephant && n.Prefab.GetComponent<Ship>() == null)
                    {
                        return (!n.blackListed);
                    }
                }
            }
            return false;
        }).ToArray();

        if (gameModeIndex == 0) // Deathmatch
        {
            DeathmatchUnitPlacement(out unitArray, ref allowedBlueUnits, ref allowedRedUnits, factionAmount, false);
        }
        else if (gameModeIndex == 1) // Arms Race
        {
            ReachPointUnitPlacement(out unitArray, ref allowedBlueUnits, ref allowedRedUnits, factionAmount, false);
        }
        else if (gameModeIndex == 4) // Zombie Survival
        {
            // Only the player's side is placed, capped at 25 units. The other side's amount is
            // zeroed, so its placement loop adds nothing.
            if (Settings.playerType == Unit.UnitType.Blue)
            {
                factionAmount[1] = 0;
                if(factionAmount[0] > 25)
                {
                    factionAmount[0] = 25;
                }
            }
            else if(Settings.playerType == Unit.UnitType.Red)
            {
                factionAmount[0] = 0;
                if (factionAmount[1] > 25)
                {
                    factionAmount[1] = 25;
                }
            }
            ZombieSurvivalUnitPlacement(out unitArray, ref allowedBlueUnits, ref allowedRedUnits, factionAmount, false);
        }
        else
        {
            UnityEngine.Debug.Log("Didn't find a method for gamemode index " + gameModeIndex);
        }

        EquipmentPanel.EquipmentPanelData playerData = new EquipmentPanel.EquipmentPanelData();
        if (source.controlPlayer)
        {
            // Candidates are the placed non-object units of the player's team. If there are none,
            // playerData stays a freshly constructed default.
            var rem = unitArray.Where(n => !n.isObject && n.type == Settings.playerType);
            if (rem != null && rem.Count() > 0)
            {
                var remArray = rem.ToArray();
                int remIndex = UnityEngine.Random.Range(0, remArray.Length);

                //swap random unit with player control unit
                var bla = remArray[remIndex];
                int unitIndex = unitArray.IndexOf(bla);
                var oldId = bla.id;
                // The chosen entry is replaced at its list index by one with id -1, keeping its
                // position and rotation. The old id is kept to look up equipment.
                bla = new CustomBattleData.CustomBattleObject(-1, Settings.playerType, false, false, false, bla.pos, bla.rot);
                unitArray[unitIndex] = bla;

                if (!source.overwritePlayerEquipment)
                {
                    var d = GameManager.unitDatabase.GetUnit(oldId);
                    if (d != null && d.equipmentData != null)
                    {
                        // Grenade_AI units pass weapon -1 to the player, while other units pass on
                        // their weaponId. Shield, armour pieces, mounts and siege weapon are
                        // copied either way.
                        if(d.Prefab != null && d.Prefab.GetComponent<Grenade_AI>() != null)
                        {
                            var currentUnitEq = d.equipmentData;
                            if (currentUnitEq == null)
                            {
                                currentUnitEq = new UnitEquipment.UnitEquipmentData();
                            }
                            playerData = new EquipmentPanel.EquipmentPanelData(-1, -1, currentUnitEq.shieldId, -1, currentUnitEq.helmetId, currentUnitEq.chestPlateId, currentUnitEq.armPlateId,
                                currentUnitEq.lowerArmPlateId, currentUnitEq.legPlateId, currentUnitEq.lowerLegPlateId, -1, -1, -1, currentUnitEq.useHorse, currentUnitEq.useElephant,
                                currentUnitEq.siegeWeaponPrefab, -1);
                        }
                        else
                        {
                            var currentUnitEq = d.equipmentData;
                            if (currentUnitEq == null)
                            {
                                currentUnitEq = new UnitEquipment.UnitEquipmentData();
                            }
                            playerData = new EquipmentPanel.EquipmentPanelData(currentUnitEq.weaponId, -1, currentUnitEq.shieldId, -1, currentUnitEq.helmetId, currentUnitEq.chestPlateId, currentUnitEq.armPlateId,
                                currentUnitEq.lowerArmPlateId, currentUnitEq.legPlateId, currentUnitEq.lowerLegPlateId, -1, -1, -1, currentUnitEq.useHorse, currentUnitEq.useElephant,
                                currentUnitEq.siegeWeaponPrefab, -1);
                        }
                    }
                }
                else
                {
                    // Equipment set in the source settings replaces the copy from the replaced
                    // unit.
                    playerData = source.playerData;
                }
            }
        }
        #endregion

        // The object initializer attaches the player equipment chosen above and flags the result
        // as a random battle.
        return new CustomBattleData("RandomBattle", DateTime.Now, Version.version.ToString(), source.controlPlayer, gameModeIndex,
            unitArray.ToArray(), terrainData, new Vector3(150f, 35f, 0f), Quaternion.identity, Settings.playerType)
        {
            equipmentData = playerData,
            isRandomBattle = true
        };
    }
    /// <summary>
    /// Builds rows for both teams around a random origin and axis, then fills randomly chosen rows
    /// until each team's amount is met. cbo is always a new list. The unit arrays are only read.
    /// </summary>
    private static void DeathmatchUnitPlacement(out List<CustomBattleData.CustomBattleObject> cbo, ref UnitDatabase.UD_Unit[] blueUnits, ref UnitDatabase.UD_Unit[] redUnits, int[] factionAmount, bool debug = false)
    {
        cbo = new List<CustomBattleData.CustomBattleObject>();

        // The origin is a random point from 130 to 170 on x and z at height 0, and the axis is a
        // random horizontal direction.
        Vector3 origin = new Vector3(Random.Range(130f, 170f), 0f, Random.Range(130f, 170f));
        Vector3 mainBattleAxis = ((Quaternion.AngleAxis(Random.value * 360f, Vector3.up) * Vector3.forward).normalized);
        lastOrigin = origin;
        lastMainBattleAxis = mainBattleAxis;

        float startingDistance = 15f;
        float attackingAreaSize = 100f;
        float battlelineSideDistance = 15f;
        float battleLineSideArc = 15f;

        if (debug)
        {
            DrawLine(origin + (mainBattleAxis * attackingAreaSize), origin - (mainBattleAxis * attackingAreaSize), Color.black);
        }

        List<Line>[] allLines = new List<Line>[2];

        // Each team gets three columns of rows. The central column runs along the axis from the
        // origin. Each side column is centred 15 units to one side, with its direction rotated 15
        // degrees. Team 1 negates every direction and uses the opposite side offsets, so its rows
        // face team 0's across the origin.
        for (int teamIt = 0; teamIt < 2; teamIt++)
        {
            allLines[teamIt] = new List<Line>();

            Vector3 currentPoint = mainBattleAxis;

            Vector3 centerPos = origin;
            for (int lineIt = 0; lineIt < 3; lineIt++)
            {
                if (lineIt == 1)
                {
                    currentPoint = (Quaternion.Euler(0f, battleLineSideArc, 0f) * mainBattleAxis).normalized;
                    if (teamIt == 0)
                    {
                        centerPos = origin + (Quaternion.Euler(0f, 90f, 0f) * mainBattleAxis).normalized * battlelineSideDistance;
                    }
                    else
                    {
                        centerPos = origin - (Quaternion.Euler(0f, 90f, 0f) * mainBattleAxis).normalized * battlelineSideDistance;
                    }
                }
                else if (lineIt == 2)
                {
                    currentPoint = (Quaternion.Euler(0f, -battleLineSideArc, 0f) * mainBattleAxis).normalized;
                    if (teamIt == 0)
                    {
                        centerPos = origin + (Quaternion.Euler(0f, -90f, 0f) * mainBattleAxis).normalized * battlelineSideDistance;
                    }
                    else
                    {
                        centerPos = origin - (Quaternion.Euler(0f, -90f, 0f) * mainBattleAxis).normalized * battlelineSideDistance;
                    }
                }

                if (teamIt == 1)
                {
                    currentPoint *= -1;
                }

                // currentCenter is the distance along the column beyond startingDistance. Each row
                // advances it by linePlacementK. After a cluster of 1 to 4 rows, a gap of 5 to 11
                // is added and row length, spacing and cluster size are rolled again. Side-column
                // rows are 0.75 as long.
                float currentCenter = Random.Range(2f, 3f);
                float linePlacementK = Random.Range(2f, 4.5f);
                float lineHalfLength = Random.Range(4f, 9f) * (lineIt > 0 ? 0.75f : 1f);

                int lineAmount = Random.Range(6, 15);
                int clusterAmount = Random.Range(1, 5);
                for (int i = 0; i < lineAmount; i++)
                {
                    // Because currentPoint is normalized, this distance equals currentCenter, so a
                    // column stops once rows would start 100 units out.
                    if (Vector3.Distance(centerPos, centerPos + (currentPoint * currentCenter)) >= attackingAreaSize)
                    {
                        break;
                    }
                    // Each row lies across its column direction, centred on it with half-length
                    // lineHalfLength. Only central-column rows are marked as middle lines.
                    allLines[teamIt].Add(new Line(centerPos + (currentPoint * (startingDistance + currentCenter)) + ((Quaternion.Euler(0f, 90f, 0f) * currentPoint).normalized * lineHalfLength),
                                 centerPos + (currentPoint * (startingDistance + currentCenter)) - ((Quaternion.Euler(0f, 90f, 0f) * currentPoint).normalized * lineHalfLength),
                                 (lineIt == 0)));
                    currentCenter += linePlacementK;

                    clusterAmount--;
                    if (clusterAmount <= 0)
                    {
                        currentCenter += Random.Range(5f, 11f);
                        lineHalfLength = Random.Range(4f, 9f) * (lineIt > 0 ? 0.75f : 1f);
                        linePlacementK = Random.Range(2f, 4.5f);
                        clusterAmount = Random.Range(1, 5);
                    }
                }
            }
        }

        for (int i = 0; i < allLines.Length; i++)
        {
            for (int i2 = 0; i2 < allLines[i].Count; i2++)
            {
                if (debug)
                {
                    DrawLine(allLines[i][i2].p1, allLines[i][i2].p2, i == 0 ? Color.blue : Color.red);
                }
            }
        }

        for (int i = 0; i < 2; i++)
        {
            List<Line> availableLines = allLines[i].OrderByDescending(n => Vector3.Distance(n.Center, origin)).ToList();
            int totalUnitAmount = factionAmount[i];
            UnitDatabase.UD_Unit[] units = (i == 0 ? blueUnits : redUnits);

            int possibleUnitAmount = 0;
            for (int i2 = 0; i2 < availableLines.Count; i2++)
            {
                possibleUnitAmount += availableLines[i2].UnitSpawnPoints.Length;
            }

            // The requested amount is clamped to the total number of spawn points over all of the
            // team's rows.
            if (totalUnitAmount > possibleUnitAmount)
            {
                totalUnitAmount = possibleUnitAmount;
            }

            // Each pass picks a random remaining row and a random unit type, fills every spawn
            // point of that row with it, and removes the row. Rows are filled whole, so the last
            // row can add more units than remain. The loop ends when the amount is used up, rows
            // run out, or the team has no allowed units.
            while (totalUnitAmount > 0 && availableLines.Count > 0 && units.Length > 0)
            {
                int ranLineIndex = UnityEngine.Random.Range(0, availableLines.Count);
                if (ranLineIndex >= availableLines.Count)
                {
                    continue;
                }

                Line currentLine = availableLines[ranLineIndex];
                Vector3[] cLSpawnPoints = currentLine.UnitSpawnPoints;
                int randomUnitIndex = UnityEngine.Random.Range(0, units.Length);
                if (currentLine.isMiddleLine)
                {
                    // On central rows, up to 250 redraws look for a prefab without Modern_AI. If
                    // all of them fail, the last draw is used.
                    for (int i2 = 250; units[randomUnitIndex].Prefab.GetComponent<Modern_AI>() != null && i2 > 0; randomUnitIndex = UnityEngine.Random.Range(0, units.Length), i2--) { } // make more random attempts to find a unit without a ModernAI for the middle row
                }

                for (int i2 = 0; i2 < cLSpawnPoints.Length; i2++)
                {
                    // Every unit faces the origin, and its behaviour is Default with range _1x and
                    // a random value from 25 to 100.
                    cbo.Add(new CustomBattleData.CustomBattleObject(units[randomUnitIndex].id, ///int _id
                        (i == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red), ///Unit.UnitType _type
                        false, ///bool _isObject,false
                        false, ///bool _isStructure,false
                        false, ///bool _isAnimal,false
                        cLSpawnPoints[i2], ///Vector3 _pos,
                        Quaternion.LookRotation(origin - cLSpawnPoints[i2]).eulerAngles, ///Vector3 _rot
                        new CustomBattleData.CustomBattleObject.UnitBehaviour(CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Default,
                            CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1x, null, false, UnityEngine.Random.Range(25f, 100f)), ///UnitBehaviour _behaviour
                        false, ///bool _unitCountsForObjectiveTarget = false,
                        null, ///CustomUnitCreator.CustomUnitData _customUnitInfo = null,
                        0uL, ///ulong _buildingLinkID = 0uL,
                        null, ///UnitSpawner.SpawningQueue _queueInfo = null,
                        0f, ///float _unitHealth = 0f,
                        0, ///int _indexNumber = -1,
                        false //bool _belongsToAttacker = false
                        ));

                    totalUnitAmount--;
                }

                availableLines.RemoveAt(ranLineIndex);
            }
        }
    }
    /// <summary>
    /// Places units as for deathmatch, then sets a flag 75 units from the stored origin along the
    /// axis. Blue rows extend along the positive axis, so a blue player gets the flag on the
    /// negative side, among red's rows, and any other player type gets it on the positive side.
    /// Units within 20 of the flag switch to Guard. The flag itself is added as an object with id
    /// -3 facing the origin.
    /// </summary>
    private static void ReachPointUnitPlacement(out List<CustomBattleData.CustomBattleObject> cbo, ref UnitDatabase.UD_Unit[] blueUnits, ref UnitDatabase.UD_Unit[] redUnits, int[] factionAmount, bool debug = false)
    {
        DeathmatchUnitPlacement(out cbo, ref blueUnits, ref redUnits, factionAmount, false);
        Vector3 randomFlagPoint = Vector3.zero;
        if (Settings.playerType == Unit.UnitType.Blue)
        {
            randomFlagPoint = lastOrigin - (lastMainBattleAxis * 75f);
        }
        else
        {
            randomFlagPoint = lastOrigin + (lastMainBattleAxis * 75f);
        }

        for (int i = 0; i < cbo.Count; i++)
        {
            if (Vector3.Distance(cbo[i].pos, randomFlagPoint) < 20f)
            {
                cbo[i].behaviour = new CustomBattleData.CustomBattleObject.UnitBehaviour(CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Guard,
                    CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._1_2x, null, false, UnityEngine.Random.Range(66f, 100f));
            }
        }

        cbo.Add(new CustomBattleData.CustomBattleObject(-3, Unit.UnitType.None, true, false, false, randomFlagPoint, Quaternion.LookRotation(lastOrigin - randomFlagPoint).eulerAngles));
    }
    /// <summary>
    /// Uses deathmatch placement unchanged. The amount zeroed in GenerateCustomBattle leaves one
    /// side empty.
    /// </summary>
    private static void ZombieSurvivalUnitPlacement(out List<CustomBattleData.CustomBattleObject> cbo, ref UnitDatabase.UD_Unit[] blueUnits, ref UnitDatabase.UD_Unit[] redUnits, int[] factionAmount, bool debug = false)
    {
        DeathmatchUnitPlacement(out cbo, ref blueUnits, ref redUnits, factionAmount, false);
    }

    /// <summary>
    /// Only indices 0, 1 and 4 map to a setting; every other index is rejected.
    /// </summary>
    private static bool GameModeAllowed(RandomBattleData data, int gameModeIndex)
    {
        if(gameModeIndex == 0 && data.allowDeathmatch)
        {
            return true;
        }
        if(gameModeIndex == 1 && data.allowReachPoint)
        {
            return true;
        }
        if(gameModeIndex == 4 && data.allowZombieSurvival)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Called only from the debug branches of DeathmatchUnitPlacement; its body is empty.
    /// </summary>
    private static void DrawLine(Vector3 p1, Vector3 p2, Color color)
    {
    }
    private static void DrawRect(Vector3 p1, Vector3 p2, Color color)
    {
    }
}
