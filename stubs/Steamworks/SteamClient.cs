// Stand-in for Facepunch.Steamworks (Steamworks.SteamClient): plain sign-in as one local user; no Steam client.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public static class SteamClient
    {
        // Not in Steam: where the workshop, stats and other kept data live (the host sets it beside persistentDataPath).
        public static string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AncientWarfare3", "steam");

        const ulong LocalUserId = 76561198000000001UL;
        const string LocalUserName = "LocalPlayer";

        static bool valid;
        static ulong userId = LocalUserId;
        static string userName = LocalUserName;
        static readonly Dictionary<ulong, string> names = new Dictionary<ulong, string> { { LocalUserId, LocalUserName } };

        internal static uint AppId;

        public static bool IsValid => valid;
        public static bool IsLoggedOn => valid;
        public static SteamId SteamId => userId;
        public static string Name => userName;

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            AppId = appid;
            valid = true;
        }

        public static bool RestartAppIfNecessary(uint appid) => false;

        public static void Shutdown()
        {
            valid = false;
        }

        // Not in Steam, test-only: act as another user of this process (e.g. a second lobby member or relay client).
        public static void SetLocalUserForTest(SteamId id, string name)
        {
            userId = id;
            userName = name;
            lock (names) names[id] = name;
        }

        internal static string NameOf(ulong id)
        {
            lock (names) return names.TryGetValue(id, out string n) ? n : "[unknown]";
        }

        internal static string UserFolder(ulong id) => Path.Combine(DataFolder, "users", id.ToString());

        internal static void Log(string message) => Console.WriteLine("[Steam] " + message);
    }
}
