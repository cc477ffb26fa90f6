/*
 * Stores a three-float vector in public fields so the XML save files can hold it, and converts
 * implicitly to and from UnityEngine.Vector3. The operators return new values, while Normalize and
 * Scale change the struct in place.
 */
using System;
using UnityEngine;

// A Vector3 that the save files (XML) can hold; converts to and from UnityEngine.Vector3.
[Serializable]
public struct SerializableVector3
{
	public float x;
	public float y;
	public float z;

	public SerializableVector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static SerializableVector3 zero => new SerializableVector3(0f, 0f, 0f);

	public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);

	/// <summary>
	/// Lengths at or below 1E-05 become the zero vector instead of dividing by a near-zero length;
	/// for example (3,0,4) has magnitude 5 and becomes (0.6,0,0.8).
	/// </summary>
	public void Normalize()
	{
		float m = magnitude;
		if (m > 1E-05f)
		{
			x /= m;
			y /= m;
			z /= m;
		}
		else
		{
			x = y = z = 0f;
		}
	}

	// Multiplies every component by the same component of scale
	public void Scale(SerializableVector3 scale)
	{
		x *= scale.x;
		y *= scale.y;
		z *= scale.z;
	}

	public static implicit operator Vector3(SerializableVector3 v) => new Vector3(v.x, v.y, v.z);
	public static implicit operator SerializableVector3(Vector3 v) => new SerializableVector3(v.x, v.y, v.z);

	public static SerializableVector3 operator +(SerializableVector3 a, SerializableVector3 b) => new SerializableVector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static SerializableVector3 operator -(SerializableVector3 a, SerializableVector3 b) => new SerializableVector3(a.x - b.x, a.y - b.y, a.z - b.z);
	// Mixed with Vector3 spelled out, else the operators of both types would fit and the call would be ambiguous
	public static SerializableVector3 operator +(SerializableVector3 a, Vector3 b) => new SerializableVector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static SerializableVector3 operator +(Vector3 a, SerializableVector3 b) => new SerializableVector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static SerializableVector3 operator -(Vector3 a, SerializableVector3 b) => new SerializableVector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static SerializableVector3 operator *(SerializableVector3 v, float f) => new SerializableVector3(v.x * f, v.y * f, v.z * f);
	/// <summary>
	/// Compares the components exactly, with no tolerance, so values that differ only by rounding
	/// are unequal; Equals uses the same test.
	/// </summary>
	public static bool operator ==(SerializableVector3 a, SerializableVector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
	public static bool operator !=(SerializableVector3 a, SerializableVector3 b) => !(a == b);

	public override bool Equals(object obj) => obj is SerializableVector3 && this == (SerializableVector3)obj;
	/// <summary>
	/// Shifts y left and z right by two bits before the XOR, so equal values in different
	/// components add different bits to the hash.
	/// </summary>
	public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2;
}
