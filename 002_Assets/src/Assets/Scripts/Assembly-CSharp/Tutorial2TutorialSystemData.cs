/*
 * Runs the flight tutorial as steps C1 to C13, driven the same way as the first chapter. StartNext
 * bumps the index and invokes the matching step by name, continue clicks advance the message
 * steps, and Update polls steps 2, 8 and 11. The war plane is frozen while messages are shown:
 * kinematic, discrete collisions, engine audio off. It is unfrozen for the marker flight in step 8
 * and the bombing run in step 11. Update also records the starting red unit count that step 11
 * compares against. Death or running out of bombs sets restart, so the next advance reloads the
 * runtime scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Tutorial2TutorialSystemData : TutorialSystemData {
    private int index;

    private List<GameObject> tutorialTargetMarker = new List<GameObject>();

    private CharacterMovementController cmc;

    /// <summary>
    /// Red unit count captured after the unit manager has completed an iteration. A value of 0
    /// means it has not been captured yet.
    /// </summary>
    private int startAmount;

    private bool restart;

    private int c2ListenerAmount;

    /// <summary>
    /// Seconds allowed, after the last bomb job ends, before step 11 counts as failed.
    /// </summary>
    private float c11ListenerTimer = 10f;

    protected override void OnAwake() {
        cmc = CharacterMovementController.Instance;
        cmc.GetComponent<HealthComponent>().onKill += delegate
        {
            TutorialSystem.Instance.Reset();
            TutorialSystem.Instance.ShowSmallMessage("Looks like your character died... That's no problem. Just try it again.");
            TutorialSystem.Instance.ShowContinueButton();
            TutorialSystem.Instance.LockScreen = true;
            TutorialSystem.Instance.ExitPoint = true;
            restart = true;
        };
    }

    public override void StartTutorial() {
        // Freezes the plane before step 1: kinematic, so physics leaves it in place, with engine
        // audio silenced.
        Rigidbody rigidbody18 = cmc.CurrentWarPlane.GetComponent<Rigidbody>();
        rigidbody18.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rigidbody18.isKinematic = true;
        cmc.CurrentWarPlane.planeAudioSource.enabled = false;
        StartNext();
    }

    public override void ContinueButtonClicked() {
        StartNext();
    }

    private void Update() {
        // If the red count is still 0 when first read, the check repeats on later frames.
        if(startAmount == 0 && UnitManagerV2.Instance.SuccessfulIterations > 0) {
            startAmount = UnitManagerV2.Instance.RedAmount; 
        }
        if (index == 2) {
            C2Listener();
        }
        if (index == 8) {
            C8Listener();
        }
        if (index == 11) {
            C11Listener();
        }
    }

    private void StartNext() {
        if (restart) {
            SceneManager.LoadScene("CustomBattleRuntime");
        }
        TutorialSystem.Instance.Reset();
        index++;
        Invoke("C" + index, 0f);
    }

    private void C1() {        
        TutorialSystem.Instance.ShowSmallMessage("Welcome to your first flight lesson.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C2() {
        TutorialSystem.Instance.ShowSmallMessage($"You can change the view by pressing {InputControls.Current.changeViewKey.code}. Change your view twice to continue.");
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C2Listener() {
        // Counts key presses directly rather than listening for a camera event. A press counts
        // only on the frame the key goes down, so two separate presses are needed.
        if (Input.GetKeyDown(InputControls.Current.changeViewKey.code)) {
            c2ListenerAmount++;
        }
        if (c2ListenerAmount >= 2) {
            StartNext();
        }
    }

    private void C3() {
        TutorialSystem.Instance.ShowSmallMessage("To increase the speed hold W, to lower the speed hold S.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C4() {
        TutorialSystem.Instance.ShowSmallMessage("Holding A or D will make the plane fly slightly to the left or right.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C5() {
        TutorialSystem.Instance.ShowSmallMessage("Moving the mouse down will make the plane fly up and moving the mouse up will make the plane fly down.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C6() {
        TutorialSystem.Instance.ShowSmallMessage("Pressing Q/E or moving the mouse to the right/left will rotate the plane to the right or left.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C7() {
        // Spawns five markers at random points, with x and z between -50 and 350 and height
        // between 50 and 75. C8Listener waits until all of them are gone.
        for (var i = 0; i < 5; i++) {
            GameObject targetMarker = Object.Instantiate(Resources.Load<GameObject>("Prefabs/PlaneTargetTutorialMarker"));
            targetMarker.transform.position = new Vector3(Random.Range(-50f, 350f), Random.Range(50f, 75f), Random.Range(-50f, 350f));
            tutorialTargetMarker.Add(targetMarker);
        }

        TutorialSystem.Instance.ShowSmallMessage("Learn to fly by hitting all the red marked areas in the sky.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C8() {
        Rigidbody rigidbody17 = cmc.CurrentWarPlane.GetComponent<Rigidbody>();
        // Hands the plane back to physics and starts it in flight with QuickStart. Vehicle attacks
        // stay locked during the marker run.
        rigidbody17.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rigidbody17.isKinematic = false;
        cmc.CurrentWarPlane.planeAudioSource.enabled = true;
        cmc.CurrentWarPlane.wpController.QuickStart();
        TutorialSystem.Instance.LockVehicleAttack = true;
    }

    private void C8Listener() {
        // A marker counts as hit once its GameObject is destroyed, which Unity's overloaded ==
        // reports as null. Any remaining marker returns early.
        for(var i = 0; i < tutorialTargetMarker.Count; i++) {
            if(tutorialTargetMarker[i] != null) {
                return;
            }
        }
        StartNext();
    }

    private void C9() {
        // Freezes the plane again for the weapon explanation.
        Rigidbody rigidbody16 = cmc.CurrentWarPlane.GetComponent<Rigidbody>();
        rigidbody16.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rigidbody16.isKinematic = true;
        cmc.CurrentWarPlane.planeAudioSource.enabled = false;

        TutorialSystem.Instance.ShowSmallMessage($"You can use the machine guns by holding {InputControls.Current.attackKey.code} and drop bombs by pressing {InputControls.Current.throwKey.code}");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C10() {
        TutorialSystem.Instance.ShowSmallMessage("Use your 18 bombs to destroy at least 80% of the village to finish this tutorial!");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }

    private void C11() {
        // Unfreezes the plane for the bombing run. C11Listener checks the outcome each frame.
        Rigidbody rigidbody15 = cmc.CurrentWarPlane.GetComponent<Rigidbody>();
        rigidbody15.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rigidbody15.isKinematic = false;
        cmc.CurrentWarPlane.planeAudioSource.enabled = true;
    }

    private void C11Listener() {
        // Success means at least 80% destroyed. For example, 50 starting red units with 10 left
        // gives 0.2, which advances to C12. If startAmount is still 0, the float division gives
        // Infinity or NaN, and neither passes.
        if((float)UnitManagerV2.Instance.RedAmount / (float)startAmount <= 0.2f) {
            StartNext();
        }
        // Once no bomb drop jobs remain, the timer counts down from 10 seconds. When it drops
        // below zero, the plane is frozen, the fail message is shown, and restart makes the next
        // continue click reload the scene.
        if(cmc.CurrentWarPlane.bombDropJobs.Count <= 0) {
            c11ListenerTimer -= Time.deltaTime;
            if(c11ListenerTimer < 0.0f) {
                Rigidbody rigidbody14 = cmc.CurrentWarPlane.GetComponent<Rigidbody>();
                rigidbody14.collisionDetectionMode = CollisionDetectionMode.Discrete;
                rigidbody14.isKinematic = true;
                cmc.CurrentWarPlane.planeAudioSource.enabled = false;

                TutorialSystem.Instance.Reset();
                TutorialSystem.Instance.ShowSmallMessage($"Looks like you don't have any bombs left. Just try it again.");
                TutorialSystem.Instance.ShowContinueButton();
                TutorialSystem.Instance.LockScreen = true;
                restart = true;
            }
        }
    }

    private void C12() {
        // Freezes the plane for the closing message.
        Rigidbody rigidbody12 = cmc.CurrentWarPlane.GetComponent<Rigidbody>();
        rigidbody12.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rigidbody12.isKinematic = true;
        cmc.CurrentWarPlane.planeAudioSource.enabled = false;

        TutorialSystem.Instance.ShowSmallMessage("Good job! The next chapter is about helicopters.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;

        TutorialSystem.Instance.ExitPoint = true;
    }

    private void C13() {
        // Loads the third chapter's battle data with tutorial index 2, then reloads the runtime
        // scene to start it.
        CurrentCustomBattleData.data = CustomBattleEditor.GetBattleFromFile(Resources.Load<TextAsset>("TutorialLevels/Tutorial3"));
        CurrentCustomBattleData.tutorialIndex = 2;
        SceneManager.LoadScene("CustomBattleRuntime");
    }
    }
