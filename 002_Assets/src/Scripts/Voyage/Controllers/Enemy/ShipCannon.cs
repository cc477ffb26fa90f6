/*
 * Runs one ship cannon. Init spawns a separate control-unit character from a prefab, positions it
 * differently in the custom battle editor and at runtime, and marks the cannon unprepared when
 * that character is killed. It also builds a 3D AudioSource for the shot. Shoot spawns projectiles
 * according to projectileType and plays the particles and sound, and ShootDelayed schedules Shoot.
 * PositionChanged and RotationChanged keep the character at its spawn point and facing along the
 * cannon direction, PrepareControlUnit applies team material and type, and RegisterControlUnit
 * adds the character to the grid and unit manager at runtime. Init fills the cached references
 * that these other methods use.
 */
using Michsky.UI.Frost;
using UnityEngine;

public class ShipCannon : MonoBehaviour
{
    [Header("Data")]
    public Transform bulletSpawnPoint;
    public Transform controlUnitSpawnPoint;
    public GameObject controlUnitPrefab;
    public ParticleSystem shotParticleSystem;
    public ParticleSystem smokeParticleSystem;
    public GameObject projectilePrefab;
    public GameObject[] projectileFragments;
    public GameObject explosiveProjectile;
    public GameObject explosiveScatterProjectile;

    public AudioClip shotSound;

    private AudioSource audioSource;

    [Header("Ship Data")]
    public Ship.CannonDirection direction;

    /// <summary>
    /// Local offsets cached by Init. CurrentControlUnitPos turns the control-unit offset into world
    /// space using the cannon's current transform.
    /// </summary>
    private Vector3 localBulletSpawnPos, controlUnitSpawnPos;
    private Transform thisTransform;
    [HideInInspector]
    public Unit controlUnit;
    private Rigidbody controlUnitRb;
    private ShipControlUnit shipControlUnit;
    private CharacterBodyParts controlUnitBodyParts;
    /// <summary>
    /// The fixed rotation applied to the control unit outside the editor.
    /// </summary>
    private static readonly Quaternion controlUnitRotation = Quaternion.Euler(new Vector3(90, 180, 180));
    [Readonly]
    public CustomBattleData.CustomBattleObject.ShipBehaviour.ProjectileType projectileType;
    private Vector3 tempPos;
    /// <summary>
    /// Starts true and becomes false once the control unit is killed or found missing.
    /// </summary>
    private bool isPrepared = true;

    public Vector3 CurrentControlUnitPos { get { return thisTransform.TransformPoint(controlUnitSpawnPos); } }
    public bool IsPrepared { get { return this.isPrepared; } }

    public void Init()
    {
        thisTransform = gameObject.transform;
        localBulletSpawnPos = bulletSpawnPoint.localPosition;
        controlUnitSpawnPos = controlUnitSpawnPoint.localPosition;

        var loadedPrefab = Instantiate(controlUnitPrefab);
        controlUnit = loadedPrefab.GetComponent<Unit>();
        controlUnitRb = loadedPrefab.GetComponent<Rigidbody>();
        shipControlUnit = loadedPrefab.GetComponent<ShipControlUnit>();
        controlUnitBodyParts = loadedPrefab.GetComponent<CharacterBodyParts>();

        if (GameManager.IsCustomBattleEditor)
        {
            // In the editor the character is parented to the cannon and tilted 90 degrees on x. At
            // runtime it stays unparented, and PositionChanged moves it.
            controlUnit.transform.SetParent(this.gameObject.transform);
            controlUnit.transform.localPosition = controlUnitSpawnPos;

            Vector3 currentRotation = controlUnit.transform.localRotation.eulerAngles;
            currentRotation.x += 90;
            controlUnit.transform.localRotation = Quaternion.Euler(currentRotation);
        }
        else
        {
            controlUnit.transform.localRotation = controlUnitRotation;
        }

        loadedPrefab.GetComponent<HealthComponent>().onKill += () =>
        {
            this.isPrepared = false;
        };

        this.audioSource = this.gameObject.AddComponent<AudioSource>();
        this.audioSource.spatialBlend = 1f;
        this.audioSource.playOnAwake = false;
        this.audioSource.loop = false;
        this.audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        this.audioSource.maxDistance = 150f;
        this.audioSource.clip = shotSound;
        // The volume is scaled by the sound setting once, here, so later changes to the setting do
        // not affect this source.
        this.audioSource.volume = 0.5f * Settings.soundEffectVolume;
    }

    public void ShootDelayed(float delay)
    {
        Invoke(nameof(Shoot), delay);
    }

