/*
 * Spinning loading overlay. Awake hides the panel and its background. Show activates both and sets
 * the message, and Hide turns them off again.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadWatchPanel : MonoBehaviour
{
    public CanvasGroup background;
    public Image loadingImage;
    public Text loadingText;

    private void Awake()
    {
        background.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // 180 degrees per second about z, so one full turn takes two seconds. It runs only while
        // the panel is active.
        loadingImage.rectTransform.Rotate(new Vector3(0, 0, 1) * 180 * Time.deltaTime);
    }

    public void Show(string text = "")
    {
        gameObject.SetActive(true);
        background.gameObject.SetActive(true);

        loadingText.text = text;
    }

    public void Hide()
    {
        background.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
}
