/*
 * Shows one shared tooltip beside a target RectTransform, holding either uppercase text or an
 * instantiated custom content prefab. Callers get the shared object through Instance, fill it with
 * SetText or SetTooltipContent, and anchor it with SetTooltipPosition. Each frame Update sizes the
 * box from the text or content and places it on the chosen side of the target. It then pushes the
 * box back inside the canvas's right edge and moves the arrow so it still points at the target.
 * HideTooltip clears the content and returns the box to the canvas, and a static registry keeps
 * only the newest instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
	public Text childText;

	public Image arrowImage;

	private TextTooltip.TooltipPosition position;

	private RectTransform targetObject;

	private Transform originalParent;

	private Vector2 extraOffset;

	private float maxWidth;

	private GameObject canvas;

	private RectTransform cRt;

	private RectTransform rt;

	private RectTransform aRt;

	private Image background;

	/// <summary>
	/// Only Awake sets this outside the Instance getter, so it always refers to the most recently
	/// awakened tooltip.
	/// </summary>
	private static Tooltip instance;

	private const float margin = 25f;

	private const float scaleSpeed = 15f;

	private const float textMargin = 10f;

	private const float height = 42.5f;

	private RectTransform lastTarget;

	private RectTransform currentContent;

	/// <summary>
	/// Parent the tooltip returns to after each layout pass; it is the canvas, or the target's root
	/// when that differs.
	/// </summary>
	private RectTransform currentParent;

	private Color32 defaultColor = new Color32(60, 60, 60, 200);

	/// <summary>
	/// Registry of live tooltips, used by Awake to destroy older copies and emptied by OnDestroy.
	/// </summary>
	private static List<Tooltip> tooltips = new List<Tooltip>();

	public static Tooltip Instance
	{
		get
		{
			if (Tooltip.instance == null)
			{
				// Loads the prefab on first access; Awake runs during Instantiate, and Start is
				// called here so the cached transforms exist before the caller's first Set call.
				Tooltip.instance = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Tooltip")).GetComponent<Tooltip>();
				Tooltip.instance.Start();
			}
			return Tooltip.instance;
		}
	}

	public RectTransform CurrentTextTooltipTransform
	{
		get
		{
			if (this.targetObject != null)
			{
				return this.targetObject;
			}
			return null;
		}
	}

	private void Awake()
	{
		// Walks backwards over the registry and destroys every earlier tooltip, so only this one
		// remains.
		for (int i = Tooltip.tooltips.Count - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(Tooltip.tooltips[i].gameObject);
		}
		Tooltip.instance = this;
		Tooltip.tooltips.Add(this);
	}

	private void Start()
	{
		this.originalParent = base.gameObject.transform.parent;
		// Prefers a Canvas on this object's root and otherwise uses any Canvas in the scene.
		Canvas component = base.gameObject.transform.root.GetComponent<Canvas>();
		if (component == null)
		{
			this.canvas = UnityEngine.Object.FindObjectOfType<Canvas>().gameObject;
		}
		else
		{
			this.canvas = component.gameObject;
		}
		if (this.canvas != null)
		{
			this.cRt = this.canvas.GetComponent<RectTransform>();
		}
		this.rt = base.gameObject.GetComponent<RectTransform>();
		this.aRt = this.arrowImage.GetComponent<RectTransform>();
		this.background = base.gameObject.GetComponent<Image>();
		this.arrowImage.color = this.background.color;
		this.currentParent = this.cRt;
		// Starts hidden, with a transparent background and no text, until a Set call fills it.
		this.HideTooltip();
	}

	private void Update()
	{
		// With neither text nor custom content showing, the target is forgotten, so the next
		// SetTooltipPosition starts the pop-in again from zero scale.
		if (!this.childText.gameObject.activeInHierarchy && this.currentContent == null)
		{
			this.lastTarget = null;
			return;
		}
		if (this.targetObject == null)
		{
			return;
		}
		if (!this.targetObject.gameObject.activeInHierarchy)
		{
			this.HideTooltip();
			return;
		}
		Canvas component;
		if (this.currentParent.TryGetComponent<Canvas>(out component))
		{
			this.canvas = component.gameObject;
			this.cRt = component.GetComponent<RectTransform>();
			base.transform.SetParent(this.cRt);
		}
		// Eases the scale toward 1; at 60 fps the factor is about 15/60 = 0.25 of the remaining
		// gap per frame, regardless of Time.timeScale.
		this.rt.localScale = Vector3.Lerp(this.rt.localScale, new Vector3(1f, 1f, 1f), UnityEngine.Time.unscaledDeltaTime * 15f);
		float preferredWidth = this.PreferredWidth;
		float preferredHeight = this.PreferredHeight;
		// Wrapping applies only when maxWidth exceeds 100. For example, text 450 wide with
		// maxWidth 200 gives width 200 and height 42.5 × (floor(2.25) + 1) = 127.5.
		if (this.maxWidth > 100f && preferredWidth > this.maxWidth)
		{
			float fullWidth = preferredWidth;
			preferredWidth = this.maxWidth;
			preferredHeight *= Mathp.Floor(fullWidth / this.maxWidth) + 1f;
		}
		switch (this.position)
		{
		case TextTooltip.TooltipPosition.Top:
			// Parenting to the target's parent puts localPosition in the same space as the
			// target's. SetParent keeps world position, so moving back to currentParent does not
			// shift the box.
			base.gameObject.transform.SetParent(this.targetObject.parent);
			this.rt.sizeDelta = new Vector2(preferredWidth + 10f, preferredHeight);
			// Centres above the target: half the tooltip's height plus half the target's height
			// plus the 25 margin clear both boxes.
			this.rt.localPosition = new Vector2(this.targetObject.localPosition.x + this.extraOffset.x, this.targetObject.localPosition.y + this.rt.rect.height * 0.5f + this.targetObject.rect.height * 0.5f + 25f + this.extraOffset.y);
			base.gameObject.transform.SetParent(this.currentParent);
			break;
		case TextTooltip.TooltipPosition.Right:
			base.gameObject.transform.SetParent(this.targetObject.parent);
			this.rt.sizeDelta = new Vector2(preferredWidth + 10f, preferredHeight);
			this.rt.localPosition = new Vector2(this.targetObject.localPosition.x + this.rt.sizeDelta.x * 0.5f + this.targetObject.rect.width * 0.5f + 25f + this.extraOffset.x, this.targetObject.localPosition.y + this.extraOffset.y);
			base.gameObject.transform.SetParent(this.currentParent);
			break;
		case TextTooltip.TooltipPosition.Left:
			base.gameObject.transform.SetParent(this.targetObject.parent);
			this.rt.sizeDelta = new Vector2(preferredWidth + 10f, preferredHeight);
			this.rt.localPosition = new Vector2(this.targetObject.localPosition.x - this.rt.sizeDelta.x * 0.5f - this.targetObject.rect.width * 0.5f - 25f + this.extraOffset.x, this.targetObject.localPosition.y + this.extraOffset.y);
			base.gameObject.transform.SetParent(this.currentParent);
			break;
		case TextTooltip.TooltipPosition.Down:
			base.gameObject.transform.SetParent(this.targetObject.parent);
			this.rt.sizeDelta = new Vector2(preferredWidth + 10f, preferredHeight);
			this.rt.localPosition = new Vector2(this.targetObject.localPosition.x + this.extraOffset.x, this.targetObject.localPosition.y - this.rt.sizeDelta.y * 0.5f - this.targetObject.rect.height * 0.5f - 25f + this.extraOffset.y);
			base.gameObject.transform.SetParent(this.currentParent);
			break;
		}
		// Only the right edge is clamped, against half the canvas width; the difference from the
		// unclamped spot is passed to DrawArrow.
		Vector2 unclampedPosition = this.rt.anchoredPosition;
		if (this.cRt != null && this.rt.anchoredPosition.x + this.rt.sizeDelta.x * 0.5f > this.cRt.sizeDelta.x * 0.5f)
		{
			this.rt.anchoredPosition = new Vector2(this.cRt.sizeDelta.x * 0.5f - this.rt.sizeDelta.x * 0.5f, this.rt.anchoredPosition.y);
		}
		// Passing unclamped minus clamped moves the arrow back by the distance the box was pushed,
		// so it stays over the target.
		this.DrawArrow(unclampedPosition - this.rt.anchoredPosition);
	}

	private float PreferredHeight
	{
		get
		{
			if (this.currentContent == null)
			{
				// Text tooltips use a fixed single-line height; custom content reports its own
				// rect height.
				return 42.5f;
			}
			return this.currentContent.rect.height;
		}
	}

	private float PreferredWidth
	{
		get
		{
			if (this.currentContent == null)
			{
				return this.childText.preferredWidth;
			}
			return this.currentContent.rect.width;
		}
	}

	/// <summary>
	/// Puts the arrow just outside the box edge that faces the target and rotates it to point that
	/// way. With Top, the box is above the target, so the arrow sits below the box turned 180°.
	/// </summary>
	private void DrawArrow(Vector2 offset)
	{
		if (this.position == TextTooltip.TooltipPosition.Top)
		{
			this.aRt.localRotation = Quaternion.Euler(0f, 0f, 180f);
			this.aRt.localPosition = new Vector3(0f + offset.x, -this.rt.rect.height * 0.5f - this.aRt.rect.height * 0.5f + offset.y, 0f);
			return;
		}
		if (this.position == TextTooltip.TooltipPosition.Right)
		{
			this.aRt.localRotation = Quaternion.Euler(0f, 0f, 90f);
			this.aRt.localPosition = new Vector3(-this.rt.rect.width * 0.5f - this.aRt.rect.width * 0.5f + offset.x, 0f + offset.y, 0f);
			return;
		}
		if (this.position == TextTooltip.TooltipPosition.Left)
		{
			this.aRt.localRotation = Quaternion.Euler(0f, 0f, -90f);
			this.aRt.localPosition = new Vector3(this.rt.rect.width * 0.5f + this.aRt.rect.width * 0.5f + offset.x, 0f + offset.y, 0f);
			return;
		}
		if (this.position == TextTooltip.TooltipPosition.Down)
		{
			this.aRt.localRotation = Quaternion.Euler(0f, 0f, 0f);
			this.aRt.localPosition = new Vector3(0f + offset.x, this.rt.rect.height * 0.5f + this.aRt.rect.height * 0.5f + offset.y, 0f);
		}
	}

	public void SetText(string text)
	{
		if (this.currentContent != null)
		{
			UnityEngine.Object.Destroy(this.currentContent.gameObject);
		}
		// Resets the background colour, which HideTooltip made fully transparent.
		base.gameObject.GetComponent<Image>().color = this.defaultColor;
		this.childText.gameObject.SetActive(true);
		this.childText.text = text.ToUpper();
		this.arrowImage.gameObject.SetActive(true);
		// Runs layout at once so the new text is sized and placed in the same frame.
		this.Update();
	}

	public void SetTooltipPosition(TextTooltip.TooltipPosition position, RectTransform targetObject, Vector2 extraOffset = default(Vector2), float maxWidth = 0f)
	{
		this.position = position;
		this.targetObject = targetObject;
		this.extraOffset = extraOffset;
		this.maxWidth = maxWidth;
		// A new target restarts the pop-in at zero scale; repeated calls for the same target keep
		// the animation going.
		if (targetObject != this.lastTarget)
		{
			this.rt.localScale = new Vector3(0f, 0f, 0f);
		}
		this.lastTarget = targetObject;
		// A target under a different root, such as another canvas, takes the tooltip under that
		// root so they share a coordinate space.
		if (targetObject.root != base.transform.root)
		{
			this.currentParent = (targetObject.root as RectTransform);
			base.transform.SetParent(this.currentParent);
		}
		this.Update();
	}

	public void SetTooltipContent(RectTransform contentPrefab, object tooltipData)
	{
		if (this.currentContent != null)
		{
			UnityEngine.Object.Destroy(this.currentContent.gameObject);
		}
		// The content becomes a child at the box's centre and keeps the prefab's scale, so
		// PreferredWidth and PreferredHeight read its rect.
		this.currentContent = UnityEngine.Object.Instantiate<GameObject>(contentPrefab.gameObject).GetComponent<RectTransform>();
		this.currentContent.SetParent(base.gameObject.transform);
		this.currentContent.transform.localPosition = new Vector3(0f, 0f, 0f);
		this.currentContent.transform.localScale = contentPrefab.localScale;
		// The prefab must carry a CustomTooltipContent component, which receives tooltipData.
		this.currentContent.GetComponent<CustomTooltipContent>().SetData(tooltipData);
		this.arrowImage.gameObject.SetActive(true);
		// Custom content sets its own size, so text wrapping is turned off.
		this.maxWidth = 0f;
	}

	public void HideTooltip()
	{
		this.background.color = new Color(0f, 0f, 0f, 0f);
		// Resetting to Top means the next caller must set the side again, or it defaults to above
		// the target.
		this.position = TextTooltip.TooltipPosition.Top;
		this.childText.gameObject.SetActive(false);
		this.arrowImage.gameObject.SetActive(false);
		if (this.currentContent != null)
		{
			UnityEngine.Object.Destroy(this.currentContent.gameObject);
		}
		base.transform.SetParent(this.cRt);
		this.currentParent = this.cRt;
		this.maxWidth = 0f;
	}

	private void OnDestroy()
	{
		// Keeps the registry to live instances only, so Awake does not destroy one twice.
		Tooltip.tooltips.Remove(this);
	}
}
