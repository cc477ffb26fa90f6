/*
 * Shows the renderer for a set time, 1.5 s by default. Each Show cancels the pending hide and
 * restarts the timer.
 */
using UnityEngine;

public class ImpactDecal : MonoBehaviour
{
	private Renderer decalRenderer;

	private void Awake()
	{
		decalRenderer = base.gameObject.GetComponent<Renderer>();
	}

	public void Show(float time = 1.5f)
	{
		CancelInvoke();
		decalRenderer.enabled = true;
		Invoke("Hide", time);
	}

	private void Hide()
	{
		decalRenderer.enabled = false;
	}
}
