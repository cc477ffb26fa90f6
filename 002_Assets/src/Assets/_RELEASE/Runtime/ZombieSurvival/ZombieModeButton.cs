/*
 * Hooks the required Button in Awake so each click flies out every listed other flyout first and
 * then flies in the zombie survival panel.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Steamworks;

[RequireComponent(typeof(Button))]
public class ZombieModeButton : MonoBehaviour
{
    public UI_Flyout panel;

    public UI_Flyout[] otherFlyouts;

    private void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => {

            // hide other flyouts
            for (int i = 0; i < otherFlyouts.Length; i++)
            {
                otherFlyouts[i].FlyOut();
            }
            // show zombie survival flyout
            panel.FlyIn();
        });
    }
    
}
