/*
 * Panel that holds the campaign list and loading widgets. Every time the panel is disabled it
 * raises onDeactive, and the null check skips this when nothing has subscribed.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadCampaignPanel : MonoBehaviour
{

    public delegate void Deactivate();
    public event Deactivate onDeactive;

    public UI_ListView listView;
    public Text noItemsText;

    public GameObject loadingPanel;
    public Text loadingPanelText;


    private void OnDisable()
    {
        if (onDeactive != null)
            onDeactive();
    }
}
