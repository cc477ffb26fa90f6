/*
 * In the demo build, disables the listed dropdown options whenever the dropdown's list is open.
 * The list object is found by name; once it is gone, the lookup and marking run again the next
 * time it appears. Each locked option has its toggle disabled, its label dimmed to half alpha, and
 * a full-size child with a tooltip added.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class DropdownLockInBeta : MonoBehaviour
{
	public int[] optionsToDeactivate;

	Transform dropdownList;
	bool added;

	private void Update()
	{
		if(!Version.isDemo || optionsToDeactivate == null || optionsToDeactivate.Length == 0)
		{
			return;
		}

		if(dropdownList == null)
		{
			// added is reset so that a newly found list gets its options marked again.
			dropdownList = gameObject.transform.Find("Dropdown List");
			added = false;
		}

		if(added == false && dropdownList != null)
		{
			var content = dropdownList.Find("Viewport").Find("Content");
			for (int i = 0; i < optionsToDeactivate.Length; i++)
			{
				// Option i sits at child i + 1 of Content because the first child is taken by the
				// item template. Indices out of range are skipped.
				if (optionsToDeactivate[i] + 1 < content.childCount)
				{
					content.GetChild(optionsToDeactivate[i] + 1).GetComponent<Toggle>().interactable = false;
					content.GetChild(optionsToDeactivate[i] + 1).GetComponentInChildren<Text>().GetComponent<CanvasRenderer>().SetAlpha(0.5f);

					var go = new GameObject("DemoLocked");
					var rt = go.AddComponent<RectTransform>();
					go.transform.SetParent(content.GetChild(optionsToDeactivate[i] + 1));
					rt.localScale = Vector3.one;

					go.GetComponent<Image>().preserveAspect = true;

					rt.anchorMin = new Vector2(0, 0);
					rt.anchorMax = new Vector2(1, 1);
					rt.offsetMin = new Vector2(0, 0);
					rt.offsetMax = new Vector2(0, 0);
					go.AddComponent<TextTooltip>().text = "This is locked in the demo version!";
				}
			}

			added = true;
		}
	}
}
