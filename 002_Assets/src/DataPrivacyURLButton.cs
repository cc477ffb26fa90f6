/*
 * Fetches the player's Unity Analytics data privacy URL on click and shows it, or an error
 * message, in an input field panel. The button stays disabled with a loading label until either
 * callback restores it. After a URL has been shown, the next time the application regains focus it
 * forces one remote settings update.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DataPrivacyURLButton : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
    private string loadingText = "Loading...", defaultText = "Show My Data Privacy URL";
    public GameObject displayPanel;
    public InputField displayInputField;
	private Button button;
	private Text buttonText;
    private bool loadedUrl = false;

	private void Awake()
	{
		this.displayPanel.SetActive(false);
		this.button = base.gameObject.GetComponent<Button>();
		this.buttonText = this.button.GetComponentInChildren<Text>();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		this.button.interactable = false;
		this.buttonText.text = this.loadingText;
		// Either ShowURL or ShowError re-enables the button, so further clicks are blocked while a
		// fetch is pending.
		DataPrivacy.FetchPrivacyUrl(new Action<string>(this.ShowURL), new Action<string>(this.ShowError));
	}

	private void ShowURL(string url)
	{
		// Arms the focus check, so the next return of focus forces a settings update.
		this.loadedUrl = true;
        this.button.interactable = true;
        this.buttonText.text = this.defaultText;
        this.displayPanel.SetActive(true);
		this.displayInputField.text = url;
	}

	private void ShowError(string error)
	{
        this.button.interactable = true;
        this.buttonText.text = this.defaultText;
        this.displayPanel.SetActive(true);
        this.displayInputField.text = "Failed to get data privacy url: " + error;
	}

    private void OnDisable()
    {
        // Disabling the component clears the flag, so focus changes after that trigger no update.
        this.loadedUrl = false;
    }

    void OnApplicationFocus(bool focus)
    {
        if (focus && this.loadedUrl)
        {
            // Cleared first, so only the first focus return after a fetched URL forces an update.
            this.loadedUrl = false;
            RemoteSettings.ForceUpdate();
        }
    }
}
