/*
 * Shows each team's remaining King of the Hill time every frame as a fill bar and a whole-second
 * label, read from the module on UnitManagerV2.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KingOfTHeHillHUD : MonoBehaviour
{
	public UnityEngine.UI.Image blueProgress, redProgress;

	public TMPro.TextMeshProUGUI blueText, redText;

	// Update is called once per frame
	void Update ()
    {
		float timePerTeam = UnitManagerV2.Instance.KingOfTheHillModule.TimePerTeam;

		float blueTime = UnitManagerV2.Instance.KingOfTheHillModule.BlueTimeLeft;
		float redTime = UnitManagerV2.Instance.KingOfTheHillModule.RedTimeLeft;

		// Fill is the fraction of the per-team time still left.
		blueProgress.fillAmount = blueTime / timePerTeam;
		redProgress.fillAmount = redTime / timePerTeam;

		blueText.text = Mathf.RoundToInt(blueTime) + "s";
		redText.text = Mathf.RoundToInt(redTime) + "s";
	}
}
