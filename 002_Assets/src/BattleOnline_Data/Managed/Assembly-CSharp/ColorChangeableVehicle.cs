using UnityEngine;

// A vehicle whose main material can be swapped for a colour scheme (Default, Desert, Snow, Forest).
public class ColorChangeableVehicle : MonoBehaviour
{
	// the renderers that carry the vehicle's main material
	public Renderer[] renderers;

	public void SetMaterial(Material material)
	{
		if (material == null)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] != null)
			{
				renderers[i].sharedMaterial = material;
			}
		}
	}
}
