/*
 * Tracks a fixed set of Steam user stats and changes them through the Steamworks SteamUserStats
 * API. Start requests the current values and registers each stat name with its INT or FLOAT kind.
 * AddToStat and the two MaxStat overloads look a name up in that list and pick the matching typed
 * call, then raise UpdateRequired. Store pushes pending changes to Steam and clears the flag only
 * on success. Start and every stat-changing method return early unless SteamManager reports Steam
 * initialized and logged in, so SteamManager.Init has to run before this component's Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class SteamAchievements : MonoBehaviour
{
    /// <summary>
    /// Set to whichever instance ran Awake last; callers reach the component through Instance.
    /// </summary>
    private static SteamAchievements instance;
    public static SteamAchievements Instance { get { return instance; } }

    /// <summary>
    /// Raised when AddToStat or MaxStat finds a registered stat, and cleared only by a successful
    /// Store, so callers can poll it to decide when to store.
    /// </summary>
    public bool UpdateRequired { get; private set; }

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Without a logged-in Steam session nothing is added to the list, so later lookups by name
        // find none of the stats below.
        if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
            return;

        // Asks Steam for the user's current stat values before the lookup list is built.
        SteamUserStats.RequestCurrentStats();

        // Each name is passed unchanged to SteamUserStats, so it has to match the stat's API name;
        // its type picks the int or float overload.
        stats.Add(new SteamStatistic("Created_Started_Battles", SteamStatType.INT));
        stats.Add(new SteamStatistic("Conquest_Wins", SteamStatType.INT));
        stats.Add(new SteamStatistic("KOTH_Wins", SteamStatType.INT));
        stats.Add(new SteamStatistic("Zombie_Time", SteamStatType.FLOAT));
        stats.Add(new SteamStatistic("RandomBattle_Wins", SteamStatType.INT));
        stats.Add(new SteamStatistic("PublishedMaps", SteamStatType.INT));
        stats.Add(new SteamStatistic("PlayedWorkshopMaps", SteamStatType.INT));
        stats.Add(new SteamStatistic("Deaths", SteamStatType.INT));
        stats.Add(new SteamStatistic("Kills", SteamStatType.INT));
        stats.Add(new SteamStatistic("KillsInGame", SteamStatType.INT));
        stats.Add(new SteamStatistic("FinishedBattles", SteamStatType.INT));
        stats.Add(new SteamStatistic("KilledTeammatesInGame", SteamStatType.INT));
        stats.Add(new SteamStatistic("DestroyedObjects", SteamStatType.INT));
        stats.Add(new SteamStatistic("KilledHorsesInGame", SteamStatType.INT));
        stats.Add(new SteamStatistic("ArenaRound", SteamStatType.INT));
        stats.Add(new SteamStatistic("PublishedUnits", SteamStatType.INT));
    }

    public void AddToStat(string name, int value)
    {
        try
        {
            if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
                return;

            // Scans the whole list without stopping at the first match, so a duplicated name would
            // apply the increment once per entry; an unknown name changes nothing and leaves
            // UpdateRequired as it was.
            for (int i = 0; i < stats.Count; ++i)
            {
                if (stats[i].name == name)
                {
                    // FLOAT stats receive the int converted to float, e.g. 3 becomes 3.0f.
                    if (stats[i].type == SteamStatType.INT)
                        SteamUserStats.AddStat(name, value);
                    else if (stats[i].type == SteamStatType.FLOAT)
                        SteamUserStats.AddStat(name, (float)value);

                    UpdateRequired = true;
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only printed and never rethrown, so the caller sees no failure.
            print("Catched AddToStat exception:");
            print(ex.Message + "\n" + ex.StackTrace);
        }
    }
    public void MaxStat(string name, int value)
    {
        try
        {
            if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
                return;

            for (int i = 0; i < stats.Count; ++i)
            {
                if (stats[i].name == name)
                {
                    if (stats[i].type == SteamStatType.INT)
                    {
                        // Writes only when the stored value is lower: with 5 stored, 8 sets 8
                        // while 3 leaves 5.
                        if (SteamUserStats.GetStatInt(name) < value)
                            SteamUserStats.SetStat(name, value);
                    }
                    else if (stats[i].type == SteamStatType.FLOAT)
                    {
                        if (SteamUserStats.GetStatFloat(name) < value)
                            SteamUserStats.SetStat(name, (float)value);
                    }

                    // Raised even when no higher value was written, so a later Store may run with
                    // nothing changed.
                    UpdateRequired = true;
                }
            }
        }
        catch
        {
        }
    }
    public void MaxStat(string name, float value)
    {
        try
        {
            if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
                return;

            for (int i = 0; i < stats.Count; ++i)
            {
                if (stats[i].name == name)
                {
                    if (stats[i].type == SteamStatType.INT)
                    {
                        // INT stats compare against the float truncated toward zero: 7.9 becomes
                        // 7, so with 7 stored nothing changes.
                        if (SteamUserStats.GetStatInt(name) < (int)value)
                            SteamUserStats.SetStat(name, (int)value);
                    }
                    else if (stats[i].type == SteamStatType.FLOAT)
                    {
                        if (SteamUserStats.GetStatFloat(name) < value)
                            SteamUserStats.SetStat(name, value);
                    }

                    UpdateRequired = true;
                }
            }
        }
        catch
        {
            print("MaxStat exception!");
        }
    }

    public void Store()
    {
        try {
            // StoreStats reports failure by returning false; UpdateRequired then stays true so a
            // later Store can retry.
            if (SteamUserStats.StoreStats())
                UpdateRequired = false;
            else
                print("Could not update steam stats! (No error)");
        }
        catch(Exception ex)
        {
            print("Could not update steam stats!");
            print(ex.Message + " " + ex.StackTrace);
        }
    }

    [ContextMenu("PrintStats")]
    void PrintStats()
    {
        for (int i = 0; i < stats.Count; ++i)
        {

        }
    }

    /// <summary>
    /// Selects which SteamUserStats overload, int or float, a stat is read and written with.
    /// </summary>
    public enum SteamStatType
    {
        INT, FLOAT
    }

    /// <summary>
    /// Name and type pair that AddToStat and MaxStat match by exact string comparison.
    /// </summary>
    [System.Serializable]
    public class SteamStatistic
    {
        public string name;
        public SteamStatType type;

        public SteamStatistic(string name, SteamStatType type)
        {
            this.name = name;
            this.type = type;
        }
    }
    /// <summary>
    /// Filled in Start; serialized so the registered stats show in the Inspector.
    /// </summary>
    [SerializeField, Readonly]
    List<SteamStatistic> stats = new List<SteamStatistic>();
}
