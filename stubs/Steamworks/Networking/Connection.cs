// Stand-in for Facepunch.Steamworks (Steamworks.Data.Connection, ConnectionInfo, NetIdentity): one end of an in-process relay connection.
using System;
using System.Runtime.InteropServices;

namespace Steamworks.Data
{
    public struct Connection
    {
        public uint Id { get; set; }

        internal LocalRelay.End End => LocalRelay.Find(Id);

        public string ConnectionName
        {
            get => End?.Name;
            set { LocalRelay.End e = End; if (e != null) e.Name = value; }
        }

        public Result Accept() => LocalRelay.Accept(End);

        /// <summary>
        /// The linger flag, reason code and debug string are ignored here, while Facepunch passes
        /// them to Steam when closing.
        /// </summary>
        public bool Close(bool linger = false, int reasonCode = 0, string debugString = "Closing Connection") => LocalRelay.Close(End);

        /// <summary>
        /// The send type is ignored, so unreliable messages still arrive in order with none lost.
        /// </summary>
        public Result SendMessage(byte[] data, SendType sendType = SendType.Reliable) => LocalRelay.Send(End, (byte[])data.Clone());

        public Result SendMessage(IntPtr ptr, int size, SendType sendType = SendType.Reliable)
        {
            var data = new byte[size];
            Marshal.Copy(ptr, data, 0, size);
            return LocalRelay.Send(End, data);
        }

        public override string ToString() => Id.ToString();
    }

    public struct ConnectionInfo
    {
        internal NetIdentity identity;
        internal ConnectionState state;

        public NetIdentity Identity => identity;
        public ConnectionState State => state;
    }

    public struct NetIdentity
    {
        public SteamId SteamId { get; set; }

        public static implicit operator NetIdentity(SteamId value) => new NetIdentity { SteamId = value };
        public static implicit operator SteamId(NetIdentity value) => value.SteamId;

        public override string ToString() => SteamId.ToString();
    }
}
