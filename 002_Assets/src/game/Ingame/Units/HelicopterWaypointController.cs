/*
 * Moves a helicopter by setting its transform directly. Each Update first eases the height toward
 * a cruising altitude chosen for this instance. It then either flies straight at Target or, when
 * no target is set, levels out and drifts. Start must run first, since it randomizes
 * defaultHeight, fixes the flight speed and seeds the previous position behind LastVelocity.
 * Update does nothing in the custom battle editor or while isPlayerControlled is set.
 */
using UnityEngine;

public class HelicopterWaypointController : MonoBehaviour, IAirVehicleController
{
    /// <summary>
    /// Vector3.zero means no target, so Update levels out instead of steering.
    /// </summary>
    [SerializeField, Readonly] private Vector3 target;

    public Vector3 Target
    {
        get { return target; }
        set { target = value; }
    }

    //Height Movement
    [Header("Height Movement")]
    [HideInInspector] public float originalDefaultHeight;
    /// <summary>
    /// Start adds a random offset of up to half the variation either way: with 30 and 7.5 the
    /// altitude ends between 26.25 and 33.75, while originalDefaultHeight keeps 30.
    /// </summary>
    public float defaultHeight = 30;
    public float defaultHeightVariation = 7.5f;

    public float minUpSpeed;
    public float maxUpSpeed = 3;
    private float currentUpSpeed;
    public float upSpeedMultiplier = 0.5f;

    /// <summary>
    /// Grows by upSpeedMultiplier per second while off altitude, and Mathf.Lerp clamps it, so with
    /// 0.5 the climb speed reaches maxUpSpeed after two seconds.
    /// </summary>
    private float timeSinceUpLerp = 0;
    const float heightSmoothFactor = 2;
    /// <summary>
    /// The position change over the last Update, per frame rather than per second.
    /// </summary>
    public Vector3 LastVelocity
    {
        get { return cv; }
    }

    //Side movement
    [Header("Side Movement")]
    public float minMovementSpeed;
    public float maxMovementSpeed;
    private float currentMovementSpeed;

    public float lastSpeed
    {
        get { return currentMovementSpeed; }
    }
    private Vector3 targetVelocity;
    
    public float rotationSpeed = 5;
    public float xAxisRotationRestriction = 17.5f;

    //Other
    [Header("Other")]
    public bool dontAutoTarget;

    [HideInInspector] public bool isPlayerControlled;

    public bool Enabled
    {
        get { return enabled; }
        set
        {
            enabled = value;
        }
    }

    private Vector3 currentVelocity = Vector3.zero;
    private Vector3 cv;
    private Vector3 lp;
    private Rigidbody rb;

    public float OriginalDefaultHeight
    {
        get { return originalDefaultHeight; }
    }

    public float DefaultHeight
    {
        get { return defaultHeight; }
    }

    void Start()
    {
        rb = gameObject.GetComponent<Rigidbody>();

        originalDefaultHeight = defaultHeight;
        defaultHeight += Random.Range(-defaultHeightVariation * 0.5f, defaultHeightVariation * 0.5f);
        currentMovementSpeed = maxMovementSpeed;

        lp = transform.position;
    }

    void Update()
    {
        if (GameManager.IsCustomBattleEditor)
        {
            return;
        }

        if(isPlayerControlled)
        {
            return;
        }

        Vector3 targetPosition = transform.position;
        targetPosition.y = defaultHeight;

        Vector3 p1 = new Vector3(0, transform.position.y, 0);
        Vector3 p2 = new Vector3(0, defaultHeight, 0);

        // targetPosition differs only in y, so this is the vertical gap to the altitude.
        float penetration = Vector3.Distance(transform.position, targetPosition);

        if (penetration < 0.1f)
        {
            currentUpSpeed = minUpSpeed;
            timeSinceUpLerp = 0;
        }
        else
        {
            timeSinceUpLerp += Time.deltaTime * upSpeedMultiplier;
            currentUpSpeed = Mathf.Lerp(minUpSpeed, maxUpSpeed, timeSinceUpLerp);
        }

        if (penetration > 0.01f)
        {
            // Steps against the offset clamped to length 2: at y 40 with altitude 30 and climb
            // speed 3 this is 2 * 1.5 = 3 units per second downward.
            transform.position -= Vector3.ClampMagnitude((p1 - p2), 2) * (currentUpSpeed / heightSmoothFactor) * Time.deltaTime;
        }

        if (target == Vector3.zero)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(0, transform.eulerAngles.y, 0), Time.deltaTime * rotationSpeed);
            currentVelocity = currentVelocity * (1 - Time.deltaTime);
            transform.position += currentVelocity * (Time.deltaTime * 60);
        }

        else
        {
            Vector3 dir = target - transform.position;
            // Heads straight at the target, height included, at the speed Start took from
            // maxMovementSpeed.
            transform.position += dir.normalized * Time.deltaTime * currentMovementSpeed;
        }

        cv = transform.position - lp;
        lp = transform.position;
    }
}
