/*
 * When the sibling UI_Selection changes, passes SuperInvoke a call to SetupEffects on the first
 * CameraImageEffects found, with 0.05 as its time.
 */
using UnityEngine;

[RequireComponent(typeof(UI_Selection))]
public class ImageEffectSelection : MonoBehaviour
{
	private void Start()
	{
		base.gameObject.GetComponent<UI_Selection>().onValueChanged += delegate
		{
			this.SuperInvoke(delegate
			{
				Object.FindObjectOfType<CameraImageEffects>().SetupEffects();
			}, 0.05f, false);
		};
	}
}
