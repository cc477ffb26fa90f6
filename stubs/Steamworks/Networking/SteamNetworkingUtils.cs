// Stand-in for Facepunch.Steamworks (Steamworks.SteamNetworkingUtils): every party is in this process, so pings are zero.
namespace Steamworks
{
    public struct SteamNetworkingPOPID
    {
    }

    public static class SteamNetworkingUtils
    {
        public static SteamNetworkingPOPID? LocalPingLocation => SteamClient.IsValid ? new SteamNetworkingPOPID() : (SteamNetworkingPOPID?)null;

        public static int EstimatePingTo(SteamNetworkingPOPID target) => 0;
    }
}
