/*
 * Shows a question whose two buttons hide the panel and then call the action passed to the latest
 * Show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// A question with two answers; the panel closes on either button, then runs that button's action.
public class WarningPanel : MonoBehaviour
{
    public static WarningPanel Instance { get; private set; }

    public GameObject panel;
    public Text messageText;
    public Button yesButton;
    public Button noButton;

    private void Awake()
    {
        Instance = this;
        Hide();
    }

    public void Show(string message, string yesText, string noText, Action onYes, Action onNo)
    {
        messageText.text = message;
        yesButton.GetComponentInChildren<Text>(true).text = yesText;
        noButton.GetComponentInChildren<Text>(true).text = noText;
        // Clearing the old listeners keeps actions from earlier calls from running. Hiding before
        // the action lets the action call Show again and leave the panel open.
        yesButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();
        yesButton.onClick.AddListener(() => { Hide(); if (onYes != null) onYes(); });
        noButton.onClick.AddListener(() => { Hide(); if (onNo != null) onNo(); });
        panel.SetActive(true);
    }

    public void Hide()
    {
        panel.SetActive(false);
    }
}
