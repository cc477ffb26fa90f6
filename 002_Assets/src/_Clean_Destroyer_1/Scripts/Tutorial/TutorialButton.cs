/*
 * Wires a UI button to the tutorials. It first makes sure a TutorialSystem exists, then, by
 * chapter, either opens the battle editor or loads one of three tutorial levels into the shared
 * battle data and switches to the battle runtime scene. The scene switch starts the tutorial,
 * because TutorialSystem reacts to scene changes by finding and starting the scene's
 * TutorialSystemData.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class TutorialButton : MonoBehaviour
{
    /// <summary>
    /// With -1 a click only creates the tutorial system; 0 opens the editor and 1 to 3 load
    /// tutorial levels.
    /// </summary>
    public int chapter = -1;
    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (TutorialSystem.Instance == null)
            {
                MainMenu.Instance.settingsPanel.SetActive(false);
                // Unity runs the prefab's Awake during Instantiate, so TutorialSystem.Instance is
                // already set when the switch below uses it.
                Instantiate(Resources.Load<GameObject>("Prefabs/TutorialSystem"));
            }
            if (chapter != -1)
            {
                switch (chapter)
                {
                    case 0:
                        SceneManager.LoadScene("CustomBattleEditor");
                        break;
                    case 1:
                        TutorialSystem.Instance.Reset();
                        CustomBattleData data1 = CustomBattleEditor.GetBattleFromFile(Resources.Load<TextAsset>("TutorialLevels/Tutorial1"));
                        data1.UpdateForVersion();
                        CurrentCustomBattleData.data = data1;
                        // tutorialIndex is the chapter minus one: chapter 1 stores 0 and chapter 3
                        // stores 2.
                        CurrentCustomBattleData.tutorialIndex = 0;
                        SceneManager.LoadScene("CustomBattleRuntime");
                        break;
                    case 2:
                        TutorialSystem.Instance.Reset();
                        CustomBattleData data2 = CustomBattleEditor.GetBattleFromFile(Resources.Load<TextAsset>("TutorialLevels/Tutorial2"));
                        data2.UpdateForVersion();
                        CurrentCustomBattleData.data = data2;
                        CurrentCustomBattleData.tutorialIndex = 1;
                        SceneManager.LoadScene("CustomBattleRuntime");
                        break;
                    case 3:
                        TutorialSystem.Instance.Reset();
                        CustomBattleData data3 = CustomBattleEditor.GetBattleFromFile(Resources.Load<TextAsset>("TutorialLevels/Tutorial3"));
                        data3.UpdateForVersion();
                        CurrentCustomBattleData.data = data3;
                        CurrentCustomBattleData.tutorialIndex = 2;
                        SceneManager.LoadScene("CustomBattleRuntime");
                        break;
                    default:
                        print("Missing switch label");
                        break;
                }
            }
        });
    }
}
