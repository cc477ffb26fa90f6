/*
 * Title row for an inspector panel: it caches its RectTransform in Awake and exposes the title
 * text, a close button and a method that destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class InspectorHeader : MonoBehaviour
{
    private RectTransform rt;
    public RectTransform RectTransform
    {
        get
        {
            return rt;
        }
    }
    public Text headerText;
    public Button closeButton;

    void Awake()
    {
        rt = gameObject.GetComponent<RectTransform>(); 
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
