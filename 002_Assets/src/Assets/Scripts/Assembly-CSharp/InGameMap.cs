/*
 * A data asset holding a map's display text, author, size, eras, map file and icon.
 */
using UnityEngine;

public class InGameMap : ScriptableObject
{
	public string mapName;

	public string authorName;

	public string authorUrl;

	[TextArea(7, 7)]
	public string mapDescription;

	public TerrainSize size;

	public Unit.UnitEra[] eras;

	public TextAsset mapFile;

	public Sprite mapIcon;
}
