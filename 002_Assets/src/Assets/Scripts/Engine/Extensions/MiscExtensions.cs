using System.Collections.Generic;
using UnityEngine;

// Small value, list and colour helpers the editor and the debug console call as extensions.
public static class MiscExtensions
{
	public static float Abs(this float f) => f < 0f ? -f : f;

	// A shallow copy of the list.
	public static List<T> Clone<T>(this List<T> list) => new List<T>(list);

	// "#RRGGBBAA", as rich text colour tags take it.
	public static string ToHex(this Color c)
	{
		Color32 c32 = c;
		return "#" + c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2") + c32.a.ToString("X2");
	}
}
