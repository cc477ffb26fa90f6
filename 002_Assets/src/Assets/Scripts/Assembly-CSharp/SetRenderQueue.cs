/*
 * On Awake, sets every material of this object's renderer to renderQueue, writing the array back
 * because the getter returns a copy.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
	private void Awake()
	{
		Renderer component = base.gameObject.GetComponent<Renderer>();
		Material[] materials = component.materials;
		for (int i = 0; i < materials.Length; i++)
		{
			materials[i].renderQueue = this.renderQueue;
		}
		component.materials = materials;
	}

	public int renderQueue = 3000;
}
