/*
 * Plain float copy of a Quaternion that serializers can store, with implicit conversions in both
 * directions copying x, y, z and w unchanged.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerializableQuaternion
{
	public float x;

	public float y;

	public float z;

	public float w;

	public static implicit operator Quaternion(SerializableQuaternion v)
	{
		return new Quaternion(v.x, v.y, v.z, v.w);
	}

	public static implicit operator SerializableQuaternion(Quaternion v)
	{
		return new SerializableQuaternion(v.x, v.y, v.z, v.w);
	}

	public SerializableQuaternion(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}
}
