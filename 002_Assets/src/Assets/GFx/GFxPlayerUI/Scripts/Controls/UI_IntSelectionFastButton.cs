/*
 * Steps a UI_RangedIntSelection by stepSize on each click and on each hold callback from a
 * UI_ButtonHoldDetector, when those components exist on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_IntSelectionFastButton : MonoBehaviour {
	public UI_RangedIntSelection selection;
	public bool add = true;
	public int stepSize = 100;

	UI_ButtonHoldDetector holdDetector;
	Button button;

	void Awake() {
		holdDetector = gameObject.GetComponent<UI_ButtonHoldDetector>();
		button = gameObject.GetComponent<Button>();

		if (holdDetector != null) {
			holdDetector.onHoldingButton += () => {
				Pressed();
			};
		}

		if (button != null) {
			button.onClick.AddListener(() => {
				Pressed();
			});
		}

	}

	void Pressed() {
		// E.g. Value 250 with add false and stepSize 100 passes 150.
		selection.SetIndexFromInt(selection.Value + (add ? stepSize : -stepSize));
	}
}
