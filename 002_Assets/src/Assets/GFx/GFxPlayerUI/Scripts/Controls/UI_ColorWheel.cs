/*
 * Paints a hue wheel once at Start, with hue by angle and saturation by distance from the center,
 * and lets brightnessSlider darken it by tinting the Image color from black to white.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UI_ColorWheel : MonoBehaviour {
	public int resolution = 128;
	public Slider brightnessSlider;

	Image image;
	Texture2D texture;

	void Start() {
		image = gameObject.GetComponent<Image>();
		texture = CreateTexture();

		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, resolution, resolution), new Vector2(.5f, .5f));
		image.sprite = sprite;

		brightnessSlider.onValueChanged.AddListener((a) => {
			image.color = Color.Lerp(Color.black, Color.white, brightnessSlider.value);
		});
	}

	Texture2D CreateTexture() {
		Texture2D tex = new Texture2D(resolution, resolution);

		Vector2 center = new Vector2(resolution * .5f, resolution * .5f);

		for (int y = 0; y < resolution; y++) {
			for (int x = 0; x < resolution; x++) {
				Vector2 pos = new Vector2(x, y) - center;
				if (pos.magnitude < resolution * .5f) {
					//Set color
					float angle = Vector2.SignedAngle(Vector2.right, pos.normalized);
					// SignedAngle gives -180..180, so negatives wrap, e.g. a pixel straight below
					// the center gives -90, then 270, then hue 0.75.
					if (angle < 0) { angle += 360; }
					if (angle > 360) { angle -= 360; }
					angle /= 360;

					tex.SetPixel(x, y, Color.HSVToRGB(angle, pos.magnitude / (resolution * .5f), 1));
				} else {
					// Pixels outside the inscribed circle are transparent.
					tex.SetPixel(x, y, new Color(0, 0, 0, 0));
				}
			}
		}

		tex.Apply();

		return tex;
	}
}
