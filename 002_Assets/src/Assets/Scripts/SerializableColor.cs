/*
 * Quantizes each Color channel to a byte and back, so a stored color can be compared, hashed and
 * round-tripped exactly once it has been quantized. The array helpers convert whole color lists
 * for saving.
 */
using System;
using UnityEngine;

// A color as four bytes that the save files (XML) can hold; converts to and from UnityEngine.Color.
[Serializable]
public struct SerializableColor : IEquatable<SerializableColor>
{
	public byte r;
	public byte g;
	public byte b;
	public byte a;

	private SerializableColor(byte r, byte g, byte b, byte a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	/// <summary>
	/// Clamps to 0..1 before scaling, so out-of-range values saturate: 0.2 becomes 51 and 1.5
	/// becomes 255.
	/// </summary>
	private static byte ToByte(float f)
	{
		return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
	}

	/// <summary>
	/// Explicit because the conversion loses precision; going back, 51 gives 0.2.
	/// </summary>
	public static explicit operator SerializableColor(Color c)
	{
		return new SerializableColor(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
	}

	public static implicit operator Color(SerializableColor c)
	{
		return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
	}

	public static SerializableColor[] CreateArrayFromColor(Color[] colors)
	{
		// A null input gives null, not an empty array; ArrayFromArmor does the same.
		if (colors == null)
		{
			return null;
		}
		SerializableColor[] result = new SerializableColor[colors.Length];
		for (int i = 0; i < colors.Length; i++)
		{
			result[i] = (SerializableColor)colors[i];
		}
		return result;
	}

	// The colors of an armor's material properties
	public static SerializableColor[] ArrayFromArmor(Armor.MaterialProp[] props)
	{
		if (props == null)
		{
			return null;
		}
		SerializableColor[] result = new SerializableColor[props.Length];
		for (int i = 0; i < props.Length; i++)
		{
			result[i] = (SerializableColor)props[i].color;
		}
		return result;
	}

	public bool Equals(SerializableColor other)
	{
		return r == other.r && g == other.g && b == other.b && a == other.a;
	}

	public override bool Equals(object obj)
	{
		return obj is SerializableColor && Equals((SerializableColor)obj);
	}

	public override int GetHashCode()
	{
		// Packs the four bytes into one int, with red lowest and alpha highest, so distinct colors
		// never share a hash.
		return r | g << 8 | b << 16 | a << 24;
	}
}
