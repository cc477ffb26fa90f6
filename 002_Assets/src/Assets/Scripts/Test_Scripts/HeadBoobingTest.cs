/*
 * Bobs this object's local y around midPoint while either movement axis is nonzero. A timer grows
 * by bobbingSpead per frame and wraps at 2π; its sine, times bobbingAmount and the combined axis
 * input, is added to midPoint. With no input the timer resets and y returns to midPoint.
 */
using UnityEngine;

public class HeadBoobingTest : MonoBehaviour
{
    public float bobbingSpead = 0.18f;
    public float bobbingAmount = 0.2f;
    private float timer = 0.0f;
    public float midPoint;
    // Update is called once per frame
    void Update()
    {
        float waveslice = 0.0f;
        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");
        Vector3 pos = transform.localPosition;
        if (Mathf.Abs(horizontal) == 0.0f && Mathf.Abs(vertical) == 0.0f)
        {
            timer = 0.0f;
        }
        else
        {
            // The sine is read before the increment, so the first moving frame gives sin(0) = 0
            // and y stays at midPoint.
            waveslice = Mathf.Sin(timer);
            timer = timer + bobbingSpead;
            if (timer > Mathf.PI * 2.0f)
            {
                timer = timer - (Mathf.PI * 2.0f);
            }
        }
        if (waveslice != 0.0f)
        {
            float total = waveslice * bobbingAmount;
            float totalAxes = Mathf.Abs(horizontal) + Mathf.Abs(vertical);
            // Diagonal input such as 0.7 + 0.7 = 1.4 is capped at 1.
            totalAxes = Mathf.Clamp(totalAxes, 0.0f, 1.0f);
            total *= totalAxes;
            pos.y = midPoint + total;
        }
        else
        {
            pos.y = midPoint;
        }
        transform.localPosition = pos;
    }
}
