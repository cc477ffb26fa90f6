/*
 * Applies one of several configured material choices to listed renderer material slots. In the
 * custom battle editor, when this object is selected and the highlight system is off, the material
 * goes into the selection's stored material arrays instead of the renderer.
 */
using System;
using UnityEngine;


public class ColorAdjustableObject : MonoBehaviour
{
	/// <summary>
	/// An out-of-range index does nothing. An entry whose materialIndex is out of range leaves its
	/// slot unchanged, but the array is still assigned back.
	/// </summary>
	public void AdjustColor(int index)
	{
		if (index < 0 || index >= this.colors.Length)
		{
			return;
		}
		foreach (ColorAdjustableObject.ColorEntry.RendererSettings rendererSettings in this.colors[index].renderer)
		{
			// Edits go into this array, which is assigned back to the renderer at the end of each
			// iteration.
			Material[] sharedMaterials = rendererSettings.renderer.sharedMaterials;
			if (rendererSettings.materialIndex >= 0 && rendererSettings.materialIndex < sharedMaterials.Length)
			{
				if (GameManager.IsCustomBattleEditor && !CustomBattleEditor.useHighlightSystem && CustomBattleEditor.Instance.SelectedUnits != null && CustomBattleEditor.Instance.SelectedUnits.Contains(base.gameObject))
				{
					for (int j = 0; j < CustomBattleEditor.Instance.CurrentSelectionData.selectedRenderer.Count; j++)
					{
						if (CustomBattleEditor.Instance.CurrentSelectionData.selectedRenderer[j] == rendererSettings.renderer)
						{
							Material[] array = CustomBattleEditor.Instance.CurrentSelectionData.selectedMaterials[j];
							if (rendererSettings.materialIndex >= 0 && rendererSettings.materialIndex < array.Length)
							{
								array[rendererSettings.materialIndex] = this.colors[index].material;
							}
							CustomBattleEditor.Instance.CurrentSelectionData.selectedMaterials[j] = array;
						}
					}
				}
				else
				{
					sharedMaterials[rendererSettings.materialIndex] = this.colors[index].material;
				}
			}
			rendererSettings.renderer.sharedMaterials = sharedMaterials;
		}
	}

	/// <summary>
	/// One selectable choice: a display name and color for UI, the material to apply, and the
	/// renderer slots that receive it.
	/// </summary>
	[Serializable]
	public class ColorEntry
	{
		[Serializable]
		public class RendererSettings
		{
			public Renderer renderer;
			public int materialIndex;
		}

		public string displayName;
		public Color displayColor;
		public Material material;

		public RendererSettings[] renderer;
	}
	

	public ColorEntry[] colors;
}
