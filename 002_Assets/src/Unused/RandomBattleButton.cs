/*
 * When clicked, flies out every listed flyout first, then flies the assigned panel in.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class RandomBattleButton : MonoBehaviour
{
	public UI_Flyout panel;

	public UI_Flyout[] otherFlyouts;

	private void Awake()
	{
		base.gameObject.GetComponent<Button>().onClick.AddListener(delegate
		{
			for (int i = 0; i < otherFlyouts.Length; i++)
			{
				otherFlyouts[i].FlyOut();
			}
			panel.FlyIn();
		});
	}
}
