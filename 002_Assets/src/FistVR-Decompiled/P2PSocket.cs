/*
 * A host-side Steam socket that tracks the expected lobby members and relays traffic between them.
 * SetData lists the members. The connect and disconnect callbacks record each member's connection
 * and its latest info. OnMessage forwards incoming bytes to every other member without parsing
 * them, and BroadcastMessage sends to each member that has a connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Steamworks;
using Steamworks.Data;
 
public class P2PSocket : SocketManager
{
	[Serializable]
	public class PlayerData
	{
		public SteamId id;
 
		public Connection? connection;
 
		public ConnectionInfo? connectionInfo;
	}
 
	public string Hostname { get; private set; }
 
	public SteamId HostId { get; private set; }
 
	/// <summary>
	/// A player counts as connected only when its stored info has the state Connected. An empty
	/// member list makes this true.
	/// </summary>
	public bool AllPlayerConnected => playerData.All(n => n != null && n.connection.HasValue && n.connectionInfo.HasValue && n.connectionInfo.Value.State == ConnectionState.Connected);
 
	public int PlayerConnectedAmount => playerData.Count(n => n != null && n.connection.HasValue && n.connectionInfo.HasValue && n.connectionInfo.Value.State == ConnectionState.Connected);
 
	private List<PlayerData> playerData = new List<PlayerData>();
 
	public void SetData(string hostname, SteamId hostId, SteamId[] members)
	{
		Hostname = hostname;
		HostId = hostId;
 
		// Resets every member to having no connection, even members that were already connected.
		playerData = new List<PlayerData>(members.Length);
		for (int i = 0; i < members.Length; i++)
		{
			playerData.Add(new PlayerData { id = members[i], connection = null, connectionInfo = null });
		}
	}
 
	public override void OnConnecting(Connection connection, Steamworks.Data.ConnectionInfo data)
	{
		base.OnConnecting(connection, data);
	}
 
	public override void OnConnected(Connection connection, Steamworks.Data.ConnectionInfo data)
	{
		base.OnConnected(connection, data);
		UpdatePlayerConnectionData(connection, data);
 
		MP.Log(data.Identity.SteamId + " connected to the P2PSocket (" + Hostname + ")", MP.LogType.Socket);
	}
 
	public override void OnDisconnected(Connection connection, Steamworks.Data.ConnectionInfo data)
	{
		base.OnDisconnected(connection, data);
		UpdatePlayerConnectionData(connection, data);
 
		MP.Log(data.Identity.SteamId + " disconnected from the P2PSocket (" + Hostname + ")", MP.LogType.Socket);
	}
 
	/// <summary>
	/// Only ids listed in SetData are tracked; a connection from any other id is ignored.
	/// </summary>
	private void UpdatePlayerConnectionData(Connection connection, Steamworks.Data.ConnectionInfo data)
	{
		for (int i = 0; i < playerData.Count; i++)
		{
			if (playerData[i].id == data.Identity.SteamId)
			{
				playerData[i].connection = connection;
				playerData[i].connectionInfo = data;
 
				return;
			}
		}
	}
 
	/// <summary>
	/// The sender is excluded by comparing its identity with each member id, and the raw buffer is
	/// passed on without being copied.
	/// </summary>
	public override void OnMessage(Connection connection, NetIdentity identity, IntPtr data, int size, long messageNum, long recvTime, int channel)
	{
		// Broadcast message to allplayers
		for (int i = 0; i < playerData.Count; i++)
		{
			if (playerData[i].id != (SteamId)identity && playerData[i].connection != null)
			{
				playerData[i].connection.Value.SendMessage(data, size, SendType.Reliable);
			}
		}
	}
 
	public void BroadcastMessage(byte[] message)
	{
		for (int i = 0; i < playerData.Count; i++)
		{
			// Members that have never connected are skipped.
			if (playerData[i].connection == null)
			{
				continue;
			}
 
			playerData[i].connection.Value.SendMessage(message, SendType.Reliable);
		}
	}
}
