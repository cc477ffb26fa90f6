/*
 * Drives the helicopter tutorial as a chain of numbered steps, C1 to C13, on top of the shared
 * TutorialSystem overlay. StartNext clears the overlay, increases index and invokes the method
 * named "C" plus index. Most steps show a message with a continue button, and TutorialSystem sends
 * that click back here through ContinueButtonClicked. Steps 2, 8 and 11 show no button; instead,
 * listeners that Update polls every frame advance them. Player control and the gunner are switched
 * off while messages are up and switched on for the flying and attack steps.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class Tutorial3TutorialSystemData : TutorialSystemData
{
    /// <summary>
    /// Number of the step last started. It is 0 before StartTutorial, so the first StartNext runs
    /// C1.
    /// </summary>
    int index = 0;
    List<GameObject> tutorialTargetMarker = new List<GameObject>();
    CharacterMovementController cmc;
    /// <summary>
    /// Set once the player dies, so that the next StartNext reloads the battle scene.
    /// </summary>
    bool restart = false;

    protected override void OnAwake()
    {
        cmc = CharacterMovementController.Instance;
        // On death the tutorial halts with a message, a continue button and an exit button, and
        // the restart flag turns the next continue click into a scene reload.
        cmc.GetComponent<HealthComponent>().onKill += () =>
        {
            TutorialSystem.Instance.Reset();
            TutorialSystem.Instance.ShowSmallMessage("Looks like your character died... That's no problem. Just try it again.");
            TutorialSystem.Instance.ShowContinueButton();
            TutorialSystem.Instance.LockScreen = true;
            TutorialSystem.Instance.ExitPoint = true;
            restart = true;
        };
    }

    public override void StartTutorial()
    {
        // Stops the player from flying and the gunner from firing while the intro messages are
        // shown; C8 and C11 switch them back on.
        cmc.CurrentHelicopter.GetComponent<PlayerHelicopterController>().enabled = false;
        cmc.CurrentHelicopter.deactivateGunner = true;
        StartNext();
    }

    public override void ContinueButtonClicked()
    {
        StartNext();
    }

    void StartNext()
    {
        if (restart)
        {
            // The reload fires TutorialSystem's scene-change handler, which resets the overlay and
            // calls StartTutorial on the TutorialSystemData in the new scene. Unity finishes the
            // load later, so the lines below still run on this instance first.
            SceneManager.LoadScene("CustomBattleRuntime");
        }
        TutorialSystem.Instance.Reset();
        index++;
        // Steps are looked up by name, so every step must keep the name "C" plus its number; for
        // example, index 7 calls C7.
        Invoke("C" + index, 0);
    }

    /// <summary>
    /// Only the steps without a continue button are polled. Each listener calls StartNext once its
    /// condition holds, which moves index past its value and ends the polling.
    /// </summary>
    void Update()
    {
        if(index == 2)
        {
            C2Listener();
        }
        if(index == 8)
        {
            C8Listener();
        }
        if(index == 11)
        {
            C11Listener();
        }
    }
    void C1()
    {
        TutorialSystem.Instance.ShowSmallMessage("Flying helicopters is way easier than planes!");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C2()
    {
        TutorialSystem.Instance.ShowSmallMessage("You can change the view by pressing " + InputControls.Current.changeViewKey.code + ". Change your view twice to continue.");
        TutorialSystem.Instance.LockScreen = true;
    }
    /// <summary>
    /// Counts change-view presses across frames; the second press finishes step 2.
    /// </summary>
    int c2ListenerAmount = 0;
    void C2Listener()
    {
        if (Input.GetKeyDown(InputControls.Current.changeViewKey.code))
        {
            c2ListenerAmount++;
        }
        if (c2ListenerAmount >= 2)
        {
            StartNext();
        }
    }
    void C3()
    {
        TutorialSystem.Instance.ShowSmallMessage("A helicopter will stay at it's position without any input.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C4()
    {
        TutorialSystem.Instance.ShowSmallMessage("Pressing Left Shift will make the helicopter fly up, pressing Left Control will make it drop height.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C5()
    {
        TutorialSystem.Instance.ShowSmallMessage("Pressing W or S will make the helicopter fly forward/backward.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C6()
    {
        TutorialSystem.Instance.ShowSmallMessage("Pressing A or D will make the helicopter turn left/right.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C7()
    {
        for (int i = 0; i < 5; i++)
        {
            GameObject g = Instantiate(Resources.Load<GameObject>("Prefabs/PlaneTargetTutorialMarker"));
            // x and z fall between -50 and 350 and height between 50 and 75, so the five markers
            // spread over a 400 by 400 area in the air.
            g.transform.position = new Vector3(Random.Range(-50f * 1, 50f * 7), Random.Range(50 * 1, 50 * 1.5f), Random.Range(-50f * 1, 50f * 7));
            tutorialTargetMarker.Add(g);
        }
        TutorialSystem.Instance.ShowSmallMessage("Learn to fly by hitting all the red marked areas in the sky.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C8()
    {
        cmc.CurrentHelicopter.GetComponent<PlayerHelicopterController>().enabled = true;
        TutorialSystem.Instance.LockVehicleAttack = true;
    }
    void C8Listener()
    {
        // A destroyed marker compares equal to null under Unity's overloaded equality, so this
        // step waits until every marker in the list has been destroyed.
        for (int i = 0; i < tutorialTargetMarker.Count; i++)
        {
            if(tutorialTargetMarker[i] != null)
            {
                return;
            }
        }
        StartNext();
    }
    void C9()
    {
        cmc.CurrentHelicopter.GetComponent<PlayerHelicopterController>().enabled = false;
        TutorialSystem.Instance.ShowSmallMessage("Helicopters have a separate unit which controls the machine gun. You can fire rockets by pressing/holding " + InputControls.Current.throwKey.code + ".");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C10()
    {
        TutorialSystem.Instance.ShowSmallMessage("Use your rockets to destroy the village to finish this tutorial. You gunner will do the rest.");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C11()
    {
        cmc.CurrentHelicopter.GetComponent<PlayerHelicopterController>().enabled = true;
        cmc.CurrentHelicopter.deactivateGunner = false;
    }
    void C11Listener()
    {
        // Moves on to the closing message once the unit manager reports no red units left.
        if(UnitManagerV2.Instance.RedAmount <= 0)
        {
            StartNext();
        }
    }
    void C12()
    {
        cmc.CurrentHelicopter.GetComponent<PlayerHelicopterController>().enabled = false;
        cmc.CurrentHelicopter.deactivateGunner = true;

        TutorialSystem.Instance.ShowSmallMessage("Good job! You finished the tutorial!");
        TutorialSystem.Instance.ShowContinueButton();
        TutorialSystem.Instance.UnlockCursor = true;
        TutorialSystem.Instance.LockScreen = true;
    }
    void C13()
    {
        // The tutorial overlay survives scene loads, so it is destroyed here before the main menu
        // loads.
        Destroy(TutorialSystem.Instance.gameObject);
        SceneManager.LoadScene("MainMenu");
    }
}
