// Stand-in for Facepunch.Steamworks (Steamworks.SteamNetworkingSockets): relay sockets and connections inside this process.
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamNetworkingSockets
    {
        public static T CreateRelaySocket<T>(int virtualport = 0) where T : SocketManager, new()
        {
            var socket = new T();
            if (!LocalRelay.Listen(socket, SteamClient.SteamId, virtualport))
                SteamClient.Log($"a relay socket already listens for {SteamClient.SteamId} on port {virtualport}");
            return socket;
        }

        public static T ConnectRelay<T>(SteamId serverId, int virtualport = 0) where T : ConnectionManager, new()
        {
            var manager = new T();
            manager.Connection = LocalRelay.Connect(serverId, virtualport).Connection;
            return manager;
        }
    }
}
