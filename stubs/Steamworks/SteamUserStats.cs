// Stand-in for Facepunch.Steamworks (Steamworks.SteamUserStats): stats kept per user in a JSON file; StoreStats saves them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Steamworks
{
    public static class SteamUserStats
    {
        class StatsFile
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
        }

        static StatsFile stats;
        static ulong statsUser;

        static string FilePath => Path.Combine(SteamClient.UserFolder(statsUser), "stats.json");

        static StatsFile Current
        {
            get
            {
                if (stats == null || statsUser != SteamClient.SteamId)
                    RequestCurrentStats();
                return stats;
            }
        }

        public static bool RequestCurrentStats()
        {
            statsUser = SteamClient.SteamId;
            stats = null;
            try
            {
                if (File.Exists(FilePath))
                    stats = JsonSerializer.Deserialize<StatsFile>(File.ReadAllText(FilePath));
            }
            catch (Exception e)
            {
                SteamClient.Log("could not read stats: " + e.Message);
            }
            stats ??= new StatsFile();
            return SteamClient.IsValid;
        }

        public static int GetStatInt(string name) => Current.Ints.TryGetValue(name, out int v) ? v : 0;

        public static float GetStatFloat(string name) => Current.Floats.TryGetValue(name, out float v) ? v : 0f;

        /// <summary>
        /// Any name is accepted and true is always returned here, unlike Steam, where setting a
        /// stat fails for a name not defined for the app or for a value of the wrong type.
        /// </summary>
        public static bool SetStat(string name, int value)
        {
            Current.Ints[name] = value;
            return true;
        }

        public static bool SetStat(string name, float value)
        {
            Current.Floats[name] = value;
            return true;
        }

        public static bool AddStat(string name, int amount) => SetStat(name, GetStatInt(name) + amount);

        public static bool AddStat(string name, float amount) => SetStat(name, GetStatFloat(name) + amount);

        public static bool StoreStats()
        {
            try
            {
                StatsFile s = Current;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(s));
                return true;
            }
            catch (Exception e)
            {
                SteamClient.Log("could not store stats: " + e.Message);
                return false;
            }
        }

        // Players online: the one local user when signed in.
        public static Task<int> PlayerCountAsync() => Task.FromResult(SteamClient.IsValid ? 1 : 0);
    }
}
