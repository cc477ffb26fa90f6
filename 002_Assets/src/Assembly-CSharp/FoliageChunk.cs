/*
 * Holds one foliage renderer and applies a requested visibility to it, touching the renderer only
 * when the request differs from the last state applied.
 */
using UnityEngine;

public struct FoliageChunk
{
	public Vector3 Position
	{
		get
		{
			return this.position;
		}
	}

	public Renderer Renderer
	{
		get
		{
			return this.renderer;
		}
	}

	public bool EnableRenderer
	{
		get
		{
			return this.enableRenderer;
		}
		set
		{
			this.enableRenderer = value;
		}
	}

	public FoliageChunk(Vector3 position, Renderer renderer, bool enableRenderer, bool isEnabled)
	{
		this.position = position;
		this.renderer = renderer;
		this.enableRenderer = enableRenderer;
		this.isEnabled = isEnabled;
		this.noRenderer = (renderer == null);
	}

	public void Update()
	{
		if (this.noRenderer)
		{
			return;
		}
		// EnableRenderer may be set by the worker thread; this method, run from the manager's
		// Update, is the only place that writes renderer.enabled.
		if (this.isEnabled != this.enableRenderer)
		{
			this.isEnabled = this.enableRenderer;
			this.renderer.enabled = this.isEnabled;
		}
	}

	private Vector3 position;

	private Renderer renderer;

	private bool enableRenderer;

	private bool isEnabled;

	private bool noRenderer;
}
