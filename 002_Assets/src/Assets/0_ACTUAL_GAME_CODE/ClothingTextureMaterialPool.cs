/*
 * Caches modified materials keyed by a source texture and a settings array, so requests with the
 * same key reuse one material. GetMaterial does a linear search and returns null on a miss, and
 * the caller then registers the material it built. The pool owns the registered materials: Clear
 * destroys them and empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClothingTextureMaterialPool<T> where T : struct, IEquatable<T>
{
	private List<ClothingTextureMaterialPool<T>.MaterialPoolMaterial> materials;

	public ClothingTextureMaterialPool(int startSize = 128)
	{
		this.materials = new List<ClothingTextureMaterialPool<T>.MaterialPoolMaterial>(startSize);
	}

	
	public int Count
	{
		get
		{
			return this.materials.Count;
		}
	}

	
	/// <summary>
	/// A match needs the same texture reference and settings equal element by element. The first
	/// match found wins.
	/// </summary>
	public Material GetMaterial(Texture textureAsset, T[] settings)
	{
		for (int i = 0; i < this.materials.Count; i++)
		{
			if (this.materials[i].textureAsset == textureAsset && this.SettingsEqual(this.materials[i].settings, settings))
			{
				return this.materials[i].modifiedMaterial;
			}
		}
		return null;
	}

	
	/// <summary>
	/// Settings are copied into a new array, so later changes to the caller's array cannot alter
	/// the stored key.
	/// </summary>
	public void RegisterModifiedMaterial(Texture textureAsset, Material modifiedMaterial, T[] settings)
	{
		T[] array = new T[settings.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = settings[i];
		}
		this.materials.Add(new ClothingTextureMaterialPool<T>.MaterialPoolMaterial(textureAsset, modifiedMaterial, array));
	}

	
	/// <summary>
	/// Two nulls are equal and a single null is not. Otherwise the lengths and every element must
	/// match through IEquatable.
	/// </summary>
	private bool SettingsEqual(T[] s1, T[] s2)
	{
		if ((s1 == null) ^ (s2 == null))
		{
			return false;
		}
		if (s1 == null && s2 == null)
		{
			return true;
		}
		if (s1.Length != s2.Length)
		{
			return false;
		}
		for (int i = 0; i < s1.Length; i++)
		{
			if (!s1[i].Equals(s2[i]))
			{
				return false;
			}
		}
		return true;
	}

	public void Clear()
	{
		for (int i = 0; i < this.materials.Count; i++)
		{
			if (this.materials[i].modifiedMaterial != null)
			{
				UnityEngine.Object.Destroy(this.materials[i].modifiedMaterial);
			}
		}
		this.materials.Clear();
	}

	private class MaterialPoolMaterial
	{
		public MaterialPoolMaterial(Texture textureAsset, Material modifiedMesh, T[] settings)
		{
			this.textureAsset = textureAsset;
			this.modifiedMaterial = modifiedMesh;
			this.settings = settings;
		}

		public Texture textureAsset;
		public Material modifiedMaterial;
		public T[] settings;
	}
}
