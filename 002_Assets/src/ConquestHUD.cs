/*
 * Draws the Conquest ticket bars and counts and one coloured icon per capture flag, refreshed
 * every frame from the running ConquestModule. Init must run first: until it stores the flag list,
 * Update does nothing. Init clones the icon template once per flag, so the icon at index i always
 * mirrors flags[i].
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Conquest part of the HUD: the tickets left of each side and one icon per flag showing its capture state
public class ConquestHUD : MonoBehaviour
{
    public Image blueProgress, redProgress;

    public TextMeshProUGUI blueText, redText;

    // Template copied once per flag by Init
    public Image flagIconPrefab;

    public Color redColor;
    public Color blueColor;
    public Color defaultColor;

    private List<Flag> flags;

    private List<Image> flagIcons = new List<Image>();

    public void Init(List<Flag> flags)
    {
        this.flags = flags;
        for (int i = 0; i < flags.Count; i++)
        {
            flagIcons.Add(Instantiate(flagIconPrefab, flagIconPrefab.transform.parent));
        }
        // The template is hidden after cloning so that it does not show as an extra icon.
        flagIconPrefab.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (flags == null)
            return;

        ConquestModule module = UnitManagerV2.Instance.ConquestModule;
        // Max with 1 keeps the divisor non-zero; with 200 starting tickets and 150 left, the bar
        // is 150 / 200 = 0.75 full.
        float tickets = Mathf.Max(1, module.Tickets);

        blueProgress.fillAmount = module.BlueTickets / tickets;
        redProgress.fillAmount = module.RedTickets / tickets;

        blueText.text = module.BlueTickets.ToString();
        redText.text = module.RedTickets.ToString();

        for (int i = 0; i < flagIcons.Count; i++)
        {
            float state = flags[i].captureState;
            // A positive state is blue and a negative one red, and the fill shows progress towards
            // full capture, so -0.4 gives a red icon filled to 40 percent.
            flagIcons[i].color = state > 0f ? blueColor : (state < 0f ? redColor : defaultColor);
            flagIcons[i].fillAmount = Mathf.Abs(state);
        }
    }
}
