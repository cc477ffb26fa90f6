/*
 * One row of a controls help list: a key combination box followed by a description box, each sized
 * to its text plus 15 units of padding, with the row as wide as both.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsPanelItem : MonoBehaviour
{
	private RectTransform rt;

	public RectTransform controlRt;
	public Text controlText;

	public RectTransform textRt;
	public Text text;

	public RectTransform Rt
	{
		get => rt;
	}

	private void Awake()
	{
		rt = gameObject.GetComponent<RectTransform>();
	}

	/// <summary>
	/// With codes A, B, C, or set to true gives "A + B / C" (only the last gap uses the slash), and
	/// false gives "A + B + C". The scroll wheel text is added only when codes is not null, and
	/// gets a " + " before it only if there was at least one key.
	/// </summary>
	public void SetText(string text, bool scrollWheel, bool or, KeyCode[] codes)
	{
		string tu = "";
		if (codes != null)
		{
			for (int i = 0; i < codes.Length; i++)
			{
				tu += KeyCodeToString(codes[i]) + (i < codes.Length - 1 ? (or ? (i < codes.Length - 2 ? " + " : " / ") : " + ") : "");
			}

			if (scrollWheel)
			{
				tu += (codes.Length != 0 ? " + " : "") + "Mouse Scroll";
			}
		}

		controlText.text = tu;
		controlRt.sizeDelta = new Vector2(controlText.preferredWidth + 15f, controlRt.sizeDelta.y);

		this.text.text = text;
		textRt.sizeDelta = new Vector2(this.text.preferredWidth + 15f, textRt.sizeDelta.y);

		// rt comes from Awake, so SetText must not be called on an object that has not woken yet.
		rt.sizeDelta = new Vector2(controlRt.sizeDelta.x + textRt.sizeDelta.x, rt.sizeDelta.y);

		// Positions each box by its centre: the control box from the left edge, then the text box
		// straight after it.
		controlRt.anchoredPosition = new Vector2(controlRt.sizeDelta.x * 0.5f, -controlRt.sizeDelta.y * 0.5f);
		textRt.anchoredPosition = new Vector2(controlRt.sizeDelta.x + textRt.sizeDelta.x * 0.5f, -textRt.sizeDelta.y * 0.5f);
	}

	private string KeyCodeToString(KeyCode code)
	{
		switch(code)
		{
			case KeyCode.LeftShift:
				return "Shift";
			case KeyCode.LeftControl:
				return "Ctrl";
			case KeyCode.Mouse0:
				return "LMB";
			case KeyCode.Mouse1:
				return "RMB";
			case KeyCode.Delete:
				return "Del";
			case KeyCode.Escape:
				return "Esc";
			default:
				return code.ToString();
		}
	}
}
