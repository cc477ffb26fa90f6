/*
 * Runs a fixed, numbered chain of tutorial steps, C1 to C14, for the custom battle editor. Each of
 * C1 to C13 shows a message through TutorialSystem.Instance, and most also mark one or more
 * controls. StartNext is the one way to advance: StartTutorial, ContinueButtonClicked and the
 * three result listeners all call it. Some steps wait for the continue button, some lock input to
 * one control, and C8 to C10 subscribe to an editor event and advance when it fires. The last step
 * loads a prepared level and switches scenes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class CustomBattleEditorTutorialSystemData : TutorialSystemData {	
	/// <summary>
	/// Controls that are not reached through CustomBattleEditor.Instance; C4 and C7 mark them and
	/// pass them to LockAllButtons.
	/// </summary>
	public Button closeEnvironmentSettingsButton;
	public Button placementPanelButton;

	/// <summary>
	/// Number of the step last started; 0 means none has run, so the first StartNext runs C1.
	/// </summary>
	private int index = 0;

	public override void StartTutorial() {
		StartNext();
	}

	public override void ContinueButtonClicked () {
		StartNext();
	}

	private void StartNext() {
		TutorialSystem.Instance.Reset();
		// The counter goes up before the lookup, so after C7 index becomes 8 and "C8" is invoked.
		index++;
		// The step is found by method name through Unity's Invoke, so every step must be named C
		// plus its number. A missing number leaves no method to run, which ends the chain.
		Invoke("C" + index, 0f);
	}

	private void C1() {	// Let the user move around with the mouse and press W, A, S, D buttons
		TutorialSystem.Instance.ShowSmallMessage("You can move the camera with W, A, S, D and rotate it by moving the mouse while holding the right mouse button.");
		// Steps that wait for the continue button set LockScreen and show the button; steps that
		// wait for a click pass the control to click to LockAllButtons instead.
		TutorialSystem.Instance.LockScreen = true;
		TutorialSystem.Instance.ShowContinueButton();
	}

	private void C2() {	// Show how to edit the environment
		TutorialSystem.Instance.ShowRectangularMarker(CustomBattleEditor.Instance.environmentSettingsButton.GetComponent<RectTransform>());
		TutorialSystem.Instance.ShowSmallMessage("Click the marked button to edit the environment settings.");
		TutorialSystem.Instance.LockAllButtons(CustomBattleEditor.Instance.environmentSettingsButton);
	}

	private void C3() { // Explain how to edit terrain and paint hills and water
		TutorialSystem.Instance.ShowRectangularMarker(CustomBattleEditor.Instance.editTerrainButton.GetComponent<RectTransform>());
		TutorialSystem.Instance.ShowSmallMessage("You can use the marked button to edit terrain details and paint hills and water.", new Vector2(0, 150));
		TutorialSystem.Instance.LockScreen = true;
		TutorialSystem.Instance.ShowContinueButton();
	}

	private void C4() {
		TutorialSystem.Instance.ShowRectangularMarker(closeEnvironmentSettingsButton.GetComponent<RectTransform>());
		TutorialSystem.Instance.ShowSmallMessage("Close the panel to continue.", new Vector2(0, 150));
		TutorialSystem.Instance.LockAllButtons(closeEnvironmentSettingsButton);
	}

	private void C5() {	// Game mode and battle settings
		TutorialSystem.Instance.ShowRectangularMarker(CustomBattleEditor.Instance.battleSettingsButton.GetComponent<RectTransform>());
		TutorialSystem.Instance.ShowSmallMessage($"The marked button will open a panel which allows you to choose the game mode and battle settings.");
		TutorialSystem.Instance.LockScreen = true;
		TutorialSystem.Instance.ShowContinueButton();
	}

	private void C6() {	// Player settings
		TutorialSystem.Instance.ShowRectangularMarker(CustomBattleEditor.Instance.playerSettingsButton.GetComponent<RectTransform>());
		TutorialSystem.Instance.ShowSmallMessage($"The marked button will open a panel which allows you to place a controlled player and choose your equipment. If you don't place a player, you will spectate the battle.");
		TutorialSystem.Instance.LockScreen = true;
		TutorialSystem.Instance.ShowContinueButton();
	}

	private void C7() {	// Units settings
		TutorialSystem.Instance.ShowRectangularMarker(placementPanelButton.GetComponent<RectTransform>());
		TutorialSystem.Instance.ShowSmallMessage($"Click on the marked button to open the placement panel to place some units and objects.");
		TutorialSystem.Instance.LockAllButtons(placementPanelButton);
	}

	private void C8() {	// Placing settings
		// Only the marker waits 0.75 through SuperInvoke; the message and the lock below apply at
		// once.
		this.SuperInvoke(() => {
			TutorialSystem.Instance.ShowRectangularMarker(CustomBattleEditor.Instance.placementListView.GetComponent<RectTransform>());
		}, 0.75f);

		TutorialSystem.Instance.ShowSmallMessage($"Click on any of the items to place a unit.");
		TutorialSystem.Instance.LockAllButtons(null, false);
		// This step advances only through onPlaceUnitItemClicked. The listener removes itself, so
		// a later placement click cannot advance the tutorial again.
		CustomBattleEditor.Instance.onPlaceUnitItemClicked.AddListener(C8ResultListener);
	}

	private void C8ResultListener() {
		// StartNext runs before the removal; C9 subscribes to a different event, so this order
		// does not fire twice.
		StartNext();
		CustomBattleEditor.Instance.onPlaceUnitItemClicked.RemoveListener(C8ResultListener);
	}

	private void C9() {
		TutorialSystem.Instance.ShowSmallMessage($"The unit will be placed at your cursors position on the terrain or on buildings. You can use \"Q\", \"E\" or the mouse scroll wheel to rotate units.");
		TutorialSystem.Instance.LockAllButtons(null, false);
		CustomBattleEditor.Instance.onUnitPlaced.AddListener(C9ResultListener);
	}

	private void C9ResultListener() {
		StartNext();
		CustomBattleEditor.Instance.onUnitPlaced.RemoveListener(C9ResultListener);
	}

	private void C10() {
		TutorialSystem.Instance.ShowSmallMessage($"You can select units by clicking on them or dragging a rectangle over them while holding the left mouse button. Continue by selecting the placed unit");
		TutorialSystem.Instance.LockAllButtons(null, false);
		CustomBattleEditor.Instance.onUnitSelected.AddListener(C10ResultListener);
	}

	private void C10ResultListener() {
		StartNext();
		CustomBattleEditor.Instance.onUnitSelected.RemoveListener(C10ResultListener);
	}

	private void C11() {
		this.SuperInvoke(() => {
			TutorialSystem.Instance.ShowRectangularMarker(CustomBattleEditor.Instance.unitBehaviourPanel.GetComponent<RectTransform>());
		}, 0.5f);

		TutorialSystem.Instance.ShowSmallMessage($"Depending on the selected units, there are different panels available to edit some settings of the units.");
		TutorialSystem.Instance.LockScreen = true;
		TutorialSystem.Instance.ShowContinueButton();
	}

	private void C12() {
		// Four controls are marked together through the array form of ShowRectangularMarker.
		RectTransform[] markers = { CustomBattleEditor.Instance.swapFactionButton.GetComponent<RectTransform>(), CustomBattleEditor.Instance.rotate45Button.GetComponent<RectTransform>(), CustomBattleEditor.Instance.rotate90Button.GetComponent<RectTransform>(), CustomBattleEditor.Instance.deleteUnitsButton.GetComponent<RectTransform>() };
		TutorialSystem.Instance.ShowRectangularMarker(markers);
		TutorialSystem.Instance.ShowSmallMessage($"You can use the marked button to change the color, rotate or delete selected units");
		TutorialSystem.Instance.LockScreen = true;
		TutorialSystem.Instance.ShowContinueButton();
	}

	private void C13() {
		TutorialSystem.Instance.ShowRectangularMarker(CustomBattleEditor.Instance.playButton.GetComponent<RectTransform>());
		TutorialSystem.Instance.ShowSmallMessage($"The marked button will start your battle. Press it to learn about the gameplay mechanics.");
		TutorialSystem.Instance.LockAllButtons(CustomBattleEditor.Instance.playButton);

		TutorialSystem.Instance.ExitPoint = true;
	}

	private void C14() {
		// Setup custom battle
		CurrentCustomBattleData.data = CustomBattleEditor.GetBattleFromFile(Resources.Load<TextAsset>("TutorialLevels/Tutorial1"));
		CurrentCustomBattleData.tutorialIndex = 0;

		// Start the custom battle
		SceneManager.LoadScene("CustomBattleRuntime");
	}
}
