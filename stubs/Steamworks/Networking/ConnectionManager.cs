// Stand-in for Facepunch.Steamworks (Steamworks.ConnectionManager): a relay connection from ConnectRelay to a socket of this process.
using System;
using Steamworks.Data;

namespace Steamworks
{
    public class ConnectionManager
    {
        public Connection Connection;

        public string ConnectionName
        {
            get => Connection.ConnectionName;
            set => Connection.ConnectionName = value;
        }

        public virtual void OnConnecting(ConnectionInfo info)
        {
        }

        public virtual void OnConnected(ConnectionInfo info)
        {
        }

        public virtual void OnDisconnected(ConnectionInfo info)
        {
            Connection.Close();
        }

        public virtual void OnMessage(IntPtr data, int size, long messageNum, long recvTime, int channel)
        {
        }

        // Runs pending connection changes, then up to bufferSize messages.
        public void Receive(int bufferSize = 32)
        {
            LocalRelay.End e = Connection.End;
            if (e == null)
                return;
            // Unlike Facepunch, where status changes come through Steam callbacks and Receive only
            // reads messages, this stub dispatches queued state changes here, so OnConnecting,
            // OnConnected and OnDisconnected wait for Receive.
            while (e.Changes.Count > 0)
            {
                ConnectionState s = e.Changes.Dequeue();
                if (s == ConnectionState.Connecting)
                    OnConnecting(e.Info(s));
                else if (s == ConnectionState.Connected)
                    OnConnected(e.Info(s));
                else
                    OnDisconnected(e.Info(s));
            }
            for (int i = 0; i < bufferSize && e.Inbox.Count > 0; i++)
                LocalRelay.Deliver(e, (ptr, size, num) => OnMessage(ptr, size, num, LocalRelay.Now, 0));
        }

        public void Close()
        {
            Connection.Close();
        }
    }
}