    public void Shoot()
    {
        shotParticleSystem.Play();

        // Every type except Scatter fires a single projectile.
        if (projectileType != CustomBattleData.CustomBattleObject.ShipBehaviour.ProjectileType.Scatter)
        {
            GameObject projectileToInstatiate = null;

            if (projectileType == CustomBattleData.CustomBattleObject.ShipBehaviour.ProjectileType.Default)
            {
                projectileToInstatiate = Instantiate(projectilePrefab);
            }
            else if (projectileType == CustomBattleData.CustomBattleObject.ShipBehaviour.ProjectileType.Explosive)
            {
                projectileToInstatiate = Instantiate(explosiveProjectile);
            }
            else
            {
                // This branch handles every remaining type, which in practice is
                // Explosive_Scatter.
                projectileToInstatiate = Instantiate(explosiveScatterProjectile);
            }

            projectileToInstatiate.transform.position = bulletSpawnPoint.position;
            // The jitter is added in world axes: x within ±0.05 and upward y between 0 and 0.15.
            // Everything is then scaled by 100. For example, forward (0,0,1) with jitter
            // (0.02,0.1,0) gives a velocity of (2,10,100).
            projectileToInstatiate.GetComponent<Rigidbody>().velocity = (bulletSpawnPoint.forward + new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), UnityEngine.Random.Range(0f, 0.15f), 0f)) * 100f;
        }
        else
        {
            // The integer Random.Range excludes its maximum, so this fires 5 or 6 fragments. Each
            // fragment is a random prefab with sideways x and extra z jitter but no vertical
            // jitter.
            int randAmount = UnityEngine.Random.Range(5, 7);

            for (int i = 0; i < randAmount; i++)
            {
                //shotgun
                GameObject projectile = Instantiate(this.projectileFragments[UnityEngine.Random.Range(0, projectileFragments.Length)]);
                projectile.transform.position = bulletSpawnPoint.position;
                projectile.GetComponent<Rigidbody>().velocity = (bulletSpawnPoint.forward + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), 0f, UnityEngine.Random.Range(0f, 0.15f))) * 100f;
            }
        }

        smokeParticleSystem.Play();
        // The smoke is stopped two seconds after each shot.
        Invoke(nameof(DeactivateSmokeParticleSystem), 2f);

        this.audioSource.Play();
    }

    /// <summary>
    /// The newPosition argument is not used. The character is snapped to the spawn point's world
    /// position, and that position is mirrored into ShipControlUnit for targeting.
    /// </summary>
    public void PositionChanged(Vector3 newPosition)
    {
        if (controlUnit == null)
        {
            this.isPrepared = false;
            return;
        }

        this.tempPos = controlUnitSpawnPoint.position;

        controlUnit.transform.position = this.tempPos;
        shipControlUnit.currentPos = this.tempPos;

        // Below -2.5 on y the character is turned into a ragdoll, and this repeats on every call
        // while it stays that low.
        if (tempPos.y < -2.5f)
        {
            this.controlUnitBodyParts.CreateCompleteRagdoll();
        }
    }

    public void RotationChanged(Vector3 newRotation)
    {
        if (controlUnit == null)
        {
            this.isPrepared = false;
            return;
        }

        // The yaw offset per direction is +90 for Left, -90 for Right, 0 for Front and 180 for
        // Back, applied through the Rigidbody so physics interpolation follows.
        if (direction == Ship.CannonDirection.Left)
        {
            controlUnitRb.MoveRotation(Quaternion.Euler(newRotation.x, newRotation.y + 90f, newRotation.z));
        }
        else if (direction == Ship.CannonDirection.Right)
        {
            controlUnitRb.MoveRotation(Quaternion.Euler(newRotation.x, newRotation.y - 90f, newRotation.z));
        }
        else if (direction == Ship.CannonDirection.Front)
        {
            controlUnitRb.MoveRotation(Quaternion.Euler(newRotation.x, newRotation.y, newRotation.z));
        }
        else if (direction == Ship.CannonDirection.Back)
        {
            controlUnitRb.MoveRotation(Quaternion.Euler(newRotation.x, newRotation.y + 180f, newRotation.z));
        }
    }

    public void PrepareControlUnit(Material material, Unit.UnitType type)
    {
        foreach (Renderer renderer in controlUnit.GetComponentsInFirstChildRow<Renderer>())
        {
            renderer.sharedMaterial = material;
        }

        controlUnit.unitType = type;
        controlUnit.GetComponent<HealthComponent>().UpdateUnitType();

        // In the editor the tag encodes the team: Blue gets EditorBlueUnit and any other type gets
        // EditorRedUnit.
        if (GameManager.IsCustomBattleEditor)
        {
            if (type == Unit.UnitType.Blue)
            {
                controlUnit.tag = "EditorBlueUnit";
            }
            else
            {
                controlUnit.tag = "EditorRedUnit";
            }
        }
    }

    public void RegisterControlUnit(AncientWarfare3.ShipMovement.MovementGrid grid)
    {
        // Only in a custom battle at runtime does the character join the movement grid and the
        // unit manager.
        if (GameManager.IsCustomBattleRuntime)
        {
            this.shipControlUnit.SetGrid(grid);
            UnitManagerV2.Instance.AddUnit(controlUnit);
        }
    }

    void DeactivateSmokeParticleSystem()
    {
        smokeParticleSystem.Stop();
    }

    /// <summary>
    /// At runtime the character is not a child of the cannon, so it has to be destroyed explicitly
    /// along with it.
    /// </summary>
    private void OnDestroy()
    {
        if (controlUnit != null)
            Destroy(controlUnit.gameObject);
    }
}
