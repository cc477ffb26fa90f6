/*
 * WriteBytes writes the Steam id, then the position's x, y and z, then the rotation's x, y, z and
 * w. ReadFrom reads them back in that same order, so the two must change together.
 */
using MELDEVEX.BinConversion;
using UnityEngine;

// Where a player's camera is: sent by NetworkPlayerCamera, applied by the others' copies of it.
public struct NetPlayerCameraNetMessage : IMessagePayload
{
	public ulong steamId;

	public Vector3 position;

	public Quaternion rotation;

	public NetPlayerCameraNetMessage(ulong steamId, Vector3 position, Quaternion rotation)
	{
		this.steamId = steamId;
		this.position = position;
		this.rotation = rotation;
	}

	public void WriteBytes(BinWriter writer)
	{
		writer.Write(steamId);
		writer.Write(position.x);
		writer.Write(position.y);
		writer.Write(position.z);
		writer.Write(rotation.x);
		writer.Write(rotation.y);
		writer.Write(rotation.z);
		writer.Write(rotation.w);
	}

	public void ReadFrom(BinReader reader)
	{
		steamId = reader.ReadUInt64();
		// C# evaluates arguments left to right, so the three reads fill x, y and z in the order
		// they were written.
		position = new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
		rotation = new Quaternion(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
	}
}
