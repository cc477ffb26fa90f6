/*
 * Picks a color from a square painted for the hue on colorSlider: pointer presses and drags store
 * a pixel in currentSelection, CurrentColor reads it back, and SetColor maps a color's saturation
 * and value to a pixel and its hue to the slider. Init must run before SetColor or CurrentColor,
 * since both use tex and image. Its flag stops a second build when Start follows an early call.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UI_ColorPicker : MonoBehaviour, IPointerDownHandler, IDragHandler {
	public Slider colorSlider;
	public Vector2Int textureSize;

	Image image;
	Texture2D tex;
	Vector2Int currentSelection;
	[HideInInspector] public UnityEvent onColorChanged;

	public Color CurrentColor {
		get {
			// Clamps because SetColor can store textureSize itself, e.g. s = 1 on a 64-wide
			// texture gives x = 64, which is read as 63.
			return tex.GetPixel(Mathf.Clamp(currentSelection.x, 0, tex.width - 1), Mathf.Clamp(currentSelection.y, 0, tex.height - 1));
		}
	}

	void Start() {
		Init();
	}

	bool init = false;
	public void Init() {
		if (init) { return; }
		init = true;

		image = gameObject.GetComponent<Image>();

		tex = new Texture2D(textureSize.x, textureSize.y);
		UpdateTexture();

		// The slider listener both repaints and notifies, so assigning colorSlider.value is enough
		// to refresh the picker.
		colorSlider.onValueChanged.AddListener((a) => {
			UpdateTexture();
			onColorChanged?.Invoke();
		});

		//Update Gradient pallette
		Texture2D gradient = new Texture2D(128, 2);
		for (int i = 0; i < 128; i++) {
			for (int j = 0; j < 2; j++) {
				gradient.SetPixel(i, j, Color.HSVToRGB(i / 128f, 1, 1));
			}
		}
		gradient.Apply();
		Sprite spriteGradient = Sprite.Create(gradient, new Rect(0, 0, 128, 2), new Vector2(.5f, .5f));
		colorSlider.transform.Find("Background").GetComponent<Image>().sprite = spriteGradient;
	}

	void UpdateTexture() {
		Color top = Color.black;
		Color bottom = Color.black;
		Color light = Color.white;
		Color color = Color.HSVToRGB(colorSlider.value, 1, 1);

		for (int x = 0; x < textureSize.x; x++) {
			for (int y = 0; y < textureSize.y; y++) {
				// The left column runs from black to white, bottom to top, and the right column
				// from black to the full hue, so x acts as saturation and y as value.
				tex.SetPixel(x, y, Color.Lerp(
					Color.Lerp(
						top,
						light,
						y / (float)textureSize.y),
					Color.Lerp(
						bottom,
						color,
						y / (float)textureSize.y),
					x / (float)textureSize.x));
			}
		}
		tex.Apply();
		Sprite sprite = Sprite.Create(tex, new Rect(0, 0, textureSize.x, textureSize.y), new Vector2(.5f, .5f));
		image.sprite = sprite;
	}

	public void SetColor(Color color, bool notify = true) {
		//Decompose color
		float h, s, v;
		Color.RGBToHSV(color, out h, out s, out v);

		//Set to pixel
		currentSelection = new Vector2Int(Mathf.RoundToInt(s * textureSize.x), Mathf.RoundToInt(v * textureSize.y));

		// Assigning a changed value fires the slider listener, which repaints and notifies;
		// otherwise the hue is set silently and the same work is done here.
		if (notify && colorSlider.value != h) {
			colorSlider.value = h;
		} else {
			colorSlider.SetValueWithoutNotify(h);
			UpdateTexture();
			if (notify) {
				onColorChanged?.Invoke();
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData) {
		Clicked(eventData);
	}

	public void OnDrag(PointerEventData eventData) {
		Clicked(eventData);
	}

	void Clicked(PointerEventData eventData) {
		if (eventData.pointerCurrentRaycast.gameObject == image.gameObject) {
			//Get click position
			Vector2 screen = eventData.pointerCurrentRaycast.screenPosition;

			//Determine if clicked
			Vector3[] corners = new Vector3[4];
			image.rectTransform.GetWorldCorners(corners);
			Rect rect = new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);

			float x = (screen.x-rect.x)/rect.width;
			float y = (screen.y-rect.y)/rect.height;


			// Fractions outside 0..1 are not clamped here, e.g. 0.25 across a 64-wide texture
			// gives round(15.75) = 16.
			currentSelection = new Vector2Int(Mathf.RoundToInt(x * (tex.width - 1)), Mathf.RoundToInt(y * (tex.height - 1)));
			onColorChanged?.Invoke();
		}

	}

}
