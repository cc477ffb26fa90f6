using UnityEngine;

// The main menu scene's script: other menu pieces reach its panels through MainMenu.Instance.
public class MainMenu : MonoBehaviour
{
    public static MainMenu Instance { get; private set; }

    public GameObject settingsPanel;

    private void Awake()
    {
        Instance = this;
    }
}
