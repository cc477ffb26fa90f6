using UnityEngine;
using UnityEngine.UI;

namespace AncientWarfare3.Host
{
	// The loading scene: the LoadingScene script with its canvas, its progress images and the marker it copies for
	// each loading step (an image with its text, a child of the progress bar).
	public static class LoadingSceneBuilder
	{
		// The progress bar of the loading scene built last (the host shows its markers as they light up).
		public static Image ProgressBar { get; private set; }

		public static void Build()
		{
			Canvas canvas = new GameObject("LoadCanvas").AddComponent<Canvas>();
			canvas.gameObject.SetActive(false);
			Image progress = Ui("LoadingProgress", canvas.transform).AddComponent<Image>();
			Image bar = Ui("ProgressBar", canvas.transform).AddComponent<Image>();
			bar.rectTransform.sizeDelta = new Vector2(1400, 20);
			GameObject marker = Ui("Marker", bar.transform);
			marker.AddComponent<Image>();
			Ui("Text", marker.transform).AddComponent<Text>();

			LoadingScene loading = new GameObject("LoadingScene").AddComponent<LoadingScene>();
			loading.loadCanvas = canvas;
			loading.loadingProgress = progress;
			loading.loadingProgressbar = bar;
			loading.markerPrefab = marker;
			ProgressBar = bar;
		}

		static GameObject Ui(string name, Transform parent)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}
	}
}
