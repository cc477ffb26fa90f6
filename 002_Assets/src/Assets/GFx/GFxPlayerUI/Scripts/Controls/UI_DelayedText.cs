/*
 * Types out text one character per interval by appending to the Text component's current content
 * in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UI_DelayedText : MonoBehaviour {
	public float interval = .1f;
	[Multiline(10)]
	public string text;
	public bool playAtStart;

	Text textComponent;

	void Start() {
		textComponent = gameObject.GetComponent<Text>();

		if (playAtStart) {
			StartCoroutine(Fill());
		}
	}

	public void Play() {
		StartCoroutine(Fill());
	}

	/// <summary>
	/// The Text is not cleared first, and each Play starts another coroutine alongside any running
	/// one.
	/// </summary>
	IEnumerator Fill() {
		for (int i = 0; i < text.Length; i++) {
			textComponent.text += text[i].ToString();

			yield return new WaitForSeconds(interval);
		}
	}
}
