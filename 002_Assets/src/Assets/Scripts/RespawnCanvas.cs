/*
 * Shows a respawn screen with a countdown bar, a respawn button and a button that opens an
 * equipment panel. Awake sets the static Instance before Start wires the listeners and hides the
 * object, so the canvas starts inactive but still reachable. Show activates it and runs the
 * countdown, and disabling it clears clickedRespawn and closes the equipment panel. A click sets
 * clickedRespawn only while the unit manager's module is waiting for the respawn button.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RespawnCanvas : MonoBehaviour 
{
    private static RespawnCanvas instance;

    public static RespawnCanvas Instance
    {
        get
        {
            return instance;
        }
    }

    public bool ShowCursor
    {
        get
        {
            return gameObject.activeInHierarchy;
        }
    }

    public EquipmentPanel equipmentPanel;
    public Button changeEquipmentButton;

    public Button respawnButton;
    public Image respawnProgressImage;
    public bool clickedRespawn;

    // Use this for initialization
    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start () 
	{
        //Open equipment panel on buttonclick
        changeEquipmentButton.onClick.AddListener(() =>
        {
            equipmentPanel.gameObject.SetActive(true);
        });

        //OnEquipmentChanged
        equipmentPanel.onEquipmentChanged += () =>
        {
            //Tell unitmanager about the change
            if(UnitManagerV2.Instance != null && UnitManagerV2.Instance.ModuleBase != null)
            {
                // With no unit manager or no module, the equipment change is not forwarded.
                UnitManagerV2.Instance.ModuleBase.SetPlayerEquipment(equipmentPanel.CurrentData);
            }
        };

        //Respawn button
        respawnButton.onClick.AddListener(() =>
        {
            if (UnitManagerV2.Instance != null && UnitManagerV2.Instance.ModuleBase != null && UnitManagerV2.Instance.ModuleBase.WaitingForRespawnButton)
            {
                clickedRespawn = true;
            }
        });

        //Disable by default
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        clickedRespawn = false;
        equipmentPanel.gameObject.SetActive(false);
    }

    public void Show(float time)
    {
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
            // The equipment button is shown only when currentCampaign is null.
            changeEquipmentButton.gameObject.SetActive(CurrentCustomBattleData.currentCampaign == null);
        }

        // The object is activated first because a coroutine cannot start on an inactive
        // GameObject; each call starts another coroutine alongside any that are already running.
        StartCoroutine(AnimateRespawnProgress(time));
    }

    IEnumerator AnimateRespawnProgress(float time)
    {
        respawnProgressImage.transform.parent.parent.gameObject.SetActive(true);
        Color buttonColor = Color.white;
        buttonColor.a = 0.5f;

        respawnButton.GetComponentInChildren<TextMeshProUGUI>().color = buttonColor;

        float t = 0;

        while(t < time)
        {
            t += Time.deltaTime;
            // Example: time 4 with 1 s elapsed gives a fill of 0.25; with time 0 or less, the loop
            // is skipped.
            respawnProgressImage.fillAmount = t / time;
            yield return null;
        }

        yield return null;

        respawnProgressImage.transform.parent.parent.gameObject.SetActive(false);
        respawnButton.interactable = true;
        respawnButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
        yield return null;
    }
}
