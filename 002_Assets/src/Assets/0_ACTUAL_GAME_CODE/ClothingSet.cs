/*
 * Groups the clothing pieces at one body position with their default colors and optional
 * texture-based color settings.
 */
using UnityEngine;

public class ClothingSet : MonoBehaviour
{
	public ClothingSet.ClothingSetPosition position;
	public Clothing[] clothes;

	[Header("Rendering")]
	public Color[] defaultColors;

	[Tooltip("If this is enabled, the texture should not use mip maps and should be point filtered!")]
	public bool useTextureColors;
	public Texture2D textureColors;
	public Vector2 textureOffset;

	public Color[] targetColors;
	/// <summary>
	/// True only if clothes is non-empty and every non-null piece allows color change. Null pieces
	/// are skipped, so {null} gives true and {} gives false.
	/// </summary>
	public bool CanChangeAnyColor()
	{
		for (int i = 0; i < this.clothes.Length; i++)
		{
			if (this.clothes[i] != null && !this.clothes[i].allowColorChange)
			{
				return false;
			}
		}
		return this.clothes.Length != 0;
	}

	public enum ClothingSetPosition
	{
		UpperBody,
		Trowsers,
		Shoes,
		FaceEquipment,
		Gloves,
		Backpack
	}
}
