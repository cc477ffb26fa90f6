/*
 * Lays out the inspector panels that currently have a target. SelectionChanged collects the panels
 * whose HasTarget is true, DrawPanels stacks them in the scroll content by priority with a header
 * above each, and then the flyout moves in or out. The static Instance is set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Inspector : MonoBehaviour
{
    public GameObject headerPrefab;
    public InspectorPanel[] inspectorPanels;
    public ScrollRect scrollView;
    public UI_Flyout flyout;
    public Button flyOutButton;
    public float margin = 10;
    private static Inspector instance;
    List<InspectorHeader> currentHeaders = new List<InspectorHeader>();

    public static Inspector Instance
	{
		get
		{
			return instance;
		}
	}

	private void Awake()
	{
		// The last Inspector to wake becomes Instance.
		instance = this;
        flyOutButton.gameObject.SetActive(false);
	}

    public void SelectionChanged()
    {
        List<InspectorPanel> panels = new List<InspectorPanel>();   
        for(int i = 0; i < inspectorPanels.Length; i++)
        {
            if(inspectorPanels[i].HasTarget)
            {
                panels.Add(inspectorPanels[i]);
            }
        }
        DrawPanels(panels);
        if(panels.Count > 0)
        {
            flyOutButton.gameObject.SetActive(true);
            flyout.FlyIn();
        }
        else
        {
            // The flyout button is shown in both cases; only the fly direction differs.
            flyOutButton.gameObject.SetActive(true);
            flyout.FlyOut();
		}
    }
    void DrawPanels(List<InspectorPanel> panels)
    {
        // Hides every panel and destroys the old headers before rebuilding, so panels without a
        // target stay hidden.
        for(int i = 0; i < inspectorPanels.Length; i++)
        {
            inspectorPanels[i].gameObject.SetActive(false);
        }
        for(int i = 0; i < currentHeaders.Count; i++)
        {
            currentHeaders[i].Destroy();
        }
        currentHeaders.Clear();
        if(panels.Count == 0)
        {
            return;
        }
        // Sorted by ascending priority; OrderBy keeps the array order for equal priorities.
        panels = panels.OrderBy(n => n.priority).ToList();
        float pos = 0;
        for(int i = 0; i < panels.Count; i++)
        {
            InspectorHeader header = GameObject.Instantiate(headerPrefab).GetComponent<InspectorHeader>();
            currentHeaders.Add(header);
            header.gameObject.SetActive(true);
            header.transform.SetParent(scrollView.content);
            // With a header height of 30 and a margin of 10, the header centre sits at -15 and pos
            // becomes -35. A 100-high panel then centres at -85 and pos becomes -145.
            header.RectTransform.anchoredPosition = new Vector2(0, pos - header.RectTransform.rect.height * 0.5f);
            pos -= header.RectTransform.rect.height + margin * 0.5f;
            header.headerText.text = panels[i].header;
            header.transform.localScale = Vector3.one * 1;
			InspectorPanel ip = panels[i];
            // Closing hides only the panel; its header stays.
            header.closeButton.onClick.AddListener(()
                =>
            {
                ip.gameObject.SetActive(false);
            });
            panels[i].RectTransform.SetParent(scrollView.content);
            panels[i].RectTransform.anchoredPosition = new Vector2(0, pos - panels[i].RectTransform.rect.height * 0.5f);
            panels[i].transform.localScale = Vector3.one * 1;
            panels[i].gameObject.SetActive(true);
            pos -= panels[i].RectTransform.rect.height + margin;
        }
        // The content height equals the total stacked height.
        scrollView.content.sizeDelta = new Vector2(scrollView.content.sizeDelta.x, Mathf.Abs(pos));

        // Scrolls back to the top after each rebuild.
        scrollView.verticalNormalizedPosition = 1;
    }
}
