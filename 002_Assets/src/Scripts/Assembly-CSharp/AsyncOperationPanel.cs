
/*
 * Drives a single loading overlay shown during scene changes and battle loading. Show and Hide
 * toggle the background, a spinner that Update turns only while active, and the canvas group
 * alpha. When fast battle loading is on, a progress image replaces the background picture. Callers
 * build that image with CreateLoadingProgressTexture, mark units and objects on it with
 * DrawObjectOnLoadingTexture, and hand the sprite to SetFastProgressImage. DeactivateFastLoading
 * forces the plain background on later Show calls, whatever the setting says.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class AsyncOperationPanel : MonoBehaviour
{
	/// <summary>
	/// Set by the most recent Awake, so with two panels in a scene the last one to wake wins.
	/// </summary>
	private static AsyncOperationPanel instance;

	public GameObject fastLoadingPanel;
	public GameObject background;
	public Image rotationImage;
	public Text loadingText;
	public Image loadingBackgroundImage;
	public Image fastProgressImage;

	private bool isActive;
	private CanvasGroup groupComponent;

	private bool forceSlowLoading;

	private Color fastLoadingObjectColor = new Color(0.8666667f, 0.78431374f, 0.12941177f, 0.5f);
	private Color fastLoadingEnvironmentColor = new Color(120f / 255f, 192f / 255f, 48f / 255f, 0.5f);
	private Color fastLoadingBlueColor = GameManager.BlueUIColor;
	private Color fastLoadingRedColor = GameManager.RedUIColor;

	public static AsyncOperationPanel Instance
	{
		get => instance;
	}

	public bool IsActive
	{
		get => isActive;
	}

	/// <summary>
	/// Hide runs here, so background, rotationImage and loadingText must already be assigned in the
	/// inspector, or Awake throws.
	/// </summary>
	private void Awake()
	{
		instance = this;
		groupComponent = gameObject.GetComponent<CanvasGroup>();
		Hide();

		// The team colours are struct copies taken from GameManager when the field was
		// initialised, so lowering their alpha here leaves the shared colours untouched.
		fastLoadingBlueColor.a = 0.5f;
		fastLoadingRedColor.a = 0.5f;
	}

	/// <summary>
	/// Spins the spinner about Z by -100 degrees per second, which is clockwise on screen.
	/// </summary>
	private void Update()
	{
		if(!isActive)
		{
			return;
		}

		//Rotate
		rotationImage.transform.rotation = Quaternion.Euler(rotationImage.transform.rotation.eulerAngles + new Vector3(0, 0, Time.deltaTime * -100f));
	}

	//Scene changing action
	public void Show(string text)
	{
		isActive = true;

		background.SetActive(true);
		rotationImage.gameObject.SetActive(true);
		loadingText.text = text;
		groupComponent.alpha = 1f;

		// Without a fast loading panel nothing is toggled, and the background image keeps whatever
		// state it already had.
		if(fastLoadingPanel != null)
		{
			loadingBackgroundImage.enabled = !Settings.fastBattleLoading;
			fastLoadingPanel.gameObject.SetActive(Settings.fastBattleLoading);
			fastProgressImage.enabled = Settings.fastBattleLoading;
		}

		// Runs after the settings branch so that forced slow loading wins over
		// Settings.fastBattleLoading.
		if (forceSlowLoading && fastLoadingPanel != null)
		{
			loadingBackgroundImage.enabled = true;
			fastLoadingPanel.gameObject.SetActive(false);
			fastProgressImage.enabled = false;
		}
	}

	public void Hide()
	{
		isActive = false;

		background.SetActive(false);
		rotationImage.gameObject.SetActive(false);
		loadingText.text = "";
		groupComponent.alpha = 0f;
	}

	public void SetFastProgressImage(Sprite sprite)
	{
		if(Settings.fastBattleLoading && fastProgressImage != null)
		{
			fastProgressImage.sprite = null;
			fastProgressImage.sprite = sprite;
		}
	}

	/// <summary>
	/// Maps world X and Z onto texture pixels over a span of three terrain sizes. With terrainSize
	/// 100 and a 300-pixel texture, an object at x 150 lands on column 150 (150 / 300 * 300), and a
	/// 2 by 2 block is drawn from there. Only SetPixel is called, so the caller must run Apply
	/// before the change shows.
	/// </summary>
	public void DrawObjectOnLoadingTexture(Texture2D tex, Vector3 objectPos, int terrainSize, bool isObject, bool isEquipment, bool isEnvironment, Unit.UnitType type)
	{
		float size = terrainSize * 3;
		int bounds = 2;

		int x = (int)((objectPos.x / size) * tex.width);
		int y = (int)((objectPos.z / size) * tex.height);

		Color color = fastLoadingObjectColor;

		// Only units (none of the three flags set) take a team colour, and a unit that is neither
		// Blue nor Red keeps the object colour. Environment overrides everything else.
		if(!isObject && !isEquipment && !isEnvironment)
		{
			if(type == Unit.UnitType.Blue)
			{
				color = fastLoadingBlueColor;
			}
			else if(type == Unit.UnitType.Red)
			{
				color = fastLoadingRedColor;
			}
		}

		if (isEnvironment)
		{
			color = fastLoadingEnvironmentColor;
		}

		for (int sX = 0; sX < bounds; sX++)
		{
			for (int sY = 0; sY < bounds; sY++)
			{
				// Pixels are written only when both coordinates are at least 1 and below the
				// texture size, so row 0 and column 0 stay untouched.
				if (x + sX > 0 && y + sY > 0 && x + sX < tex.width && y + sY < tex.height)
				{
					tex.SetPixel(x + sX, y + sY, color);
				}
			}
		}
	}

	public (Texture2D, Sprite) CreateLoadingProgressTexture()
	{
		Texture2D tex = new Texture2D(300, 300);
		tex.filterMode = FilterMode.Point;
		// The sprite wraps this same texture, so later SetPixel and Apply calls on tex show up in
		// the sprite.
		Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, 300, 300), new Vector2(0.5f, 0.5f));

		Color[] cols = new Color[300 * 300];

		Color uIColor = GameManager.DefaultUIColor;
		uIColor.a = 0.5f;

		for (int i = 0; i < cols.Length; i++)
		{
			cols[i] = uIColor;
		}

		tex.SetPixels(cols);
		tex.Apply();

		return (tex, sprite);
	}

	/// <summary>
	/// Changes nothing on screen until the next Show call reads the flag.
	/// </summary>
	public void DeactivateFastLoading()
	{
		forceSlowLoading = true;
	}

	public void ActivateFastLoading()
	{
		forceSlowLoading = false;
	}
}
