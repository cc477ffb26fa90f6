// Stand-in for Facepunch.Steamworks (Steamworks.SocketManager): a relay socket of this process that ConnectRelay reaches by its owner's id.
using System;
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
    public class SocketManager
    {
        internal readonly List<LocalRelay.End> ends = new List<LocalRelay.End>();

        public virtual void OnConnecting(Connection connection, ConnectionInfo info)
        {
            connection.Accept();
        }

        public virtual void OnConnected(Connection connection, ConnectionInfo info)
        {
        }

        public virtual void OnDisconnected(Connection connection, ConnectionInfo info)
        {
            connection.Close();
        }

        public virtual void OnMessage(Connection connection, NetIdentity identity, IntPtr data, int size, long messageNum, long recvTime, int channel)
        {
        }

        // Runs pending connection changes, then up to bufferSize messages.
        public void Receive(int bufferSize = 32)
        {
            // Unlike Facepunch, where status changes reach these handlers through Steam callbacks,
            // this stub dispatches them only when Receive runs, and before any message.
            foreach (LocalRelay.End e in ends.ToArray())
            {
                while (e.Changes.Count > 0)
                {
                    ConnectionState s = e.Changes.Dequeue();
                    if (s == ConnectionState.Connecting)
                        OnConnecting(e.Connection, e.Info(s));
                    else if (s == ConnectionState.Connected)
                        OnConnected(e.Connection, e.Info(s));
                    else
                        OnDisconnected(e.Connection, e.Info(s));
                }
            }
            int left = bufferSize;
            foreach (LocalRelay.End e in ends.ToArray())
            {
                while (left > 0 && e.Inbox.Count > 0)
                {
                    left--;
                    LocalRelay.Deliver(e, (ptr, size, num) => OnMessage(e.Connection, e.Remote, ptr, size, num, LocalRelay.Now, 0));
                }
            }
        }

        public bool Close()
        {
            LocalRelay.StopListening(this);
            foreach (LocalRelay.End e in ends.ToArray())
                LocalRelay.Close(e);
            return true;
        }
    }
}
