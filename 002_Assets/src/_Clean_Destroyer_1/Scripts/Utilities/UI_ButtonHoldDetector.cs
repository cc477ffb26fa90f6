/*
 * Raises onHoldingButton every frame while a UI element stays pressed longer than detectionDelay,
 * and raises onRelease when the pointer lifts.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class UI_ButtonHoldDetector : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Seconds of unscaled time, so holds are timed the same when timeScale is 0.
    /// </summary>
    public float detectionDelay = .3f;

    public delegate void WhileHolding();
    public event WhileHolding onHoldingButton;

    bool stopCoroutine = false;
    float timer = 0f;

    public delegate void Release();
    public event Release onRelease;

    bool returnNextLoop = false;
    /// <summary>
    /// Until the delay has passed, each loop adds one frame of unscaled time and then yields
    /// through returnNextLoop, so the timer grows once per frame. After that, onHoldingButton fires
    /// once per frame. Pointer up sets stopCoroutine, which resets the timer and ends the loop on
    /// its next check.
    /// </summary>
    IEnumerator IsHolding()
    {
        while (true)
        {
            if (returnNextLoop)
            {
                returnNextLoop = false;
                yield return null;
            }
            if (stopCoroutine)
            {
                timer = 0;
                yield break;
            }
            if (timer < detectionDelay)
            {
                timer += Time.unscaledDeltaTime;
                returnNextLoop = true;
            }
            else
            {
                if (onHoldingButton != null)
                {
                    onHoldingButton();
                }
                yield return null;
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        stopCoroutine = false;
        timer = 0f;
        StartCoroutine(IsHolding());
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        stopCoroutine = true;
        if (onRelease != null)
        {
            onRelease();
        }
    }
}
