/*
 * Keeps one tutorial overlay alive across scene loads and gives each scene's TutorialSystemData a
 * shared set of UI tools: a message panel, a continue button, an exit button, a screen-blocking
 * panel and a highlight rectangle. On Awake and on every active-scene change it resets the
 * overlay, finds the scene's TutorialSystemData and calls StartTutorial on it. Clicks on the
 * continue button, or on a target button chosen in LockAllButtons, are forwarded to that data's
 * ContinueButtonClicked. LockScreen and ExitPoint map directly onto whether their UI objects are
 * active, while the other lock flags are plain values for other code to read.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialSystem : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake; other scripts reach the overlay only through this property.
    /// </summary>
    public static TutorialSystem Instance { get; private set; }

    public bool UnlockCursor { get; set; }
    public bool LockMovement { get; set; }
    public bool LockVehicleAttack { get; set; }
    public bool LockScreen
    {
        get
        {
            // activeInHierarchy also reads false while a parent is inactive, so the getter can
            // differ from the last value set.
            return screenBlockPanel.activeInHierarchy;
        }
        set
        {
            screenBlockPanel.SetActive(value);
        }
    }
    public bool ExitPoint
    {
        get
        {
            return exitButton.isActiveAndEnabled;
        }
        set
        {
            exitButton.gameObject.SetActive(value);
        }
    }

    public RectTransform rectangularMarker;
    public GameObject messagePanel;
    public Text messagePanelText;
    public GameObject screenBlockPanel;
    public Button continueButton;
    public Button exitButton;

    /// <summary>
    /// Panel position captured in Awake; ShowSmallMessage offsets from it, so offsets from earlier
    /// calls never add up.
    /// </summary>
    Vector2 defaultAnchoredPosition;

    TutorialSystemData currentData;
    /// <summary>
    /// Buttons that LockAllButtons switched off, so UnlockAllButtons re-enables only those and
    /// leaves buttons that were already off alone.
    /// </summary>
    List<Button> buttonsToReactivate = new List<Button>();
    Button lastTargetButton;
    void Awake()
    {
        Instance = this;
        defaultAnchoredPosition = messagePanel.GetComponent<RectTransform>().anchoredPosition;
        continueButton.onClick.AddListener(() =>
        {
            if (currentData == null)
            {
                // Searched again here when no data was found when the scene started.
                currentData = FindObjectOfType<TutorialSystemData>();
            }
            if (currentData != null)
            {
                currentData.ContinueButtonClicked();
            }
        });
        exitButton.onClick.AddListener(() =>
        {
            SceneManager.LoadScene("MainMenu");
            Destroy(gameObject);
        });

        // The handler stays subscribed after this object is destroyed; Unity's overloaded null
        // check on this makes it return instead of touching destroyed components.
        SceneManager.activeSceneChanged += (a, b) =>
        {
            if (this == null)
            {
                return;
            }
            Reset();
            currentData = FindObjectOfType<TutorialSystemData>();
            if (currentData != null)
            {
                currentData.StartTutorial();
            }
        };
        Reset();

        currentData = FindObjectOfType<TutorialSystemData>();
        if (currentData != null)
        {
            currentData.StartTutorial();
        }
        // Keeps the overlay across scene changes; the handler above then restarts the tutorial in
        // each new scene.
        DontDestroyOnLoad(gameObject);
        gameObject.GetComponent<Canvas>().sortingOrder = 2;
    }

    /// <summary>
    /// Returns the overlay to its idle state: it hides the message, the marker, the panels and the
    /// buttons, clears the lock flags and re-enables buttons locked by LockAllButtons. Any
    /// exception stops the reset partway through and is swallowed.
    /// </summary>
    public void Reset()
    {
        try
        {
            if (gameObject == null)
            {
                return;
            }

            gameObject.transform.SetAsLastSibling();
            HideSmallMessage();
            HideRectangularMarker();
            LockScreen = false;
            UnlockCursor = false;
            LockMovement = false;
            LockVehicleAttack = false;
            ExitPoint = false;
            UnlockAllButtons();
            if (continueButton != null)
            {
                continueButton.gameObject.SetActive(false);
            }
        }
        catch
        {
            return;
        }
    }

    /// <summary>
    /// offset is added to the panel's position from Awake; for example, (0, 100) places the panel
    /// 100 units above it.
    /// </summary>
    public void ShowSmallMessage(string message, Vector2 offset = new Vector2())
    {
        messagePanel.SetActive(true);
        messagePanelText.text = message;
        messagePanel.GetComponent<RectTransform>().anchoredPosition = defaultAnchoredPosition + offset;
    }
    public void HideSmallMessage()
    {
        if (messagePanel != null)
        {
            messagePanel.SetActive(false);
        }
    }

    public void ShowRectangularMarker(RectTransform rt)
    {
        rectangularMarker.gameObject.SetActive(true);
        rectangularMarker.sizeDelta = new Vector2(rt.rect.width, rt.rect.height);
        rectangularMarker.position = rt.position;
    }
    /// <summary>
    /// Sizes the marker to cover several elements at once. The rects are merged in the anchored
    /// space of rt[0], and the marker is centred on the average of their world positions; at least
    /// one element is required. Example: two 100-wide rects with centred pivots at anchored x 0 and
    /// 200 give xMin -50 and xMax 250, so the marker is 300 wide. A call with a single
    /// RectTransform uses the overload above.
    /// </summary>
    public void ShowRectangularMarker(params RectTransform[] rt)
    {
        rectangularMarker.gameObject.SetActive(true);

        Rect r = rt[0].rect;

        Vector3 middle = rt[0].position;
        for (int i = 1; i < rt.Length; i++)
        {
            Rect r2 = rt[i].rect;
            float xDif = rt[i].anchoredPosition.x - rt[0].anchoredPosition.x;
            float yDif = rt[i].anchoredPosition.y - rt[0].anchoredPosition.y;

            if (r2.xMin + xDif < r.xMin)
            {
                r.xMin = r2.xMin + xDif;
            }
            if (r2.yMin + yDif < r.yMin)
            {
                r.yMin = r2.yMin + yDif;
            }

            if (r2.xMax + xDif > r.xMax)
            {
                r.xMax = r2.xMax + xDif;
            }
            if (r2.yMax + yDif > r.yMax)
            {
                r.yMax = r2.yMax + yDif;
            }

            middle += rt[i].position;
        }

        rectangularMarker.sizeDelta = new Vector2(r.width, r.height);
        rectangularMarker.position = middle / rt.Length;
    }
    public void HideRectangularMarker()
    {
        if (rectangularMarker != null)
        {
            rectangularMarker.gameObject.SetActive(false);
        }
    }

    public void ShowContinueButton(Vector2 offset = new Vector2())
    {
        continueButton.gameObject.SetActive(true);
    }
    public void HideContinueButton()
    {
        continueButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Disables every button the current data collected except the target, continue and exit
    /// buttons, and needs currentData to be set. With continueOnClick, the target button also acts
    /// as a continue button until UnlockAllButtons removes the listener.
    /// </summary>
    public void LockAllButtons(Button targetButton, bool continueOnClick = false)
    {
        if (currentData.AllButtons == null)
        {
            return;
        }

        for (int i = 0; i < currentData.AllButtons.Count; i++)
        {
            if (currentData.AllButtons[i] != null && currentData.AllButtons[i] != targetButton && currentData.AllButtons[i] != continueButton && currentData.AllButtons[i] != exitButton)
            {
                if (currentData.AllButtons[i].interactable)
                {
                    buttonsToReactivate.Add(currentData.AllButtons[i]);
                }
                currentData.AllButtons[i].interactable = false;
            }
        }

        if (continueOnClick)
        {
            targetButton.onClick.AddListener(TargetButtonClicked);
            lastTargetButton = targetButton;
        }
    }

    void TargetButtonClicked()
    {
        if (currentData != null)
        {
            currentData.ContinueButtonClicked();
        }
    }

    /// <summary>
    /// Undoes LockAllButtons and clears its record, so a second call does nothing.
    /// </summary>
    public void UnlockAllButtons()
    {
        if (buttonsToReactivate != null)
        {
            for (int i = 0; i < buttonsToReactivate.Count; i++)
            {
                if (buttonsToReactivate[i] != null)
                {
                    buttonsToReactivate[i].interactable = true;
                }
            }
            buttonsToReactivate.Clear();
        }

        if (lastTargetButton != null)
        {
            lastTargetButton.onClick.RemoveListener(TargetButtonClicked);
            lastTargetButton = null;
        }
    }
}
