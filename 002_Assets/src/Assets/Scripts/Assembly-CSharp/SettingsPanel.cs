/*
 * A settings window with category tabs. Awake turns every category panel on and wires the close
 * button. Start, deferred through SuperInvoke, then subscribes to categorySwitch and leaves only
 * the panel at its selected index active.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour
{
	private void Awake()
	{
		for (int i = 0; i < this.panels.Length; i++)
		{
			this.panels[i].SetActive(true);
		}
		this.closeButton.onClick.AddListener(delegate()
		{
			SettingsPanelManager.Instance.HidePanel();
		});
	}

	private void OnEnable()
	{
		// The player type can be changed only from the main menu.
		if (!GameManager.IsMainMenu)
		{
			this.playerTypeSelection.Interactable = false;
		}
		else
		{
			this.playerTypeSelection.Interactable = true;
		}
	}

	private void Start()
	{
		this.SuperInvoke(delegate
		{
			this.categorySwitch.onValueChanged += delegate()
			{
				this.UpdatePanels();
			};
			this.UpdatePanels();
		}, 2);
	}

	public void UpdatePanels()
	{
		for (int i = 0; i < this.panels.Length; i++)
		{
			if (this.categorySwitch.SelectedIndex == i)
			{
				this.panels[i].SetActive(true);
			}
			else
			{
				this.panels[i].SetActive(false);
			}
		}
	}

	public ToggleButtonSwitch categorySwitch;

	public GameObject[] panels;

	public Button closeButton;

	public UI_Selection playerTypeSelection;
}
