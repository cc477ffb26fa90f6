/*
 * Scales a UI element up while hovered and back down afterwards. It registers with
 * ScalableImageManager, which drives _Update instead of Unity's Update. workTimer limits how long
 * _Update keeps easing: 120 seconds after enter, 3 after exit or disable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScalableImage : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public float expandedScale = 2f;

	private float originalScale = 1f;

	private float targetScale = 1f;

	public bool useUnscaledTime;

	private float workTimer;

	private bool setLastSibling;

	private Transform t;

	private float deltaTime;

	private void Awake()
	{
		ScalableImageManager.Add(this);
		originalScale = base.gameObject.transform.localScale.x;
        setLastSibling = (base.gameObject.transform.parent != null && (base.gameObject.transform.parent.GetComponent<UI_ListViewItem>() != null || base.gameObject.transform.parent.GetComponent<UI_StackPanelItem>() != null));
		t = base.gameObject.transform;
	}

	public void _Update()
	{
		if(workTimer <= 0)
		{
			return;
		}

		deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
		workTimer -= deltaTime;
		// Covers a fraction deltaTime*10 of the remaining gap per call, about a sixth at 60 frames
		// per second.
		t.localScale = Vector3.Lerp(t.localScale, new Vector3(targetScale, targetScale, targetScale), deltaTime * 10);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		targetScale = expandedScale;
		if(setLastSibling)
		{
			base.gameObject.transform.parent.SetAsLastSibling();
		}
		workTimer = 120;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		targetScale = originalScale;
		workTimer = 3;
	}

	void OnDisable()
	{
		targetScale = originalScale;
		workTimer = 3;
	}

	void OnDestroy()
	{
		ScalableImageManager.Remove(this);
	}
}
