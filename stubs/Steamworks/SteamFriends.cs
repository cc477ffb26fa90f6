// Stand-in for Facepunch.Steamworks (Steamworks.SteamFriends): no friends list; the overlay only logs what it would open.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static IEnumerable<Friend> GetFriends()
        {
            yield break;
        }

        public static void OpenWebOverlay(string url, bool overlay = false)
        {
            SteamClient.Log("overlay would open " + url);
        }
    }
}
