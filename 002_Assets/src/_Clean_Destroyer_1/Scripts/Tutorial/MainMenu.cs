using UnityEngine;

// The main menu scene's script: other menu pieces reach its panels through MainMenu.Instance.
public class MainMenu : MonoBehaviour
{
    public static MainMenu Instance { get; private set; }

    public GameObject settingsPanel;

    public CustomUnitWorkshopLoader customUnitWorkshopLoader;
    public CustomPrefabWorkshopLoader customPrefabWorkshopLoader;

    private void Awake()
    {
        Instance = this;
    }

    // Loads the subscribed workshop items in the background; the prefab loader reads the ids the unit loader gets
    private void Start()
    {
        customUnitWorkshopLoader.Init();
        customPrefabWorkshopLoader.Init();
    }
}
