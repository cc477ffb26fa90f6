/*
 * Applies the player's graphics settings to image effect components already attached to the
 * camera's GameObject and adjusts bloom and sun shafts for day or night. Awake loads a day and a
 * night camera prefab from Resources, then calls SetupEffects, which caches the HBAO, Bloom,
 * ContrastEnhance and SunShafts components and turns each on, off or to a quality level from
 * GraphicSettings.Current; in the main menu it runs once more 0.1 seconds later. AdjustSettings
 * relies on those cached references and on the loaded prefabs. Night vision is a separate
 * component added on first use of EnableNightVision.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraImageEffects : MonoBehaviour
{
	/// <summary>
	/// Cached by SetupEffects; each stays null when the camera lacks that component, and
	/// SetupEffects skips null ones but AdjustSettings does not.
	/// </summary>
	private HBAO ssao;
	private Bloom bloom;
	private ContrastEnhance contrastEnhance;
	private SunShafts sunShafts;
	private NightVision nv;
	private bool enableNightVision;
	/// <summary>
	/// Camera prefabs loaded in Awake and never instantiated; AdjustSettings reads only their Bloom
	/// intensity, so both must exist under Resources with a Bloom component.
	/// </summary>
	private GameObject nc;
	private GameObject dc;
	private UnityEngine.UI.InputField selectedInputField;

	public bool EnableNightVision
	{
		get { return enableNightVision; }
		set
        {
			enableNightVision = value;

			//Get or add NightVision component
			if (nv == null) {
				// The component is created once on the first set and starts disabled; the line
				// after this if gives it the requested state, and later sets reuse it.
				nv = gameObject.AddComponent<NightVision>();
				nv.enabled = false;
			}

			//Toggle NightVision component
			nv.enabled = enableNightVision;
		}
	}

	private void Awake()
    {
		nc = Resources.Load<GameObject>("Prefabs/CameraSettings/NightCamera");
		dc = Resources.Load<GameObject>("Prefabs/CameraSettings/Main Camera");

		//Referenece image effects
		SetupEffects();

		//Set all camera effect again after 0.1 sec in Main Menu mode
		if (GameManager.IsMainMenu) { Invoke("SetupEffects", 0.1f); }
	}

    private void Update()
    {
        if (GameManager.IsMainMenu || GameManager.IsArsenal) { return; }
        if (GameManager.IsCustomUnitCreator) { return; }
    }

    //Set camera effect based on configs
    public void SetupEffects()
    {
        //Save references for fast reset
        ssao = gameObject.GetComponent<HBAO>();
        // Re-fetched on every call, so components added or removed since the last call are picked
        // up.
        bloom = gameObject.GetComponent<Bloom>();
        contrastEnhance = gameObject.GetComponent<ContrastEnhance>();
        sunShafts = gameObject.GetComponent<SunShafts>();

        //SSAO Setting
        if (ssao != null)
        {
            // Enabled up front so an unmatched quality value, which only reaches the default
            // label, leaves SSAO on with its current settings.
            ssao.enabled = true;
            HBAO_Core.GeneralSettings setting = ssao.generalSettings;
            switch (GraphicSettings.Current.ssao)
            {
                case GraphicSettings.SSAOQuality.Off:
                    //Turn SSAO off
                    setting.quality = HBAO_Core.Quality.High; //Working around crashing issue
                    setting.resolution = HBAO_Core.Resolution.Full; //Working around crashing issue
                    ssao.enabled = false;
                    break;
                case GraphicSettings.SSAOQuality.VeryLow:
                    setting.quality = HBAO_Core.Quality.Lowest;
                    setting.resolution = HBAO_Core.Resolution.Half;
                    ssao.enabled = true;
                    break;
                case GraphicSettings.SSAOQuality.Low:
                    setting.quality = HBAO_Core.Quality.Low;
                    setting.resolution = HBAO_Core.Resolution.Full;
                    ssao.enabled = true;
                    break;
                case GraphicSettings.SSAOQuality.Medium:
                    setting.quality = HBAO_Core.Quality.Medium;
                    setting.resolution = HBAO_Core.Resolution.Full;
                    ssao.enabled = true;
                    break;
                case GraphicSettings.SSAOQuality.High:
                    setting.quality = HBAO_Core.Quality.High;
                    setting.resolution = HBAO_Core.Resolution.Full;
                    ssao.enabled = true;
                    break;
                default:
                    print("Missing switch label!");
                    break;
            }
            ssao.generalSettings = setting; //Reapply parameter
        }

        //Bloom Setting
        if (GraphicSettings.Current.bloom)
        {
            if (bloom != null) {
                bloom.enabled = true;
                bloom.bloomThreshold = 0.6f;
            }
        }
        else
        {
            if (bloom != null) { bloom.enabled = false; }
        }

        //Contrase Enhance Setting
        if (GraphicSettings.Current.contrastEnhance)
        {
            if (contrastEnhance != null) { contrastEnhance.enabled = true; }
        }
        else
        {
            if (contrastEnhance != null) { contrastEnhance.enabled = false; }
        }

        //Sun Shafts Setting
        if (GraphicSettings.Current.sunShafts)
        {
            if (sunShafts != null)
            {
                sunShafts.enabled = true;
                // Looked up by name on each call; if no object has that name, sunTransform keeps
                // whatever it held before.
                GameObject g = GameObject.Find("Directional Light");
                if (g != null) { sunShafts.sunTransform = g.transform; }
            }
        }
        else
        {
            if (sunShafts != null) { sunShafts.enabled = false; }
        }
    }

    //Change effect depends on day / night
    public void AdjustSettings(float night, Color sunShaftColor, Transform sunShaftCaster)
    {
        //Bloom Setting
        bloom.bloomIntensity = Mathp.Lerp(dc.GetComponent<Bloom>().bloomIntensity, nc.GetComponent<Bloom>().bloomIntensity, night);

        //Sun Shaft Setting
        sunShafts.sunColor = sunShaftColor;
        // Uses the cached bloom and sunShafts without null checks, so SetupEffects must have run
        // on a camera that carries both.
        sunShafts.sunTransform = sunShaftCaster;
    }

    /// <summary>
    /// Copies every public field from source to target by reflection, only when both are the exact
    /// same type; properties and non-public fields are not copied, and reference fields end up
    /// sharing the same objects.
    /// </summary>
    private void CopyComponent(Component source, Component target)
    {
        if (source == null || target == null) { return; }
        if (source.GetType() != target.GetType()) { return; }

        System.Reflection.FieldInfo[] sourceFields = source.GetType().GetFields();
        for (int i = 0; i < sourceFields.Length; i++)
        {
            System.Reflection.FieldInfo targetField = target.GetType().GetField(sourceFields[i].Name);
            if (targetField != null) { targetField.SetValue(target, sourceFields[i].GetValue(source)); }
        }
    }
}
