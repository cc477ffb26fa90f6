using UnityEngine;
using UnityEngine.UI;
using Steamworks;

[RequireComponent(typeof(Button))]
public class SteamWorkshopLegalAgreementButton : MonoBehaviour
{
    private void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (!SteamManager.Instance.Initialized) return;

            SteamFriends.OpenWebOverlay("http://steamcommunity.com/sharedfiles/workshoplegalagreement", false);
            if (transform.parent != null && transform.parent.name == "WorkshopLegalPanel")
                transform.parent.gameObject.SetActive(false);
        });
    }
}
