/*
 * One notification row: its id, label, close button and a RectTransform cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorNotificationItem : MonoBehaviour
{
    public RectTransform Rt { get; set; }
    public int Id { get; set; }

    public Text text;
    public Button closeButton;

    void Awake()
    {
        Rt = (RectTransform)transform;
    }
}
