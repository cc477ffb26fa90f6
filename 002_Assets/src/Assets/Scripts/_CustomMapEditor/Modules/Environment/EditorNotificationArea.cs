/*
 * Shows a stack of dismissable editor notifications cloned from a template item. AddNotification
 * ignores an id that is already shown and puts the new item at the front of the list. Update eases
 * each item toward its slot, with the front item lowest. Closing an item with its button removes
 * it and raises onItemClosedByUser with its id; Remove and Clear called from code raise no event.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditorNotificationArea : MonoBehaviour
{
    public class Notification
    {
        public int id;
        public string text;

        public Notification(int id, string text)
        {
            this.id = id;
            this.text = text;
        }
    }
    public EditorNotificationItem itemPrefab;
    public event ItemClosedByUser onItemClosedByUser;
    public delegate void ItemClosedByUser(int id);

    private List<(Notification, EditorNotificationItem)> notifications = new List<(Notification, EditorNotificationItem)>();
    private RectTransform thisRt;

    void Awake()
    {
        thisRt = (RectTransform)transform;
        // The template is deactivated just below, so its Rt is set here, because Update reads the
        // slot height from the template.
        itemPrefab.Rt = itemPrefab.GetComponent<RectTransform>();
        itemPrefab.gameObject.SetActive(false);
    }

    void Update()
    {
        // The first slot's centre sits half an item height up, and each next slot is one height
        // plus 10 units higher; with 40-unit items that is y = 20, 70, 120.
        Vector2 pos = new Vector2(0, itemPrefab.Rt.rect.height * 0.5f);
        for (int i = 0; i < notifications.Count; i++)
        {
            // Destroyed items compare equal to null in Unity and are skipped.
            if (notifications[i].Item2 == null)
            {
                continue;
            }
            // Lerping by deltaTime * 15 closes about a quarter of the remaining gap per frame at
            // 60 fps.
            notifications[i].Item2.Rt.anchoredPosition = Vector2.Lerp(notifications[i].Item2.Rt.anchoredPosition, pos, Time.deltaTime * 15f);
            pos.y += itemPrefab.Rt.rect.height + 10;
        }
    }

    public void AddNotification(Notification notification)
    {
        for (int i = 0; i < notifications.Count; i++)
        {
            if (notifications[i].Item1.id == notification.id)
            {
                return;
            }
        }
        var o = Instantiate(itemPrefab, itemPrefab.transform.parent);
        o.gameObject.SetActive(true);
        o.Id = notification.id;
        o.text.text = notification.text;
        o.closeButton.onClick.AddListener(() =>
        {
            Remove(o.Id);
            onItemClosedByUser?.Invoke(o.Id);
        });
        notifications.Insert(0, (notification, o));
    }

    public void Remove(int id)
    {
        int indexToRemove = -1;
        for (int i = 0; i < notifications.Count; i++)
        {
            if (notifications[i].Item1.id == id)
            {
                indexToRemove = i;
                Destroy(notifications[i].Item2.gameObject);
                // Destroy is deferred to the end of the frame, so the close button's tooltip can
                // still be closed here.
                notifications[i].Item2.closeButton.GetComponent<TextTooltip>().Close();
                break;
            }
        }

        if (indexToRemove != -1)
        {
            notifications.RemoveAt(indexToRemove);
        }
    }

    public void Clear()
    {
        for (int i = 0; i < notifications.Count; i++)
        {
            Destroy(notifications[i].Item2.gameObject);
        }
        notifications.Clear();
    }
}
