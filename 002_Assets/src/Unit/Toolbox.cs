/*
 * Reads a text label attached to an enum member through DescriptionAttribute. GetDescription finds
 * the member's field by name and returns the attribute's text, or null when the value has no named
 * member or the member has no attribute.
 */
using System;
using System.ComponentModel;
using System.Linq;



/// <summary>
/// Can go on any target, once per target, and is not inherited.
/// </summary>
[AttributeUsageAttribute(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
internal sealed class DescriptionAttribute : Attribute
{
	readonly string description;

	public DescriptionAttribute(string description)
	{
		this.description = description;
	}

	public string Description
	{
		get { return description; }
	}
}



public static class DescriptionExtensionMethods
{
	public static string GetDescription(this Enum e)
	{
		Type type = e.GetType();
		// Combined flags and undefined values have no name, so they fall through to null.
		string name = Enum.GetName(type, e);
		if (!string.IsNullOrEmpty(name))
		{
			System.Reflection.FieldInfo field = type.GetField(name);
			if (field != null)
			{
				DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
				if (attr != null)
				{
					return attr.Description;
				}
			}
		}
		return null;
	}
}
