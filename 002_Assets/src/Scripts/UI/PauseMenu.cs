using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The in-game pause menu, kept across scenes: Escape opens and closes it where GameManager allows it, time stands
// still while it is open, and each scene fills it with its buttons through Init.
public class PauseMenu : MonoBehaviour
{
    public static PauseMenu Instance { get; private set; }

    public GameObject panel;
    public Button buttonPrefab;
    public Transform buttonParent;

    [NonSerialized] public bool isActive;
    public event Action<bool> onChanged;

    private List<Button> buttons = new List<Button>();
    private float lastTimeScale = 1f;

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        panel.SetActive(false);
        buttonPrefab.gameObject.SetActive(false);
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            isActive = false;
            panel.SetActive(false);
            onChanged = null;
            Init(new Tuple<string, Action>[0]);
        };
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && (isActive || GameManager.AllowPauseMenu))
            ShowHide();
    }

    public void Init(Tuple<string, Action>[] data)
    {
        for (int i = 0; i < buttons.Count; i++)
            Destroy(buttons[i].gameObject);
        buttons.Clear();

        for (int i = 0; i < data.Length; i++)
        {
            Action action = data[i].item2;
            Button button = Instantiate(buttonPrefab, buttonParent);
            button.gameObject.SetActive(true);
            button.GetComponentInChildren<Text>(true).text = data[i].item1;
            // The entry's action runs first, then the menu closes if it is still open
            button.onClick.AddListener(() =>
            {
                action();
                if (isActive)
                    ShowHide();
            });
            buttons.Add(button);
        }
    }

    public void ShowHide()
    {
        isActive = !isActive;
        panel.SetActive(isActive);
        if (isActive)
            lastTimeScale = Time.timeScale;
        float scale = isActive ? 0f : lastTimeScale;
        if (TimeController.Instance != null)
            TimeController.Instance.SetTimeScale(scale);
        else
            Time.timeScale = scale;
        if (onChanged != null)
            onChanged(isActive);
    }
}
