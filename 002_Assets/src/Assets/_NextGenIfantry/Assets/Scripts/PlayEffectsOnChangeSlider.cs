/*
 * Follows left-mouse interaction with a UI slider and drives a non-spatial audio source whose
 * volume tracks the slider value. Start builds the source and looks up the input module's
 * GetPointerData by reflection. Update polls the mouse pointer data each frame to decide when the
 * slider is in use. It calls OnDrag while the slider is in use and stops the sound on release.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class PlayEffectsOnChangeSlider : MonoBehaviour
{
    private Slider slider;

    private AudioSource source;

    private StandaloneInputModule module;

    private PointerEventData eventData;

    private MethodInfo currentPointerData;

    public bool isAncient;

    public AncientWeaponSoundDataAsset soundAsset;

    private float currentAncientVolume;

    public AudioClip[] modernSounds;

    private float cooldown;

    private bool isUsingSlider;

    public void OnDrag()
    {
    }

    private void Start()
    {
        this.slider = base.gameObject.GetComponent<Slider>();
        this.source = (new GameObject("AudioSource")).AddComponent<AudioSource>();
        this.source.loop = false;
        this.source.playOnAwake = false;
        this.source.rolloffMode = AudioRolloffMode.Linear;
        this.source.maxDistance = 50f;
        this.source.spatialBlend = 0f;
        this.module = EventSystem.current.GetComponent<StandaloneInputModule>();
        // GetPointerData is not public on the input module, so it is reached by reflection with
        // NonPublic included.
        this.currentPointerData = this.module.GetType().GetMethod("GetPointerData", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    private void Update()
    {
        this.source.transform.position = Camera.main.transform.position + Vector3.forward * 2f;
        this.source.volume = (this.isAncient ? this.slider.value * this.currentAncientVolume : this.slider.value);
        if (this.cooldown > 0f)
        {
            this.cooldown -= Time.deltaTime;
        }
        // The arguments are pointer id -1 (the left mouse button's id in Unity's pointer input
        // module), the out parameter, and create = true. Invoke writes the out value back into the
        // array, hence the read from objArray[1].
        object[] objArray = new object[] { -1, this.eventData, true };
        this.currentPointerData.Invoke(this.module, objArray);
        this.eventData = (PointerEventData)objArray[1];
        if (this.eventData.hovered.Contains(this.slider.gameObject) && Input.GetKey(KeyCode.Mouse0))
        {
            this.isUsingSlider = true;
        }
        if (this.isUsingSlider)
        {
            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                this.isUsingSlider = false;
                this.source.Stop();
            }
            this.OnDrag();
        }
    }
}
