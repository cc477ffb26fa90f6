/*
 * Drives the startup loading screen. It places one marker per entry of GameManager.loadingSteps
 * along a progress bar, steps the GameManager's Init enumerator one item per frame, then loads the
 * MainMenu scene asynchronously. Awake starts the total-time stopwatch and creates the Steam
 * instance, Start builds the markers, and the first Update starts PrepareSceneStart a single time.
 * The bar is split into loadingSteps.Length + 1 equal segments, and the last segment tracks the
 * scene load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;

public class LoadingScene : MonoBehaviour
{
    private float loadingCooldown = 1;

    public Canvas loadCanvas;
    public Image loadingProgress;

    [Header("New")]
    public Image loadingProgressbar;
    public GameObject markerPrefab;


    List<(Image, Text)> markers = new List<(Image, Text)>();

    Stopwatch loadingStopWatch = new Stopwatch();

    /// <summary>
    /// Guards Update so that the coroutine starts on the first frame only.
    /// </summary>
    bool loaded = false;

    private void Awake()
    {
        loadingStopWatch.Start();
        GameManager.CreateSteamInstance();
    }

    private void Start()
    {
        loadCanvas.gameObject.SetActive(true);
        markerPrefab.gameObject.SetActive(false);

        // Calculate distance for each marker
        float width = loadingProgressbar.GetComponent<RectTransform>().rect.width / (GameManager.loadingSteps.Length + 1);

        // Markers sit at multiples of one segment width. A 600-unit bar with 5 steps gives a width
        // of 100 and markers at 100 through 500, which leaves the last segment for the scene load.
        for (int i = 0; i < GameManager.loadingSteps.Length; i++)
        {
            GameObject marker = Instantiate(markerPrefab, markerPrefab.transform.parent);
            marker.GetComponent<RectTransform>().anchoredPosition = new Vector2(width * (i + 1), 0);

            // Markers are stored as (Image, Text) pairs in step order, so index i belongs to
            // loadingSteps[i].
            markers.Add((marker.GetComponent<Image>(), marker.GetComponentInChildren<Text>()));

            // Set text
            markers[i].Item2.text = GameManager.loadingSteps[i];

            // Set color
            markers[i].Item1.color = new Color(1, 1, 1, .5f * .7843137f);
            // Pending markers get half the alpha that PrepareSceneStart gives completed ones.
            markers[i].Item2.color = new Color(1, 1, 1, .5f * .7843137f);

            marker.SetActive(true);
        }
    }

    private void Update()
    {
        if (loadingCooldown > 0)
            loadingCooldown -= Time.deltaTime;

        if (!loaded)
        {
            StartCoroutine(PrepareSceneStart());

            loaded = true;
        }
    }

    IEnumerator PrepareSceneStart()
    {
        Stopwatch stepStopWatch = new Stopwatch();
        stepStopWatch.Start();

        // Wait for the very first frame to render
        yield return null;
        stepStopWatch.Restart();

        GameObject gameManager = new GameObject("GameManager");
        GameManager gm = gameManager.AddComponent<GameManager>();
        // Init is driven by hand. Each MoveNext runs one chunk of GameManager setup, and the
        // coroutine waits a frame between chunks so the screen keeps redrawing.
        var gmWarmup = gm.Init();

        while (gmWarmup.MoveNext())
        {
            // Each item must be a boxed (float, string, int, float) tuple, or this cast throws;
            // only Item3, the step index, is used. With 5 steps and Item3 = 2, the bar fills to
            // 3/6 = 0.5 and marker 1 is lit.
            var output = ((float, string, int, float))gmWarmup.Current;

            // Update progress bar
            loadingProgressbar.fillAmount = (output.Item3 + 1) / (float)(GameManager.loadingSteps.Length + 1);

            // Update markers
            if (output.Item3 - 1 >= 0 && output.Item3 - 1 < markers.Count)
            {
                markers[output.Item3 - 1].Item1.color = new Color(1, 1, 1, .7843137f);
                markers[output.Item3 - 1].Item2.color = new Color(1, 1, 1, .7843137f);
            }

            // Restart stopwatch and wait for next frame
            stepStopWatch.Restart();
            yield return null;
        }

        yield return null;
        // Update markers
        #region Update markers
        markers[GameManager.loadingSteps.Length - 1].Item1.color = new Color(1, 1, 1, .7843137f);
        // The loop lights only marker Item3 - 1, so the last marker is lit here; this indexing
        // needs at least one loading step.
        markers[GameManager.loadingSteps.Length - 1].Item2.color = new Color(1, 1, 1, .7843137f);
        #endregion

        // Get scene loading process
        #region Scene Loading
        AsyncOperation operation = SceneManager.LoadSceneAsync("MainMenu");
        // While activation is held back, Unity stops progress at 0.9 and isDone stays false, which
        // is why the loop below breaks at 0.9 instead of waiting for isDone.
        operation.allowSceneActivation = false;

        // Update progress bar
        float startProgress = GameManager.loadingSteps.Length / (float)(GameManager.loadingSteps.Length + 1);
        while (!operation.isDone)
        {
            // This covers the final segment, starting from N/(N+1). With 5 steps the bar moves
            // from 5/6 up to 5/6 + 0.9/6 at the break.
            loadingProgressbar.fillAmount = Mathp.Lerp(startProgress, startProgress + (1f / (GameManager.loadingSteps.Length + 1)), operation.progress);

            // Phase 2 -> 3
            if (operation.progress >= 0.9f)
            {
                break;
            }
            yield return null;
        }
        yield return null;
        #endregion

        loadingStopWatch.Stop();
        // Reports seconds since Awake, covering Steam setup, GameManager warm-up and the scene
        // load up to activation.
        print("Total load time = " + loadingStopWatch.ElapsedMilliseconds / 1000f);

        // Lets the already loaded MainMenu replace this scene.
        operation.allowSceneActivation = true;

        yield return null;
    }




    private void RunGame()
    {
        SceneManager.LoadScene("MainMenu");
    }
}
