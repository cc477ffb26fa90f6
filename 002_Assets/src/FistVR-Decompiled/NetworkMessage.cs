/*
 * Network messages travel as a 4-byte integer type followed by the payload's own bytes. Bytes
 * writes that layout; ParseType reads only the type; Parse reads the type, creates the matching
 * payload with GetPayload and lets it read the remaining bytes.
 */
using System;
using MELDEVEX.BinConversion;
using UnityEngine;
 
[Serializable]
public struct NetworkMessage
{
    private NetMessageType type;
    private IMessagePayload data;
 
	public NetMessageType Type => type;
	public IMessagePayload Data => data;
    public byte[] Bytes
    {
        // Builds a new array on each access, so callers sending the same message twice should keep
        // the result.
        get
        {
            BinWriter writer = new BinWriter(4);
            writer.Write((int)type);
            data.WriteBytes(writer);
            return writer.ToArray();
        }
    }
	
	public NetworkMessage(NetMessageType type, IMessagePayload data)
	{
		this.type = type;
		this.data = data;
	}
 
	public static unsafe NetMessageType ParseType(byte[] bytes)
	{
		// Arrays shorter than the 4-byte header report Empty instead of reading past the end.
		if (bytes.Length < 4)
		{
			return NetMessageType.Empty;
		}
 
		fixed (byte* pointer = &bytes[0])
		{
			// Reads the first four bytes as a native int without going through BinReader.
			return (NetMessageType)(*(int*)pointer);
		}
	}
 
	public static NetworkMessage Parse(byte[] bytes)
	{
		BinReader reader = new BinReader(bytes);
 
		NetworkMessage netMessage = new NetworkMessage();
		netMessage.type = (NetMessageType)reader.ReadInt32();
		// The payload type must be chosen from the header before ReadFrom can read the rest of the
		// bytes.
		netMessage.data = GetPayload(netMessage.type);
 
		netMessage.data.ReadFrom(reader);
 
		return netMessage;
	}
 
	private static IMessagePayload GetPayload(NetMessageType type)
	{
		switch (type)
		{
			case NetMessageType.Empty:
				return new EmptyNetMessage();
			case NetMessageType.Ping:
				return new PingNetMessage();
			case NetMessageType.String:
				return new StringNetMessage();
            case NetMessageType.Vector3:
                return new Vector3NetMessage();
			case NetMessageType.StartGame:
				return new StartGameNetMessage();
			case NetMessageType.NetPlayerCamera:
				return new NetPlayerCameraNetMessage();
		}
 
		// Unknown types are logged and treated as Empty, so their payload bytes are read as an
		// empty message.
		MP.Log("Missing IMessagePayload switch label!", MP.LogType.Message);
		return new EmptyNetMessage();
	}
}
