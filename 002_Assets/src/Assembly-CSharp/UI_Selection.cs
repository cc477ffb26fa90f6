/*
 * Left/right stepper that shows one string of displayData at index in a Text and steps through it
 * with two buttons. Awake wires the buttons, prepares the colors and then calls OnAwake, where
 * subclasses fill the data with SetData. Each click steps and raises onValueChanged. With hold
 * detectors on both buttons, holding keeps stepping, raising the event per step only if
 * invokeEventsIfHolding, and releasing raises it once. With invokeEventsDelayed, changes only
 * restart a timer, and the event fires once after the last change or when the pointer leaves.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using System;
[SelectionBase]
public class UI_Selection : MonoBehaviour, IPointerExitHandler
{
    #region Texts, Buttons and Data

    public Text displayText;
    public Button leftButton;
    public Button rightButton;
    /// <summary>
    /// SetupColorData sets both together, or leaves them null when either button has no image.
    /// </summary>
    private Image[] buttonImages;
    private Color[] defaultButtonColors;

    public bool loopThrough = false;
    /// <summary>
    /// Current position in displayData; Draw checks its range before showing it.
    /// </summary>
    [SerializeField] protected int index;
    [SerializeField] protected string[] displayData;

    public bool invokeEventsIfHolding;
    public bool invokeEventsDelayed;
    [DrawIfTrue("invokeEventsDelayed")]
    public float invokeDelayTime = 2.0f;
    /// <summary>
    /// True while a delayed event is pending; OnPointerExit fires it early.
    /// </summary>
    private bool awaitEventInvoke;
    public bool hideIndices = false;
    /// <summary>
    /// Indices that stepping skips while hideIndices is on.
    /// </summary>
    [DrawIfTrue("useSkiphideIndicesList")] public int[] hiddenIndices;

    private bool interactable = true;

    public event ValueChanged onValueChanged;
    #endregion

    #region Color Control
     
    private Color defaultTextColor;
    private Color blockedTextColor;
    private Color blockedButtonColor;

    private bool colorInitialized;

    public bool Interactable
    {
        get
        {
            return interactable;
        }
        set
        {
            interactable = value;

            // The setter may run before Awake, so the default colors are captured here first.
            if ( !colorInitialized )
                SetupColorData();

            if (!interactable)
            {
                leftButton.interactable = false;
                rightButton.interactable = false;
                if (buttonImages != null)
                {
                    buttonImages[0].color = blockedButtonColor;
                    buttonImages[1].color = blockedButtonColor;
                }
                displayText.color = blockedTextColor;
            }
            else
            {
                leftButton.interactable = true;
                rightButton.interactable = true;
                if (buttonImages != null)
                {
                    buttonImages[0].color = defaultButtonColors[0];
                    buttonImages[1].color = defaultButtonColors[1];
                }
                displayText.color = defaultTextColor;
            }
        }
    }

    #endregion

    public string[] DisplayData
    {
        get
        {
            return this.displayData;
        }
    }
    public int Index
    {
        get
        {
            return this.index;
        }
        set
        {
            // Goes through SetIndexWithoutEvent, so the value is not range-checked, and the event
            // fires at once even in delayed mode.
            this.SetIndexWithoutEvent(value);

            if (this.onValueChanged != null)
            {
                this.onValueChanged();
            }
        }
    }

    public delegate void ValueChanged();

    #region Mono

    private void Awake()
    {
        FindButtons();

        if (displayText == null)
            displayText = gameObject.GetComponentInFirstChildRow<Text>();

        // Clicks step first, then report; while not interactable the Buttons themselves are
        // disabled, so these need no flag check.
        leftButton.onClick.AddListener(() => { LeftButtonClicked(); OnValueChanged(); });
        rightButton.onClick.AddListener(() => { RightButtonClicked(); OnValueChanged(); });

        // Hold handling is wired only when both buttons carry a UI_ButtonHoldDetector.
        if (leftButton.GetComponent<UI_ButtonHoldDetector>() != null && rightButton.GetComponent<UI_ButtonHoldDetector>() != null)
        {
            leftButton.GetComponent<UI_ButtonHoldDetector>().onHoldingButton += () => 
            {
                // Hold callbacks come from the detector rather than the Button, so the
                // interactable flag is checked here.
                if ( !interactable )
                    return;

                LeftButtonClicked();
                if (invokeEventsIfHolding) OnValueChanged();
            };

            rightButton.GetComponent<UI_ButtonHoldDetector>().onHoldingButton += () =>
            {
                if ( !interactable )
                    return;

                RightButtonClicked();
                if (invokeEventsIfHolding) OnValueChanged();
            };

            // Release always reports once, so a held sequence ends with one event even when
            // invokeEventsIfHolding is off.
            leftButton.GetComponent<UI_ButtonHoldDetector>().onRelease += () => { OnValueChanged(); };
            rightButton.GetComponent<UI_ButtonHoldDetector>().onRelease += () => { OnValueChanged(); };
        }
         
        SetupColorData();

        // Runs last, so subclasses can rely on the buttons and colors being set up.
        OnAwake();
    }

    // find lef and right buttons automaticially 
    private void FindButtons()
    {
        // If either button is missing, both are replaced. The child Button with the smallest
        // anchored x becomes left, and the other of the first two found becomes right, which
        // assumes exactly two buttons.
        if(leftButton == null || rightButton == null)
        {
            var buttons = gameObject.GetComponentsInChildren<Button>();

            float value = float.MaxValue;
            int index = 0;
            for(int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].GetComponent<RectTransform>().anchoredPosition.x < value)
                {
                    value = buttons[i].GetComponent<RectTransform>().anchoredPosition.x;
                    index = i;
                }
            }

            leftButton = buttons[index];
            rightButton = buttons[(index == 0 ? 1 : 0)];
        }
    }

    private void Start()
    {
        // Shows the label once the serialized index and data are in place.
        Draw();
    }

    private void SetupColorData()
    {
        if ( colorInitialized )
            return;

        colorInitialized = true;

        FindButtons();

        defaultTextColor = displayText.color;
        blockedTextColor = defaultTextColor;
        // Blocked text drops alpha by 55/255 and buttons by twice that, e.g. alpha 1 gives about
        // 0.78 and 0.57.
        blockedTextColor.a -= 55f / 255;
        blockedButtonColor = blockedTextColor;
        blockedButtonColor.a -= 55f / 255;

        buttonImages = new Image[2];
        buttonImages[0] = leftButton.GetComponentInFirstChildRow<Image>();
        buttonImages[1] = rightButton.GetComponentInFirstChildRow<Image>();
        
        // Button tinting is used only when both images exist.
        if(buttonImages[0] != null && buttonImages[1] != null)
        {
            defaultButtonColors = new Color[2];
            defaultButtonColors[0] = buttonImages[0].color;
            defaultButtonColors[1] = buttonImages[1].color;
        }
        else
        {
            buttonImages = null;
        }
    }

    #endregion

    #region Button Callbacks

    private void LeftButtonClicked()
    {
        if (displayData == null || displayData.Length == 0)
            return;

        // Loop mode wraps from the first entry to the last, e.g. index 0 of 5 goes to 4; hidden
        // indices are then skipped with the same wrap.
        if (loopThrough)
        {
            this.index--;
            if (this.index < 0)
            {
                this.index = displayData.Length - 1;
            }

            if (hideIndices)
            {
                while (Array.IndexOf(hiddenIndices, this.index) != -1)
                {
                    this.index--;
                    if (this.index < 0)
                    {
                        this.index = displayData.Length - 1;
                    }
                }
            }
        }
        else
        {
            // Without looping, the index stops at 0. A hidden entry makes it keep stepping, and it
            // returns to the start when only hidden entries lie ahead, e.g. index 2 with 0 and 1
            // hidden stays 2.
            var previousIndex = this.index;
            if (this.index > 0)
            {
                this.index--;
            }

            if (hideIndices)
            {
                while (Array.IndexOf(hiddenIndices, this.index) != -1)
                {
                    if (this.index > 0)
                    {
                        this.index--;
                    }
                    else
                    {
                        this.index = previousIndex;
                        break;
                    }
                }
            }
        }

        Draw();
    }

    private void RightButtonClicked()
    {
        if (displayData == null || displayData.Length == 0)
            return;

        // Mirror of LeftButtonClicked: when looping, stepping past the last entry wraps to 0.
        if (loopThrough)
        {
            this.index++;
            if (this.index > displayData.Length - 1)
            {
                this.index = 0;
            }
            if (hideIndices)
            {
                while (Array.IndexOf(hiddenIndices, this.index) != -1)
                {
                    this.index++;
                    if (this.index > displayData.Length - 1)
                    {
                        this.index = 0;
                    }
                }
            }
        }
        else
        {
            // Stops at the last entry; if only hidden entries lie ahead, the index returns to
            // where it started.
            var previousIndex = this.index;
            if (this.index < displayData.Length - 1)
            {
                this.index++;
            }

            if (hideIndices)
            {
                while (Array.IndexOf(hiddenIndices, this.index) != -1)
                {
                    if (this.index < displayData.Length - 1)
                    {
                        this.index++;
                    }
                    else
                    {
                        this.index = previousIndex;
                        break;
                    }
                }
            }
        }
        Draw();
    }

    private void OnValueChanged()
    {
        if ( !invokeEventsDelayed )
        {
            if (onValueChanged != null)
            {
                onValueChanged();
            }
        }
        else
        {
            // Each change cancels the pending call and restarts it, so several changes inside the
            // delay give one event. E.g. clicks at 0 s and 1 s with a 2 s delay fire once at 3 s.
            awaitEventInvoke = true;
            CancelInvoke("ForceInvokeEvent");
            // Invoke finds ForceInvokeEvent by name, so the method name must match this string.
            Invoke("ForceInvokeEvent", invokeDelayTime);
        }
    }

    #endregion

    #region Public

    protected virtual void OnAwake()
    {

    }

    public virtual void SetData(string[] data, int startIndex = 0)
    {
        // Only an index past the end is clamped, e.g. 7 with three entries becomes 2; no event is
        // raised.
        if (startIndex > data.Length - 1)
            startIndex = Mathp.Clamp(startIndex, 0, data.Length - 1);
            

        displayData = data;
        index = startIndex;
        Draw();
    }
    public void Draw()
    {
        // With empty data or an index out of range, the text keeps its old value.
        if(displayData != null && displayData.Length != 0 && index >= 0 && index < displayData.Length)
            displayText.text = displayData[index];
    }

    public void ForceInvokeEvent()
    {
        awaitEventInvoke = false;
        if (onValueChanged != null)
        {
            onValueChanged();
        }
    }
    #endregion

    #region Events

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the control delivers a pending delayed event at once instead of waiting for the
        // timer.
        if (invokeEventsDelayed && awaitEventInvoke)
        {
            this.awaitEventInvoke = false;
            CancelInvoke("ForceInvokeEvent");
            ForceInvokeEvent();
        }
    }

    #endregion

    #region Private

    public void SetIndexWithoutEvent(int value)
    {
        this.index = value;
        Draw();
    }
    #endregion
}
