/*
 * Fills the panel's text field with a fixed description of the analytics data collection when the
 * component awakes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DataPrivacyPanel : MonoBehaviour
{
    public Text descriptionText;
    /// <summary>
    /// Mentions the privacy URL button, whose behaviour DataPrivacyURLButton implements.
    /// </summary>
    private static readonly string dataPrivacyDescription = "Ancient Warfare 3 is using Unity Analytics.\nUnity Analytics collects data to create statistics about the game and the user behaviour to improve the game.\n\nThis kind of data is being collected:\n-Hardware information about your machine\n-Playtime\n-Information about game events, like which gamemode was played first\n\nThis kind of data is NOT being collected:\n-Personal data about your individual\n\nThe button \"Show My Privacy URL\" will create a link to your privacy settings page.\nOn this page you can request or delete your data and opt out from the collection process.\n\nYou can always open this window in the game settings.";

	private void Awake()
	{
		// Set once in Awake; this code never changes the text afterwards.
		this.descriptionText.text = DataPrivacyPanel.dataPrivacyDescription;
	}
}
