/*
 * Takes the panel's layout position as its in position and eases it toward that or the offset
 * position every frame, deactivating the object once it has slid out.
 */
using UnityEngine;

// A panel that slides in from an offset to its place and out again, hiding once it is out.
[RequireComponent(typeof(RectTransform))]
public class UI_Flyout : MonoBehaviour
{
	public Vector2 outOffset = new Vector2(-800f, 0f);
	public float speed = 12f;

	private RectTransform rt;
	private Vector2 inPosition;
	private bool isIn;
	private bool init;

	/// <summary>
	/// Runs lazily so FlyIn or FlyOut work on an object whose Awake has not run yet.
	/// </summary>
	private void Init()
	{
		if (init)
			return;
		init = true;
		rt = gameObject.GetComponent<RectTransform>();
		inPosition = rt.anchoredPosition;
		isIn = gameObject.activeSelf;
	}

	private void Awake()
	{
		Init();
	}

	public void FlyIn()
	{
		Init();
		if (!gameObject.activeSelf)
			rt.anchoredPosition = inPosition + outOffset;
		isIn = true;
		gameObject.SetActive(true);
	}

	public void FlyOut()
	{
		Init();
		isIn = false;
		if (!gameObject.activeInHierarchy)
			gameObject.SetActive(false);
	}

	private void Update()
	{
		Vector2 target = isIn ? inPosition : inPosition + outOffset;
		// Each frame covers a share of the remaining distance: speed 12 at 60 fps moves 20
		// percent, unaffected by time scale.
		rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, target, Mathf.Clamp01(Time.unscaledDeltaTime * speed));
		if (!isIn && (rt.anchoredPosition - target).sqrMagnitude < 1f)
			gameObject.SetActive(false);
	}
}
