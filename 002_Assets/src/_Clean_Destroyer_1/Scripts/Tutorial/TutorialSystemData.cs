/*
 * Base class for per-scene tutorial scripts. On Awake it collects every Button under every Canvas,
 * inactive ones included, for TutorialSystem.LockAllButtons, then calls OnAwake for subclass
 * setup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TutorialSystemData : MonoBehaviour
{
    protected List<Button> allButtons = new List<Button>();

    public List<Button> AllButtons
    {
        get
        {
            return allButtons;
        }
    }

    void Awake()
    {
        Canvas[] canvases = FindObjectsOfType<Canvas>();

        for (int i = 0; i < canvases.Length; i++)
        {
            // A button under a nested canvas is listed twice; LockAllButtons records only the
            // first copy, the one that is still interactable.
            Button[] buttons = canvases[i].GetComponentsInChildren<Button>(true);
            for (int j = 0; j < buttons.Length; j++)
            {
                allButtons.Add(buttons[j]);
            }
        }

        OnAwake();
    }

    protected virtual void OnAwake()
    {

    }

    public virtual void ContinueButtonClicked()
    {

    }

    public virtual void StartTutorial()
    {

    }
}
