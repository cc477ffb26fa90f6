/*
 * Attribute holding a category and a name, both fixed at construction; it may be applied
 * repeatedly to any target and is not inherited.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
public sealed class KeyInfoAttribute : Attribute
{
	readonly string category;
	readonly string name;

	public string Category
	{
		get { return category; }
	}

	public string Name
	{
		get { return name; }
	}

	public KeyInfoAttribute( string category, string name )
	{
		this.category = category;
		this.name = name;
	}
}
