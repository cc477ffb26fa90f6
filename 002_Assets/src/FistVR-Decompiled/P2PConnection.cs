/*
 * A Steam client connection that counts traffic and turns incoming bytes into NetworkMessage
 * events. Send and SendPtr send reliably and add to the send counters. OnMessage copies the native
 * buffer, parses it and raises onReceivedNetworkMessage.
 */
using UnityEngine;
using System;
using System.Linq;
using Steamworks;
using Steamworks.Data;
using System.Runtime.InteropServices;
 
public class P2PConnection : ConnectionManager
{
	public delegate void NetworkMessageReceive(NetworkMessage netMessage);
 
	public string Username { get; private set; }
 
	public SteamId UserId { get; private set; }
 
	public event NetworkMessageReceive onReceivedNetworkMessage;
 
	public long BytesSend { get; private set; }
 
	public long BytesReceived { get; private set; }
 
	public long MessagesSend { get; private set; } = 0;
 
	public long MessagesReceived { get; private set; } = 0;
 
	public void SetData(string username, SteamId userId)
	{
		Username = username;
		UserId = userId;
 
		// The connection name is set to the username as well, alongside Username.
		ConnectionName = username;
	}
 
	public override void OnConnecting(ConnectionInfo data)
	{
		base.OnConnecting(data);
		MP.Log(Username + " started to connect to the P2PSocket", MP.LogType.Connection);
	}
 
	public override void OnConnected(ConnectionInfo data)
	{
		base.OnConnected(data);
		MP.Log(Username + " connected to the P2PSocket", MP.LogType.Connection);
	}
 
	public override void OnDisconnected(ConnectionInfo data)
	{
		base.OnDisconnected(data);
		MP.Log(Username + " disconnected from the P2PSocket", MP.LogType.Connection);
	}
 
	public void Send(byte[] serializedMessage)
	{
		Connection.SendMessage(serializedMessage, SendType.Reliable);
		BytesSend += serializedMessage.Length;
		MessagesSend++;
	}
 
	public void SendPtr(IntPtr ptr, int size)
	{
		Connection.SendMessage(ptr, size, SendType.Reliable);
		BytesSend += size;
		MessagesSend++;
	}
 
	public override void OnMessage(IntPtr data, int size, long messageNum, long recvTime, int channel)
	{
		// Counters are updated before parsing, so messages that fail to parse are still counted.
		BytesReceived += size;
		MessagesReceived++;
		try
		{
			// The native buffer is copied into a managed array before parsing.
			byte[] message = new byte[size];
			Marshal.Copy(data, message, 0, size);
			NetworkMessage netMessage = NetworkMessage.Parse(message);
 
			if (onReceivedNetworkMessage != null)
			{
				// Any exception from parsing or from a handler is caught and discarded, so
				// receiving continues.
				onReceivedNetworkMessage(netMessage);
			}
		}
		catch
		{
		}
	}
 
}
