/*
 * In the demo build, disables the button and covers it with a full-size child carrying a "locked"
 * tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class DemoButton : MonoBehaviour
{
	private void Awake()
	{
		if(Version.isDemo)
		{
			gameObject.GetComponent<Button>().interactable = false;

			var go = new GameObject("DemoLocked");
			var rt = go.AddComponent<RectTransform>();
			go.transform.SetParent(gameObject.transform);
			rt.localScale = Vector3.one;

			go.GetComponent<Image>().preserveAspect = true;
			
			// Anchors from 0 to 1 with zero offsets stretch the child over the whole button.
			rt.anchorMin = new Vector2(0, 0);
			rt.anchorMax = new Vector2(1, 1);
			rt.offsetMin = new Vector2(0, 0);
			rt.offsetMax = new Vector2(0, 0);
			go.AddComponent<TextTooltip>().text = "This is locked in the demo version!";
		}
	}
}
