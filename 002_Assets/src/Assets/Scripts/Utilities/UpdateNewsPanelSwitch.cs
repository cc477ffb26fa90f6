/*
 * Shows one panel at a time with its header, starting at startIndex, while the right and left
 * buttons step through the panels and wrap around at either end. headers needs an entry for every
 * panel index.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateNewsPanelSwitch : MonoBehaviour
{
	public Button rightButton;

	public Button leftButton;

	public Text headerText;

	public GameObject[] panels;

	public string[] headers;

	public int startIndex;

	private int index;

	private void Awake()
	{
		index = startIndex;
		System.Action UpdateView = delegate
		{
			for (int i = 0; i < panels.Length; i++)
			{
				if (i == index)
				{
					panels[i].SetActive(value: true);
				}
				else
				{
					panels[i].SetActive(value: false);
				}
			}
			headerText.text = headers[index];
		};
		rightButton.onClick.AddListener(delegate
		{
			index++;
			// With three panels, right from 2 goes to 0 and left from 0 goes to 2.
			if (index >= panels.Length)
			{
				index = 0;
			}
			UpdateView();
		});
		leftButton.onClick.AddListener(delegate
		{
			index--;
			if (index < 0)
			{
				index = panels.Length - 1;
			}
			UpdateView();
		});
		UpdateView();
	}
}
