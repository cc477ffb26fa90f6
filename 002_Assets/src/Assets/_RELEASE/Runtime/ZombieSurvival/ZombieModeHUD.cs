/*
 * Shows the survival countdown from ZombieMode.Instance every frame, filling the progress image
 * with Timer divided by DurationTime and printing the timer rounded to whole seconds. It also has
 * an airdrop flash that tints the image with the active color and restores the default color two
 * seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ZombieModeHUD : MonoBehaviour
{
    public Image airdropImage;
    public Image timeLeftProgress;
    public TextMeshProUGUI timeLeftText;
    public Color defaultAirdropColor;
    public Color activeAirdropColor;

    // Start is called before the first frame update
    void Start()
    {
        if (ZombieMode.Instance != null)
        {
            _ = ZombieMode.Instance.EnableTimer;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (ZombieMode.Instance != null)
        {
            if (ZombieMode.Instance.EnableTimer)
            {
                timeLeftProgress.fillAmount = ZombieMode.Instance.Timer / ZombieMode.Instance.DurationTime;
                timeLeftText.text = $"{Mathf.Round(ZombieMode.Instance.Timer)}s";
            }
        }
    }

    void ShowAirdrop()
    {
        // Cancelling first restarts the two-second window when flashes overlap.
        CancelInvoke("HideAirdrop");

        airdropImage.color = activeAirdropColor;
        Invoke("HideAirdrop", 2f);
    }

    void HideAirdrop()
    {
        airdropImage.color = defaultAirdropColor;
    }
}
