/*
 * Immediate-mode debug drawing backed by a pool of hidden LineRenderer objects and a pool of
 * TextMeshPro objects. Each DrawLine or DrawText call takes the next pooled object by index; the
 * first call in a new frame resets the index to zero so the same objects are reused, and drops
 * pooled objects beyond the count used in the previous frame. Clear destroys both pools and runs
 * on every active scene change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;


public static class LR
{
	private static List<LineRenderer> lr = new List<LineRenderer>();
	private static int index = 0;

	private static Material lineMat;

	private static int frame = 0;

	private static LineRenderer clr;

	private static int lastFrameCount = 0;

	private static TMP_FontAsset textMat;

	private static List<TextMeshPro> tm = new List<TextMeshPro>();

	private static int tmFrame = 0;

	private static int tmIndex = 0;

	private static int lastTmFrameCount = 0;

	private static TextMeshPro ctm;

	static LR()
	{
		// Runs once on first use: builds the shared white line material, hooks scene changes to
		// Clear and loads the label font from Resources.
		lineMat = new Material( Shader.Find("Sprites/Default") );
		lineMat.color = Color.white;

		UnityEngine.SceneManagement.SceneManager.activeSceneChanged += (a,b) => { Clear(); };

		textMat = Resources.Load<TMP_FontAsset>("Debugging/Font/Montserrat");
	}

	public static void Clear()
	{
		for( int i = lr.Count -1; i >= 0 ; i-- )
        {
			if (lr[i] != null )
            {
				GameObject.Destroy(lr[i].gameObject);
            }
        }

		lr.Clear();

		for (int i = tm.Count - 1; i >= 0; i--)
		{
			if (tm[i] != null)
			{
				GameObject.Destroy(tm[i].gameObject);
			}
		}

		tm.Clear();
	}

	public static void DrawLine(Color color, float width, List<Vector3> points)
	{
		if (points == null)
			return;

		PrepareCLR( color, width);

		clr.positionCount = points.Count;

		for(int i = 0; i < points.Count; i++)
        {
			clr.SetPosition(i, points[i]);
        }

		// Moves on so the next call this frame gets a different pooled renderer.
		index++;
    }

	public static void DrawLine(Color color, float width, params Vector3[] points)
	{
		if (points == null)
			return;

		PrepareCLR(color, width);

		clr.positionCount = points.Length;

		clr.SetPositions(points);

		index++;
	}

	public static void DrawText(Vector3 position, Quaternion rotation, float width, float size, string text)
	{
		PrepareTM();

		ctm.transform.position = position;
		ctm.transform.rotation = rotation;

		// Width sets the text box width; height is left at 0.
		ctm.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 0);
		ctm.fontSize = size;
		ctm.text = text;

		tmIndex++;
	}

	private static void PrepareCLR(Color color, float width)
    {
		// First draw call of a new frame: remember how many renderers the last frame used and
		// start over at index 0. Trimming happens only here, so lines not redrawn stay visible
		// until some later frame draws again.
		if (frame < Time.frameCount)
		{
			frame = Time.frameCount;

			lastFrameCount = index;

			index = 0;

			// Walks from the top down so RemoveAt does not shift indexes still to be visited; any
			// exception is swallowed.
			for (int i = lr.Count ; i >= lastFrameCount + 1; i--)
            {
                try
                {
					GameObject.Destroy( lr[i].gameObject);
					lr.RemoveAt(i);
                }
                catch
                { }
            }

		}

		if (index >= lr.Count)
		{
			GameObject lineGO = new GameObject("LR");

			lineGO.hideFlags = HideFlags.HideInHierarchy;

			LineRenderer currLR = lineGO.AddComponent<LineRenderer>();
			currLR.sharedMaterial = lineMat;
			currLR.useWorldSpace = true;

			// The gradient is set only when a renderer is created; reused renderers get their
			// colour through startColor and endColor below.
			currLR.colorGradient = new Gradient()
			{
				colorKeys = new GradientColorKey[] { new GradientColorKey(color, 0), new GradientColorKey(color, 1) },
				alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(color.a, 0), new GradientAlphaKey(color.a, 1) }
			};

			lr.Add(currLR);
		}

		clr = lr[index];

		clr.startColor = color;
		clr.endColor = color;
		clr.widthMultiplier = width;
	}

	private static void PrepareTM()
    {
		// Same per-frame reset and trimming as PrepareCLR, applied to the text pool.
		if (tmFrame < Time.frameCount)
		{
			tmFrame = Time.frameCount;

			lastTmFrameCount = tmIndex;

			tmIndex = 0;

			for (int i = tm.Count; i >= lastTmFrameCount + 1; i--)
			{
				try
				{
					GameObject.Destroy(tm[i].gameObject);
					tm.RemoveAt(i);
				}
				catch
				{ }
			}
		}

		if (tmIndex >= tm.Count)
		{
			Debug.Log(Time.frameCount);

			GameObject tempTM = new GameObject("TM");

			TextMeshPro textUI = tempTM.AddComponent<TextMeshPro>();

			textUI.font = textMat;
			textUI.alignment = TextAlignmentOptions.Bottom;

			tm.Add(textUI);
		}

		ctm = tm[tmIndex];
	}
}
