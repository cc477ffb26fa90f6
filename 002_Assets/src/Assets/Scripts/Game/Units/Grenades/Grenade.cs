/*
 * Turns the first accepted collision of an explosive into effects and an explosion.
 * OnCollisionEnter ignores hits while deactivated is true or when the hit belongs to ignoreRoot.
 * Otherwise it optionally sticks the object to the surface, sets deactivated so later collisions
 * are ignored, and spawns the configured particle prefabs immediately or after their delays.
 * Explode damages and pushes whatever lies within impactDamageRange, enables a DamageSphere if
 * present, plays a detached 3D sound and raises onExplode. If destroyGameObject is set, it then
 * destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Grenade : MonoBehaviour {
    /// <summary>
    /// Damage at the centre. Health components in range receive it scaled down linearly with
    /// distance, while vehicles receive it in full.
    /// </summary>
    public float impactDamage = 0;
    /// <summary>
    /// Radius of the OverlapSphere query, and the distance at which the scaled damage reaches zero.
    /// </summary>
    public float impactDamageRange;
    public bool destroyGameObject = true;
    public bool createShockwave = true;
    public float explosionUpForce = 10.0f;

    [System.Serializable]
    public class ParticleSystemPrefab {
        public GameObject prefab;
        public bool localSpace;
        [DrawIfTrue("localSpace")]
        public Vector3 localPosition;
        public Vector3 rotation;
        /// <summary>
        /// Seconds after impact before this effect spawns. It is only honoured when the grenade's
        /// own delay is above zero.
        /// </summary>
        public float delay;
        public float lifetime;
        public bool scaleParticleSystem = true;
        public Vector3 scale = new Vector3(1, 1, 1);

        public ParticleSystemPrefab(GameObject prefab, bool localSpace, Vector3 localPosition, Vector3 rotation, float delay, float lifetime) {
            this.prefab = prefab;
            this.localSpace = localSpace;
            this.localPosition = localPosition;
            this.rotation = rotation;
            this.delay = delay;
            this.lifetime = lifetime;
        }

        public ParticleSystemPrefab() {
        }
    }

    public ParticleSystemPrefab[] particleSystemPrefabs;
    /// <summary>
    /// Seconds from impact to explosion, with extraExplosionDelay added on top; for example, 2 and
    /// 0.5 explode 2.5 seconds after impact.
    /// </summary>
    public float delay = 0;
    public float extraExplosionDelay = 0;
    /// <summary>
    /// On impact, makes the grenade kinematic and parents it to the collider it hit.
    /// </summary>
    public bool stickToHitObject = false;

    [HideInInspector]
    public bool isFromPlayer;
    [HideInInspector]
    public Transform ignoreRoot;
    [HideInInspector]
    public bool deactivated = true;

    [Header("Sound")]
    public AudioClip soundClip = null;
    /// <summary>
    /// Becomes the maxDistance of the explosion's AudioSource.
    /// </summary>
    public float soundRange;
    public float soundVolume;
    public bool loopSound = false;
    /// <summary>
    /// Lifetime of the audio object when loopSound is set; non-looping clips use the clip length
    /// instead.
    /// </summary>
    public float soundDuration;

    public delegate void Explosion();
    /// <summary>
    /// Raised in Explode after damage and sound, and before the object is destroyed.
    /// </summary>
    public event Explosion onExplode;

    /// <summary>
    /// Cached in Awake. CreateParticleSystem tests it with Unity's destroyed-object null check, so
    /// delayed spawns stop once the grenade is gone.
    /// </summary>
    private GameObject self;

    void Awake() {
        self = gameObject;
    }

    public void OnCollisionEnter(Collision col) {
        if (deactivated) { //The grenade is not armed or has already reacted
            return;
        }
        else if (col != null && col.transform.root == ignoreRoot) { //we hit ourselves
            return;
        }


        if (stickToHitObject) {
            //stick grenade to surface
            Rigidbody rb = gameObject.GetComponent<Rigidbody>();
            // Discrete and kinematic stop the body from moving. The contact normal orients it,
            // parenting keeps it attached if the hit object moves, and the position snaps to the
            // first contact point.
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rb.isKinematic = true;

            gameObject.transform.rotation = Quaternion.LookRotation(col.contacts[0].normal);
            gameObject.transform.SetParent(col.contacts[0].otherCollider.transform);
            gameObject.transform.position = col.contacts[0].point;
        }

        //fire or smoke or any other alike effects can stack up
        //so for that we deactivate the grenade collision after reacting to the first one and continue the update loop.
        gameObject.tag = "Untagged";
        deactivated = true;

        // Any exception from shattering the window, such as a missing GlassWindow component, is
        // swallowed so the explosion still proceeds.
        if (col != null && col.transform.tag == "GlassWindow") {
            try { col.transform.GetComponent<GlassWindow>().DestroyWindow(); } catch { }
        }

        // Per-prefab delays only count in this branch; with no grenade delay, every effect spawns
        // at once. Example: delay 2, a prefab delay of 1 and extraExplosionDelay 0.5 spawn that
        // effect 1 s after impact and explode at 2.5 s.
        if (delay > 0) {
            foreach (ParticleSystemPrefab prefabData in particleSystemPrefabs) {
                if (prefabData.delay > 0) {
                    // Since C# 5 each foreach iteration has its own variable, so each scheduled
                    // lambda captures its own prefabData.
                    this.SuperInvoke(() => { CreateParticleSystem(prefabData); }, prefabData.delay);
                }
                else {
                    CreateParticleSystem(prefabData);
                }
            }

            this.SuperInvoke(() => Explode(), delay + extraExplosionDelay);
        }
        else {
            for (int i = 0; i < particleSystemPrefabs.Length; i++) {
                CreateParticleSystem(particleSystemPrefabs[i]);
            }
            if(extraExplosionDelay > 0){
                this.SuperInvoke(() => Explode(), extraExplosionDelay);
            }
            else{
                Explode();
            }
        }
    }

    /// <summary>
    /// Spawns one effect and schedules its destruction. It returns early for a missing prefab, or
    /// when the grenade was destroyed before a delayed call ran.
    /// </summary>
    protected void CreateParticleSystem(ParticleSystemPrefab prefabData) {
        if (prefabData == null || prefabData.prefab == null) {
            return;
        }
        //double check if original was not destroyed in the meantime
        if(this == null || self == null){
            return;
        }

        GameObject particleSystemPrefab = Instantiate(prefabData.prefab);
        // Local-space effects follow the grenade and, as its children, are destroyed with it.
        // World-space effects stay where the grenade was when they spawned.
        if (prefabData.localSpace) {
            particleSystemPrefab.transform.SetParent(self.transform);
            if(prefabData.scaleParticleSystem){
                // Under the grenade, this local scale is multiplied by the grenade's own scale. In
                // the unparented branch it equals the world scale.
                particleSystemPrefab.transform.localScale = prefabData.scale;
            }
            particleSystemPrefab.transform.localPosition = prefabData.localPosition;
            particleSystemPrefab.transform.localRotation = Quaternion.Euler(prefabData.rotation);
        }
        else {
            if(prefabData.scaleParticleSystem){
                particleSystemPrefab.transform.localScale = prefabData.scale;
            }
            particleSystemPrefab.transform.position = self.transform.position;
            particleSystemPrefab.transform.rotation = Quaternion.Euler(prefabData.rotation);
        }

        // A lifetime of 0 removes the effect at the end of the current frame.
        Destroy(particleSystemPrefab, prefabData.lifetime);
    }

    /// <summary>
    /// Overridable. The order here is shockwave damage, DamageSphere, sound, the onExplode event
    /// and destruction.
    /// </summary>
    protected virtual void Explode() {
        //create shockwave
        if (createShockwave == true) {
            // Roots already damaged by this explosion, so towers and vehicles built from several
            // colliders are hit only once. Colliders with their own HealthComponent are not
            // tracked here, so each one of them is damaged.
            List<Transform> hitEnemies = new List<Transform>();
            Vector3 pos = gameObject.transform.position;
            foreach (Collider col in Physics.OverlapSphere(pos, impactDamageRange)) {
                HealthComponent health = null;
                if ((health = col.GetComponent<HealthComponent>()) != null) {
                    // Damage falls linearly from full at the centre to zero at the range:
                    // impactDamage 100, range 10 and a collider transform 4 away give 100 * 6 / 10
                    // = 60.
                    bool killed = health.AddDamage(impactDamage * ((impactDamageRange - Vector3.Distance(pos, col.transform.position)) / impactDamageRange));

                    foreach(Rigidbody rb in col.GetComponentsInChildren<Rigidbody>()){
                        rb.AddExplosionForce(500, pos, impactDamageRange, explosionUpForce * 0.5f);
                    }

                    // Counters change only when AddDamage returns false. Horses count separately,
                    // units of the player's type count as friendly, and everything else counts as
                    // player kills.
                    if (isFromPlayer && !killed) {
                        if (col.GetComponent<HorseIdentifier>() != null) {
                            EndGamePanel.horseKills++;
                        }
                        else {
                            Unit unit = col.GetComponent<Unit>();
                            if (unit != null && unit.unitType == EndGamePanel.Instance.PlayerType) {
                                EndGamePanel.friendlyKills++;
                            }
                            else {
                                EndGamePanel.playerKills++;
                            }
                        }
                    }
                    if (!killed) {
                        //tear apart the unit
                        for (int i = 0; i < 2; i++) {
                            if (UnityEngine.Random.value < 0.80f) {
                                CharacterBodyParts charParts = col.GetComponentInParent<CharacterBodyParts>();
                                if (charParts != null) {
                                    charParts.DestroyBodyPart(charParts.bodyParts[UnityEngine.Random.Range(0, charParts.bodyParts.Length)].gameObject);
                                }
                            }
                        }
                    }
                }
                else if (col.transform.root.GetComponent<Tower>() != null && hitEnemies.Contains(col.transform.root) == false) {
                    if (col.transform.root.GetComponent<HealthComponent>() != null) {
                        bool destroyed = col.transform.root.GetComponent<HealthComponent>().AddDamage(impactDamage * ((impactDamageRange - Vector3.Distance(pos, col.transform.position)) / impactDamageRange));

                        // Force goes only to rigidbodies under this collider, not to the whole
                        // tower.
                        foreach (Rigidbody rb in col.GetComponentsInChildren<Rigidbody>()) {
                            rb.AddExplosionForce(500, pos, impactDamageRange, explosionUpForce * 0.5f);
                        }

                        hitEnemies.Add(col.transform.root);
                        if (isFromPlayer && !destroyed) {
                            EndGamePanel.buildingDestructions++;
                        }
                    }
                }
                else if (col.transform.tag == "GlassWindow") {
                    List<Rigidbody> window = new List<Rigidbody>();
                    // If the collider has no GlassWindow, ?. skips the call and window stays the
                    // empty list, so no force is applied.
                    col.transform.GetComponent<GlassWindow>()?.DestroyWindowAndReturnParts(out window);
                    for (int i = 0; i < window.Count; i++) {
                        window[i].AddExplosionForce(500, pos, impactDamageRange, explosionUpForce * 0.5f);
                    }
                }
                else if (col.transform.root.tag == "Vehicle" || col.transform.root.tag == "Ship" || col.transform.root.tag == "AirVehicle" || col.transform.root.tag == "WarPlane") {
                    //Damage nearby vehicles
                    if (hitEnemies.Contains(col.transform.root) == false) {
                        health = col.transform.root.GetComponent<HealthComponent>();
                        if (health != null) {
                            health.AddDamage(impactDamage); //Usually instakill
                            hitEnemies.Add(col.transform.root);
                        }
                    }
                }
            }
        }

        DamageSphere sphere = gameObject.GetComponent<DamageSphere>();
        // Runs whether or not createShockwave is set.
        if (sphere != null) {
            sphere.deactivated = false;
        }

        if (soundClip != null) {
            // The sound plays from a separate object at the blast position so it outlives the
            // grenade's own destruction below.
            GameObject audioSourceObj = new GameObject("AudioSource");
            audioSourceObj.transform.position = gameObject.transform.position;
            AudioSource audioSource = audioSourceObj.AddComponent<AudioSource>();
            audioSource.clip = soundClip;
            audioSource.volume = soundVolume * Settings.soundEffectVolume;
            audioSource.loop = loopSound;
            audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
            // A spatialBlend of 1 makes the sound fully 3D, so it fades logarithmically with
            // distance out to soundRange.
            audioSource.spatialBlend = 1;
            audioSource.maxDistance = soundRange;
            audioSource.Play();
            // Looping sounds stop when their object is destroyed after soundDuration. Others are
            // destroyed after 1.1 times the clip length, e.g. 2.2 s for a 2 s clip.
            if (loopSound) {
                Destroy(audioSourceObj, soundDuration);
            }
            else {
                //fallback
                Destroy(audioSourceObj, soundClip.length * 1.1f);
            }
        }

        // Handlers run before Destroy, and Destroy is deferred to the end of the frame, so the
        // grenade is still usable inside them.
        if (onExplode != null) {
            onExplode();
        }
        if (destroyGameObject) {
            Destroy(gameObject);
        }
    }
}
