/*
 * Runs a single two-button question dialog that starts hidden. Show fills in the texts and
 * replaces both buttons' listeners, so only the latest callbacks fire. Each button runs its action
 * first and then hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestionPanel : MonoBehaviour
{
	public Text headerText;

	public Text informationText;

	public Button button1;

	public Button button2;

	private Text button1Text;

	private Text button2Text;

	private static QuestionPanel instance;

	public static QuestionPanel Instance => instance;

	private void Awake()
	{
		instance = this;
		button1Text = button1.GetComponentInChildren<Text>();
		button2Text = button2.GetComponentInChildren<Text>();
		base.gameObject.SetActive(value: false);
	}

	public void Show(string header, string information, string button1Text, string button2Text, Action button1Action, Action button2Action)
	{
		headerText.text = header;
		informationText.text = information;
		this.button1Text.text = button1Text;
		this.button2Text.text = button2Text;
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate
		{
			button1Action();
			base.gameObject.SetActive(value: false);
		});
		button2.onClick.RemoveAllListeners();
		button2.onClick.AddListener(delegate
		{
			button2Action();
			base.gameObject.SetActive(value: false);
		});
		base.gameObject.SetActive(value: true);
	}
}
