/*
 * Opens the configured url in the Steam overlay when the attached Button is clicked, or shows an
 * error message if the Steam client is not valid and logged on.
 */
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class SteamInGameButton : MonoBehaviour
{
    public string url;

    public void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (!SteamClient.IsValid || !SteamClient.IsLoggedOn)
            {
                MessageSystem.Instance.ShowMessage("Could not open rules! Your steam overlay is not enabled!", 3);
                return;
            }
            SteamFriends.OpenWebOverlay(url, false);
        });
    }
}
