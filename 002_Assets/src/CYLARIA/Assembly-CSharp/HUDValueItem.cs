/*
 * Shows a progress fill and a text value. SetData sets the new fill and can briefly overlay the
 * lost part in red or the gained part in green. Each overlay is rotated to start at the old fill's
 * end and hidden again after 0.5 s through a named Invoke. AnimateRefill hides the main fill and
 * runs a coroutine that grows a blue overlay from 0 to 1 over the given time. Awake must run
 * before any other call, because it caches the overlay transforms and adds the CanvasGroup that
 * SetAlpha writes to.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

public class HUDValueItem : MonoBehaviour {
	private static readonly Color blueUIColor = new Color(0.18431373f, 0.5254902f, 0.9254902f, 1f);
	private static readonly Color redUIColor = new Color(0.9764706f, 0.17254902f, 0.17254902f, 1f);
	private static readonly Color greenUIColor = new Color(0.21176471f, 0.8980392f, 0.38431373f, 1f);
	public Image progressBackgroundImage;
	public Image progressImage;
	public Image removedProgressImage;
	private RectTransform removedProgressImageRt;
	public Image addedProgressImage;
	private RectTransform addedProgressImageRt;
	public TextMeshProUGUI valueText;
	public bool animateRemove;
	public bool animateAdd;
	public bool appendToText;
	public string appendText = "";
	private RectTransform rt;
	private CanvasGroup canvasGroup;
	private Coroutine animateRefillCoroutine;

	public RectTransform RectTransform => rt;

	public bool Activated => base.gameObject.activeInHierarchy;

	private void Awake() {
		removedProgressImageRt = removedProgressImage.GetComponent<RectTransform>();
		addedProgressImageRt = addedProgressImage.GetComponent<RectTransform>();
		rt = base.gameObject.GetComponent<RectTransform>();
		// The CanvasGroup is added at runtime, so SetAlpha fades every child graphic together.
		canvasGroup = base.gameObject.AddComponent<CanvasGroup>();
		HideRemovedProgressImage();
		HideAddedProgressImage();
	}

	public void Activate(bool activate = true) {
		bool enable = activate;
		if (base.gameObject.activeInHierarchy != enable) {
			if(!enable) {
				StopAnimations();
			}
			base.gameObject.SetActive(enable);
		}
	}

	public void SetData(float progress, float value) {
		StopAnimations();
		float a = progressImage.fillAmount;
		// Old fill minus new fill: going from 0.8 to 0.5 gives 0.3, so a red overlay of fill 0.3
		// is drawn, rotated by 0.8 × 360 = 288 degrees.
		float num = a - progress;
		if (animateRemove && num > 0f) {
			removedProgressImage.enabled = true;
			removedProgressImage.color = redUIColor;
			removedProgressImage.fillAmount = num;
			removedProgressImageRt.localRotation = Quaternion.Euler(0f, 0f, a * 360f);
			// Cancelling first restarts the 0.5 s timer, so rapid updates keep the overlay visible
			// until 0.5 s after the last one.
			CancelInvoke("HideRemovedProgressImage");
			Invoke("HideRemovedProgressImage", 0.5f);
		}
		if (animateAdd && num < 0f) {
			addedProgressImage.enabled = true;
			addedProgressImage.color = greenUIColor;
			addedProgressImage.fillAmount = 0f - num;
			addedProgressImageRt.localRotation = Quaternion.Euler(0f, 0f, a * 360f);
			CancelInvoke("HideAddedProgressImage");
			Invoke("HideAddedProgressImage", 0.5f);
		}
		progressImage.enabled = true;
		progressImage.fillAmount = progress;
		// Infinity is shown as the ∞ symbol instead of the float's text form.
		string text = ((value != float.PositiveInfinity) ? value.ToString() : "∞");
		if (appendToText) {
			valueText.text = text + appendText;
		} else {
			valueText.text = text;
		}
	}

	public void AnimateRefill(float time) {
		StopAnimations();
		animateRefillCoroutine = StartCoroutine(AnimateRefillRoutine(time));
	}

	private IEnumerator AnimateRefillRoutine(float time) {
		// The main fill stays hidden after the refill ends; only SetData enables it again.
		progressImage.enabled = false;
		addedProgressImage.enabled = true;
		addedProgressImage.color = blueUIColor;
		addedProgressImageRt.localRotation = Quaternion.identity;
		float t = 0f;
		while (t < time) {
			t += Time.deltaTime;
			addedProgressImage.fillAmount = t / time;
			yield return null;
		}
		addedProgressImage.fillAmount = 1f;
		yield return null;
	}

	public void SetAlpha(float alpha) {
		canvasGroup.alpha = alpha;
	}

	/// <summary>
	/// Stops only the refill coroutine; pending hide invokes still fire.
	/// </summary>
	private void StopAnimations() {
		if (animateRefillCoroutine != null) {
			StopCoroutine(animateRefillCoroutine);
		}
	}

	private void HideRemovedProgressImage() {
		removedProgressImage.enabled = false;
	}

	private void HideAddedProgressImage() {
		addedProgressImage.enabled = false;
	}
}
