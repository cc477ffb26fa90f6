// Stand-in for Facepunch.Steamworks (the Steam relay network behind the sockets): links sockets and connections of this process.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Steamworks.Data;

namespace Steamworks
{
    internal static class LocalRelay
    {
        internal class End
        {
            public uint Id;
            public End Peer;
            public SteamId Remote;
            public ConnectionState State;
            public string Name;
            public SocketManager Socket;
            public readonly Queue<ConnectionState> Changes = new Queue<ConnectionState>();
            public readonly Queue<byte[]> Inbox = new Queue<byte[]>();
            public long Received;

            public Connection Connection => new Connection { Id = Id };
            public ConnectionInfo Info(ConnectionState s) => new ConnectionInfo { identity = Remote, state = s };

            public void Change(ConnectionState s)
            {
                State = s;
                Changes.Enqueue(s);
            }
        }

        static readonly Dictionary<uint, End> ends = new Dictionary<uint, End>();
        static readonly Dictionary<(ulong, int), SocketManager> sockets = new Dictionary<(ulong, int), SocketManager>();
        static uint lastId;

        public static End Find(uint id) => ends.TryGetValue(id, out End e) ? e : null;

        static End NewEnd(SteamId remote)
        {
            var e = new End { Id = ++lastId, Remote = remote };
            ends[e.Id] = e;
            return e;
        }

        public static bool Listen(SocketManager socket, SteamId owner, int port)
        {
            if (sockets.ContainsKey((owner, port)))
                return false;
            sockets[(owner, port)] = socket;
            return true;
        }

        public static void StopListening(SocketManager socket)
        {
            foreach (var pair in new List<KeyValuePair<(ulong, int), SocketManager>>(sockets))
                if (pair.Value == socket)
                    sockets.Remove(pair.Key);
        }

        // The client's end; when no socket listens there it fails on the client's next Receive.
        public static End Connect(SteamId server, int port)
        {
            End client = NewEnd(server);
            if (!sockets.TryGetValue((server, port), out SocketManager socket))
            {
                client.Change(ConnectionState.ProblemDetectedLocally);
                return client;
            }
            End host = NewEnd(SteamClient.SteamId);
            host.Socket = socket;
            client.Peer = host;
            host.Peer = client;
            socket.ends.Add(host);
            host.Change(ConnectionState.Connecting);
            client.Change(ConnectionState.Connecting);
            return client;
        }

        public static Result Accept(End e)
        {
            // A missing end and a connection that is not in the Connecting state both give
            // InvalidParam, while Steam answers the wrong-state case with InvalidState.
            if (e == null || e.Peer == null || e.State != ConnectionState.Connecting)
                return Result.InvalidParam;
            e.Change(ConnectionState.Connected);
            e.Peer.Change(ConnectionState.Connected);
            return Result.OK;
        }

        public static bool Close(End e)
        {
            if (e == null)
                return false;
            ends.Remove(e.Id);
            e.Socket?.ends.Remove(e);
            e.State = ConnectionState.None;
            if (e.Peer != null && ends.ContainsKey(e.Peer.Id))
                e.Peer.Change(ConnectionState.ClosedByPeer);
            return true;
        }

        public static Result Send(End e, byte[] data)
        {
            if (e == null)
                return Result.InvalidParam;
            if (e.Peer == null || (e.State != ConnectionState.Connected && e.State != ConnectionState.Connecting))
                return Result.NoConnection;
            // No message size limit is checked, while Steam rejects messages above its maximum
            // size with LimitExceeded.
            e.Peer.Inbox.Enqueue(data);
            return Result.OK;
        }

        // Hands a message to the game in unmanaged memory, freed after the call.
        public static void Deliver(End e, Action<IntPtr, int, long> call)
        {
            byte[] data = e.Inbox.Dequeue();
            IntPtr ptr = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            try
            {
                Marshal.Copy(data, 0, ptr, data.Length);
                call(ptr, data.Length, ++e.Received);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static long Now => Environment.TickCount64 * 1000;
    }
}
