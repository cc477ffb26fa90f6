using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x020005C3 RID: 1475
public class VisiblityDrawer : DebugToolBehaviour
{
	// Token: 0x17000767 RID: 1895
	// (get) Token: 0x06002A2C RID: 10796 RVA: 0x000BFD71 File Offset: 0x000BDF71
	public static VisiblityDrawer Instance { get; private set; }

	// Token: 0x06002A2D RID: 10797 RVA: 0x000BFD79 File Offset: 0x000BDF79
	private void Awake()
	{
		// If several instances exist, the last one to wake becomes Instance.
		VisiblityDrawer.Instance = this;
	}

	// Token: 0x06002A2E RID: 10798 RVA: 0x000BFD84 File Offset: 0x000BDF84
	private void Update()
	{
		if (!this.active)
		{
			return;
		}
		int num = 0;
		Vector3 forward = Camera.main.transform.forward;
		foreach (AI ai in AI.Instances)
		{
			if (ai.Target != null)
			{
				Vector3 position = ai.transform.position + Vector3.up * 3.15f;
				Vector3 position2 = ai.Target.transform.position + Vector3.up * ai.TargetVisibilityHeight;
				LR.DrawLine(Color.blue, 0.025f, new Vector3[]
				{
					position,
					position2
				});
			}
			else
			{
				LR.DrawLine(Color.white, 0f, new List<Vector3>());
				LR.DrawLine(Color.white, 0f, new List<Vector3>());
			}
			if (ai.Target != null && ai.DoVisibilityTest && ai.TargetAllowsVisibilityTest)
			{
				this.RenderVisiblityResult(ai.LastVisiblityTestResult, ai.transform.position, forward, num);
				num++;
			}
		}
		// Markers beyond those used this frame are hidden rather than destroyed, so the pool is
		// reused on later frames.
		for (int i = num; i < this.visiblityMarker.Count; i++)
		{
			this.visiblityMarker[i].enabled = false;
		}
	}

	// Token: 0x06002A2F RID: 10799 RVA: 0x000BFF34 File Offset: 0x000BE134
	private void RenderVisiblityResult(bool visible, Vector3 position, Vector3 forward, int usedMarkers)
	{
		// Markers are requested in order 0, 1, 2, and so on, so at most one is created per call
		// and usedMarkers then indexes it.
		if (usedMarkers >= this.visiblityMarker.Count)
		{
			SpriteRenderer spriteRenderer = new GameObject("CoverPointMarker").AddComponent<SpriteRenderer>();
			this.visiblityMarker.Add(spriteRenderer);
			spriteRenderer.sharedMaterial = DebugConsole.Instance.visiblityMaterial;
			spriteRenderer.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
		}
		this.visiblityMarker[usedMarkers].sprite = (visible ? DebugConsole.Instance.visibilityOnSprite : DebugConsole.Instance.visibilityOffSprite);
		this.visiblityMarker[usedMarkers].color = (visible ? Color.white : this.invisibleColor);
		// The marker sits 4 units up, just above the sight-line start at 3.15.
		this.visiblityMarker[usedMarkers].transform.position = position + Vector3.up * 4f;
		// Facing the camera's forward direction keeps the sprite flat toward the view.
		this.visiblityMarker[usedMarkers].transform.rotation = Quaternion.LookRotation(forward);
		this.visiblityMarker[usedMarkers].enabled = true;
	}

	// Token: 0x06002A30 RID: 10800 RVA: 0x000BFE30 File Offset: 0x000BE030
	public override void Activate(bool on)
	{
		this.active = on;
	}

	// Token: 0x06002A31 RID: 10801 RVA: 0x000BFE3C File Offset: 0x000BE03C
	public override void ResetTool()
	{
		this.active = false;
		for (int i = 0; i < this.visiblityMarker.Count; i++)
		{
			if (this.visiblityMarker[i] != null)
			{
				UnityEngine.Object.Destroy(this.visiblityMarker[i]);
			}
		}
		this.visiblityMarker.Clear();
	}

	// Token: 0x04002787 RID: 10119
	private bool active;

	// Token: 0x04002788 RID: 10120
	private List<SpriteRenderer> visiblityMarker = new List<SpriteRenderer>();

	// Token: 0x04002789 RID: 10121
	private Color invisibleColor = new Color(0.97f, 0.17f, 0.17f, 0.35f);
}
