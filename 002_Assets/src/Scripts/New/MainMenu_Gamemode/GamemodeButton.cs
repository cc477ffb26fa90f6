/*
 * Opens one game mode panel when clicked. It first deactivates every GamemodePanel that
 * FindObjectsOfType finds, which covers only active ones by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamemodeButton : MonoBehaviour
{
    public GamemodePanel panel;

    private void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            var openPanels = GameObject.FindObjectsOfType<GamemodePanel>();
            for (int i = 0; i < openPanels.Length; i++)
            {
                openPanels[i].gameObject.SetActive(false);
            }

            // Runs after the loop, so the assigned panel ends up active even if the loop just
            // closed it.
            panel.gameObject.SetActive(true);
        });
    }
}
