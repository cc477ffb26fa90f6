using UnityEngine;
using UnityEngine.UI;

// Shows one on-screen message at a time for a while; the text stays in messageText after it hides.
public class MessageSystem : MonoBehaviour
{
    public static MessageSystem Instance { get; private set; }

    public GameObject messagePanel;
    public Text messageText;

    private float timer;

    private void Awake()
    {
        Instance = this;
        messagePanel.SetActive(false);
    }

    private void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.unscaledDeltaTime;
            if (timer <= 0f)
                Hide();
        }
    }

    public void ShowMessage(string message, float duration = 3f)
    {
        messageText.text = message;
        timer = duration;
        messagePanel.SetActive(true);
    }

    // Changes the text of the message shown, keeping its time
    public void UpdateMessage(string message)
    {
        messageText.text = message;
    }

    public void Hide()
    {
        timer = 0f;
        messagePanel.SetActive(false);
    }
}
