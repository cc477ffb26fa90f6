/*
 * On click, copies an invite string to the system clipboard. A confirmation is shown only if a
 * MessageSystem instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscordButton : MonoBehaviour
{
    private void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() =>
        {
            GUIUtility.systemCopyBuffer = "discord.gg/invite/example-studio";

            if(MessageSystem.Instance != null)
                MessageSystem.Instance.ShowMessage("Copied discord invite url to clipboard", 3);
        });
    }
}
