/*
 * Drives the first tutorial chapter as a numbered chain of steps, C1 to C11, for one character.
 * StartNext advances a counter and invokes the step method by name. A step either shows a message
 * with a continue button, whose click calls StartNext again, or waits for a condition before
 * advancing. It waits through an event listener or through polling in Update. OnAwake has to run
 * first because it caches the nearest pickups and enemy that later steps check. A player death at
 * any point sets the restart flag, so the next advance reloads the runtime scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Tutorial1TutorialSystemData : TutorialSystemData {
	/// <summary>
	/// Number of the current step. It is 0 before the first StartNext, so the first invoke runs C1.
	/// </summary>
	private int index;

	private ModernWeapon weaponToPickUp;

	private Grenade grenadeToPickUp;

	private HealthComponent firstUnitHc;

	private CharacterMovementController cmc;

	private bool restart;

	private int c2Amount;

	protected override void OnAwake() {
		cmc = CharacterMovementController.Instance;
		Vector3 cp = cmc.transform.position;
		var weapons = Object.FindObjectsOfType<ModernWeapon>();
		// The objects nearest the character's starting position become the tutorial targets. Each
		// array needs at least one element, or indexing the first one throws.
		weapons = weapons.OrderBy((n) => Vector3.Distance(cp, n.transform.position)).ToArray();
		weaponToPickUp = weapons[0];
		var grenades = Object.FindObjectsOfType<Grenade>();
		grenades = grenades.OrderBy((n) => Vector3.Distance(cp, n.transform.position)).ToArray();
		grenadeToPickUp = grenades[0];
		var unitHc = Object.FindObjectsOfType<AI>();
		unitHc = unitHc.OrderBy((n) => Vector3.Distance(cp, n.transform.position)).ToArray();
		firstUnitHc = unitHc[0].GetComponent<HealthComponent>();
		// Death only sets restart here, so the next continue click, routed through StartNext,
		// reloads the scene.
		cmc.GetComponent<HealthComponent>().onKill += delegate
		{
			TutorialSystem.Instance.Reset();
			TutorialSystem.Instance.ShowSmallMessage("Looks like your character died... That's no problem. Just try it again.");
			TutorialSystem.Instance.ShowContinueButton();
			TutorialSystem.Instance.LockScreen = true;
			restart = true;
		};
	}

	public override void StartTutorial() {
		StartNext();
	}

	public override void ContinueButtonClicked() {
		StartNext();
	}

	private void StartNext() {
		if (restart) {
			SceneManager.LoadScene("CustomBattleRuntime");
		}
		TutorialSystem.Instance.Reset();
		index++;
		// Invoke looks the step up by name with no delay, so each step method must be named C plus
		// its number. Update's polling is keyed to the same index.
		Invoke("C" + index, 0f);
	}

	/// <summary>
	/// Steps 7 and 10 have no event to listen for, so their conditions are polled each frame while
	/// the index stays on them.
	/// </summary>
	private void Update() {
		if (index == 7) {
			C7Listener();
		}
		if (index == 10) {
			C10Listener();
		}
	}

	private void C1() {
		TutorialSystem.Instance.ShowSmallMessage("This level will teach you the basic character controls.");
		TutorialSystem.Instance.ShowContinueButton();
		TutorialSystem.Instance.UnlockCursor = true;
	}

	private void C2() {
		TutorialSystem.Instance.ShowSmallMessage("You can change the view by pressing \"" + InputControls.Current.changeViewKey.code + "\". Change the view twice to continue.");
		TutorialSystem.Instance.LockMovement = true;
		CameraTarget.Instance.onViewChanged.AddListener(C2Listener);
	}

	private void C2Listener() {
		c2Amount++;
		// Two view changes are needed. The listener is removed before advancing so later view
		// changes no longer affect the count.
		if (c2Amount >= 2) {
			CameraTarget.Instance.onViewChanged.RemoveListener(C2Listener);
			StartNext();
		}
	}

	private void C3() {
		TutorialSystem.Instance.ShowSmallMessage($"You can move the character with W, A, S, D and rotate it by moving the mouse. To sprint, press {InputControls.Current.sprintKey.code}.");
		TutorialSystem.Instance.ShowContinueButton();
		TutorialSystem.Instance.UnlockCursor = true;
	}

	private void C4() {
		TutorialSystem.Instance.ShowSmallMessage($"There are 4 different melee attacks available. You can start them by pressing: {InputControls.Current.attackKey.code}, {InputControls.Current.secondaryAttackKey.code} + {InputControls.Current.attackKey.code}, Scrollwheel up, Scrollwheel down.");
		TutorialSystem.Instance.ShowContinueButton();
		TutorialSystem.Instance.UnlockCursor = true;
	}

	private void C5() {
		TutorialSystem.Instance.ShowSmallMessage("To continue kill the unit in front of you.");
		firstUnitHc.onKill += C5Listener;
	}

	private void C5Listener() {
		StartNext();
		firstUnitHc.onKill -= C5Listener;
	}

	private void C6() {
		TutorialSystem.Instance.ShowSmallMessage("Your character can pick up 2 weapons, 1 shield and a grenade or healthpack.");
		TutorialSystem.Instance.ShowContinueButton();
		TutorialSystem.Instance.UnlockCursor = true;
	}

	private void C7() {
		TutorialSystem.Instance.ShowSmallMessage($"To continue, walk to the water tower to your left and pick up the weapon and the grenade by pressing {InputControls.Current.interactKey.code}.");
	}

	private void C7Listener() {
		// Pickup is judged by the weapon and the grenade both having gained a parent transform.
		// This is checked each frame from Update.
		if (weaponToPickUp.transform.parent != null && grenadeToPickUp.transform.parent != null) {
			StartNext();
		}
	}

	private void C8() {
		TutorialSystem.Instance.ShowSmallMessage($"You can change your weapon by pressing {InputControls.Current.weapon1Key.code}/{InputControls.Current.weapon2Key.code}. Press {InputControls.Current.equipmentKey.code} to throw a grenade.");
		TutorialSystem.Instance.ShowContinueButton();
		TutorialSystem.Instance.UnlockCursor = true;
	}

	private void C9() {
		TutorialSystem.Instance.ShowSmallMessage($"You can hold {InputControls.Current.aimKey.code} to aim with ranged weapons. To reload your weapon, press {InputControls.Current.reloadKey.code}.");
		TutorialSystem.Instance.ShowContinueButton();
		TutorialSystem.Instance.UnlockCursor = true;
	}

	private void C10() {
		TutorialSystem.Instance.ShowSmallMessage("To finish this chapter of the tutorial follow the road and kill all red units with your equipment.");
	}

	private void C10Listener() {
		// The index stays at 10 once no red units remain, so these calls repeat each frame until
		// the continue click moves on to C11.
		if (UnitManagerV2.Instance.RedAmount <= 0) {
			TutorialSystem.Instance.ShowSmallMessage("Good job! You learned the basic character controls. The next chapter is about flying air planes!");
			TutorialSystem.Instance.ShowContinueButton();
			TutorialSystem.Instance.LockScreen = true;
			TutorialSystem.Instance.ExitPoint = true;
		} 
	}

	private void C11() {
		// Loads the second chapter's battle data and sets the tutorial index to 1 before reloading
		// the runtime scene.
		CurrentCustomBattleData.data = CustomBattleEditor.GetBattleFromFile(Resources.Load<TextAsset>("TutorialLevels/Tutorial2"));
		CurrentCustomBattleData.tutorialIndex = 1;
		SceneManager.LoadScene("CustomBattleRuntime");
	}
}
