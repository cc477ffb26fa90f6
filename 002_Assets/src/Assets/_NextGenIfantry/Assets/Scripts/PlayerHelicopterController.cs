/*
 * Flies the player's helicopter directly from keyboard and mouse. Once Init has been called,
 * Update smooths the inputs and rotates and moves the transform itself using the
 * HelicopterController's speed settings. It publishes Height, Speed and Throttle through the
 * static Instance and fires the AirVehicle's rockets. Awake flags the HelicopterController as
 * player controlled.
 */
using UnityEngine;

public class PlayerHelicopterController : MonoBehaviour
{
    private static PlayerHelicopterController instance;

    private HelicopterController hc;

    private AirVehicle av;

    private Transform t;

    private float _horizontal;

    private float _vertical;

    private float _raise;

    private bool init;

    public static PlayerHelicopterController Instance
    {
        get
        {
            return PlayerHelicopterController.instance;
        }
    }

    public float Height
    {
        get;
        private set;
    }

    public float Speed
    {
        get;
        private set;
    }

    public float Throttle
    {
        get;
        private set;
    }

    private void Awake()
    {
        PlayerHelicopterController.instance = this;
        this.hc = base.gameObject.GetComponent<HelicopterController>();
        this.av = base.gameObject.GetComponent<AirVehicle>();
        this.hc.isPlayerControlled = true;
        this.t = base.gameObject.transform;
        this.Height = this.t.position.y;
        this.init = false;
    }

    /// <summary>
    /// Update does nothing until this is called.
    /// </summary>
    public void Init()
    {
        this.init = true;
    }

    private void Update()
    {
        if (!this.init)
        {
            return;
        }
        float vertical = Input.GetAxis("Vertical");
        float horizontal = Input.GetAxis("Horizontal");
        float raise = (Input.GetKey(KeyCode.LeftShift) ? 1f : 0f);
        raise = raise - (Input.GetKey(KeyCode.LeftControl) ? 1f : 0f);
        float mouseY = Mathf.Clamp(Input.GetAxis("Mouse Y"), -1f, 1f);
        float mouseX = Mathf.Clamp(Input.GetAxis("Mouse X"), -1f, 1f);
        // The keyboard axis and mouse delta are each kept within -1 to 1, and their sum is clamped
        // again. Shift and control cancel out when both are held.
        vertical = Mathf.Clamp(vertical + mouseY, -1f, 1f);
        horizontal = Mathf.Clamp(horizontal + mouseX, -1f, 1f);
        // Lerp with Time.deltaTime moves each smoothed value a frame-time fraction toward its
        // input, so controls ease in and out.
        this._horizontal = Mathf.Lerp(this._horizontal, horizontal, Time.deltaTime);
        this._vertical = Mathf.Lerp(this._vertical, vertical, Time.deltaTime);
        this._raise = Mathf.Lerp(this._raise, raise, Time.deltaTime);
        this.t.Rotate(new Vector3(0f, this._horizontal * Time.deltaTime * this.hc.rotationSpeed, 0f));
        Vector3 euler = this.t.rotation.eulerAngles;
        // Pitch eases toward _vertical * 25 degrees and roll toward -_horizontal * 12.5. For
        // example, full forward tilts 25 degrees and full right rolls -12.5.
        euler.x = Mathf.LerpAngle(euler.x, this._vertical * 25f, Time.deltaTime * this.hc.rotationSpeed);
        euler.z = Mathf.LerpAngle(euler.z, -this._horizontal * 0.5f * 25f, Time.deltaTime * this.hc.rotationSpeed);
        this.t.rotation = Quaternion.Euler(euler);
        Vector3 previousPosition = this.t.position;
        this.t.position = this.t.position + this.t.forward * this._vertical * Time.deltaTime * this.hc.maxMovementSpeed;
        this.t.position = this.t.position + this.t.up * this._raise * Time.deltaTime * this.hc.maxUpSpeed * 2f;
        // Distance moved this frame times 60, which equals units per second only at 60 frames per
        // second. For example, 0.5 units in a frame reads as 30.
        this.Speed = (this.t.position - previousPosition).magnitude * 60f;
        this.Throttle = this._vertical;
        this.Height = this.t.position.y;
        if (TutorialSystem.Instance == null || !TutorialSystem.Instance.LockVehicleAttack)
        {
            this.FireRockets(Input.GetKey(InputControls.Current.throwKey.code));
        }
    }

    // While the throw key is held, a rocket of each rocket weapon flies ahead as far as the attack range, one each reload time
    private void FireRockets(bool held)
    {
        foreach (AirVehicle.AirVehicleWeapon weapon in this.av.weapons)
        {
            // Timers count down every frame even when the key is up, so after a pause the first
            // rocket fires at once.
            weapon.timer -= Time.deltaTime;
            if (!held || weapon.timer > 0f || weapon.rockets.Count == 0)
            {
                continue;
            }
            HelicopterRocket rocket = weapon.rockets[0];
            weapon.rockets.RemoveAt(0);
            rocket.Activate(this.t.position + this.t.forward * this.av.attackRange);
            // Rockets leave from the front of the list. The next shot waits a random time between
            // timerRange.x and timerRange.y.
            weapon.timer = Random.Range(weapon.timerRange.x, weapon.timerRange.y);
        }
    }
}
