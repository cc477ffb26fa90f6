/*
 * Turns a skinned character into a ragdoll and handles dismemberment. Awake chooses which renderer
 * set stays visible and clones the destroyed combined mesh. DestroyBodyPart then reweights that
 * clone through CutCombinedMesh, spawns blood, detaches the part and calls CreateCompleteRagdoll.
 * CreateCompleteRagdoll builds rigidbodies and joints and strips the movement, AI and root physics
 * components. CutJoint separately deletes triangles near fixed joint positions from a cloned mesh
 * and from the destroyed clone when one exists. The isRagdoll flag makes the ragdoll conversion
 * happen once, and dismemberedBones keeps every cut so each reweight reapplies all earlier ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CharacterBodyParts : MonoBehaviour
{
    public BodyPart[] bodyParts;
    public SkinnedMeshRenderer[] singlePartRenderer;
    public SkinnedMeshRenderer combinedRenderer;
    public Mesh destroyedCombinedMesh;
    /// <summary>
    /// Lazy clone of the combined renderer's mesh, made by the first CutJoint call, so triangle
    /// removal edits this copy rather than the shared mesh asset.
    /// </summary>
    private Mesh runtimeMeshInstance;
    /// <summary>
    /// Clone of destroyedCombinedMesh made in Awake; CutCombinedMesh edits its bone weights and
    /// puts it on the combined renderer.
    /// </summary>
    private Mesh destroyedCombinedMeshInstance;
    public Transform middleBone;
    public bool isAnimal;
    public bool dontCombine;
    public bool cantBleed;
    public bool dontTouch;
    /// <summary>
    /// Static and false by default; when it is set before Start, each character gets a
    /// SkinnedMeshCollider instead of relying on its per-part colliders.
    /// </summary>
    public static bool useSMC = false;
    public static readonly bool useVC = true;
	
    // ORDER IS IMPORTANT
    public enum CharacterJoint
    {
        LeftElbow,
        RightElbow,
        LeftKnee,
        RightKnee
    }

    /// <summary>
    /// Positions in mesh space that CutJointFromMesh compares against the combined mesh's vertices;
    /// there is one table for each CharacterJoint value.
    /// </summary>
    protected static readonly Vector3[] leftElbowVerts = {
        new Vector3(0.001460804f, 0.009423316f, 0.02457462f),
        new Vector3(0.001026271f, 0.009423316f, 0.02500916f),
        new Vector3(-0.001026271f, 0.009423316f, 0.02500916f),
        new Vector3(-0.001460804f, 0.009423316f, 0.02457462f),
        new Vector3(-0.001460804f, 0.009423316f, 0.02252208f),
        new Vector3(-0.001026271f, 0.009423316f, 0.02208754f),
        new Vector3(0.001460804f, 0.009423316f, 0.02252208f),
        new Vector3(0.001026271f, 0.009423316f, 0.02208754f)
    };

    protected static readonly Vector3[] rightElbowVerts = {
        new Vector3(0.001026271f, -0.00933272f, 0.02500916f),
        new Vector3(0.001460804f, -0.00933272f, 0.02457462f),
        new Vector3(-0.001026271f, -0.00933272f, 0.02500916f),
        new Vector3(-0.001460804f, -0.00933272f, 0.02457462f),
        new Vector3(-0.001460804f, -0.00933272f, 0.02252208f),
        new Vector3(-0.001026271f, -0.00933272f, 0.02208754f),
        new Vector3(0.001026271f, -0.00933272f, 0.02208754f),
        new Vector3(0.001460804f, -0.00933272f, 0.02252208f)
    };

    protected static readonly Vector3[] leftKneeVerts = {
        new Vector3(-0.001460804f, 0.0008139105f, 0.005870202f),
        new Vector3(-0.001026271f, 0.000379377f, 0.005870202f),
        new Vector3(0.001026271f, 0.000379377f, 0.005870202f),
        new Vector3(0.001460804f, 0.0008139105f, 0.005870202f),
        new Vector3(0.001460804f, 0.002866452f, 0.005870202f),
        new Vector3(0.001026271f, 0.003300986f, 0.005870202f),
        new Vector3(-0.001026271f, 0.003300986f, 0.005870202f),
        new Vector3(-0.001460804f, 0.002866452f, 0.005870202f)
    };

    protected static readonly Vector3[] rightKneeVerts = {
        new Vector3(-0.001460804f, -0.002837824f, 0.005870202f),
        new Vector3(-0.001026271f, -0.003272358f, 0.005870202f),
        new Vector3(-0.001460804f, -0.0007852828f, 0.005870202f),
        new Vector3(-0.001026271f, -0.0003507493f, 0.005870202f),
        new Vector3(0.001026271f, -0.0003507493f, 0.005870202f),
        new Vector3(0.001460804f, -0.0007852828f, 0.005870202f),
        new Vector3(0.001460804f, -0.002837824f, 0.005870202f),
        new Vector3(0.001026271f, -0.003272358f, 0.005870202f)
    };

    [HideInInspector]
    public List<ClothSkin> skinnedCloth = new List<ClothSkin>();

    /// <summary>
    /// Each dismembered part paired with the parent it had when it was cut; CutCombinedMesh
    /// reapplies every entry on each new cut.
    /// </summary>
    private List<(BodyPart, Transform)> dismemberedBones = new List<(BodyPart, Transform)>();

    public delegate void CreatedCompleteRagdoll();

    public event CreatedCompleteRagdoll onCreatedCompleteRagdoll;

    Animator an;
    bool isRagdoll;
    CharacterHelpComponent characterHelpComponent;
    AnimationHelper animHelper;
    Collider movementCollider;
    Rigidbody rb;
    Unit unit;

    /// <summary>
    /// Team remembered in Start during custom battles and passed to BloodManager once the Unit
    /// component is gone.
    /// </summary>
    Unit.UnitType lastType;

    HealthComponent hc;

    CharacterAnimationPolisher animPolisher;

    SkinnedMeshCollider smc;

    /// <summary>
    /// Delay before the ragdoll and its detached parts are destroyed, rolled once per character in
    /// Awake.
    /// </summary>
    float despawnTime;

    private void Awake()
    {
        an = gameObject.GetComponent<Animator>();
        animHelper = gameObject.GetComponent<AnimationHelper>();

        // dontTouch leaves both renderer setups as authored; otherwise dontCombine decides whether
        // the per-part renderers or the combined renderer is switched off.
        if (!dontTouch)
        {
            if (!dontCombine)
            {
                for (int i = 0; i < singlePartRenderer.Length; i++)
                {
                    singlePartRenderer[i].enabled = false;
                    singlePartRenderer[i].gameObject.SetActive(false);
                }
            }
            else
            {
                combinedRenderer.enabled = false;
                combinedRenderer.gameObject.SetActive(false);
            }
        }

        unit = gameObject.GetComponent<Unit>();
        movementCollider = gameObject.GetComponent<Collider>();
        rb = gameObject.GetComponent<Rigidbody>();
        characterHelpComponent = gameObject.GetComponent<CharacterHelpComponent>();
        hc = gameObject.GetComponent<HealthComponent>();
        animPolisher = gameObject.GetComponent<CharacterAnimationPolisher>();

        // Every body part gets the BodyPart tag, whatever tag it was authored with.
        for (int i = 0; i < bodyParts.Length; i++)
            bodyParts[i].tag = "BodyPart";

        if (destroyedCombinedMesh != null && useVC)
        {
            // Instantiate copies the mesh, so later bone-weight edits affect only this character.
            destroyedCombinedMeshInstance = Instantiate(destroyedCombinedMesh);
        }

        despawnTime = UnityEngine.Random.Range(DespawnData.minUnitTime, DespawnData.maxUnitTime);
    }

    private void Start()
    {
        if (useSMC)
        {
            smc = gameObject.AddComponent<SkinnedMeshCollider>();
            smc.gameObject.layer = LayerMask.NameToLayer("Character_ArmatureCollider");

            // The skinned collider takes over, so each part's own collider is switched off and
            // flagged with needsActivation.
            for(int i = 0; i < bodyParts.Length; i++)
            {
                if(bodyParts[i] != null && bodyParts[i].OwnCollider != null)
                {
                    bodyParts[i].OwnCollider.enabled = false;
                    bodyParts[i].needsActivation = true;
                }
            }
        }

        if (GameManager.IsCustomBattleRuntime)
        {
            lastType = unit.unitType;
        }
    }

    /// <summary>
    /// Hides every non-null per-part renderer and shows the combined one; it does nothing for
    /// dontTouch characters.
    /// </summary>
    public void UseCombinedRenderer()
    {
        if (dontTouch)
            return;

        for (int i = 0; i < singlePartRenderer.Length; i++)
        {
            if (singlePartRenderer[i] != null)
            {
                singlePartRenderer[i].enabled = false;
                singlePartRenderer[i].gameObject.SetActive(false);
            }
        }

        if (combinedRenderer != null)
        {
            combinedRenderer.enabled = true;
            combinedRenderer.gameObject.SetActive(true);
        }
    }

    public void CreateCompleteRagdoll()
    {
        // Later calls, such as those from DestroyBodyPart or DismemberRandom, return here once the
        // body is already a ragdoll.
        if (isRagdoll)
            return;

        isRagdoll = true;
        an.enabled = false;

        // Two passes, so every part has its rigidbody before any joint is created.
        for (int i = 0; i < bodyParts.Length; i++)
            bodyParts[i].CreateRigidbody();
        for (int i = 0; i < bodyParts.Length; i++)
            bodyParts[i].CreateCharacterJoint();

        if (!isAnimal)
            animHelper.DropCurrentWeapon();

        if (unit != null)
            Destroy(unit);
        // An AI character loses its agent and its AI; a character without AI loses its movement
        // controller instead.
        AI ai = gameObject.GetComponent<AI>();
        if (ai != null)
        {
            if (ai.agent != null)
                Destroy(ai.agent);
            Destroy(ai);
        }
        else
        {
            CharacterMovementController cmc = gameObject.GetComponent<CharacterMovementController>();
            if (cmc != null)
                Destroy(cmc);
        }
        if (useSMC)
        {
            if (smc != null)
                Destroy(smc);
        }
        // Only a player's tracked support item, weapons and shield are reset.
        if (!isAnimal && characterHelpComponent.isPlayer)
        {
            CharacterWeaponTracker cwt = gameObject.GetComponent<CharacterWeaponTracker>();
            if (cwt != null)
            {
                if (cwt.support != null)
                    cwt.support.ResetSupport();
                if (cwt.primaryWeapon != null)
                    cwt.primaryWeapon.ResetWeapon();
                if (cwt.secondaryWeapon != null)
                    cwt.secondaryWeapon.ResetWeapon();
                if (cwt.shield != null)
                    cwt.shield.ResetShield();
            }
        }
        if (animPolisher != null)
            Destroy(animPolisher);

        // Outside custom battles the body always despawns; inside them it despawns only when
        // Settings.noDespawn is off.
        if (!Settings.noDespawn || !GameManager.IsCustomBattleRuntime)
            Destroy(gameObject, despawnTime);

        // The movement collider and root rigidbody are removed, so the root no longer carries the
        // movement physics.
        Destroy(movementCollider);
        Destroy(rb);

        if (onCreatedCompleteRagdoll != null)
            onCreatedCompleteRagdoll();

        // Health is forced below zero only after subscribers to onCreatedCompleteRagdoll have run.
        if (hc != null)
            hc.ForceHealthSet(-1f, true);
    }

    public void DestroyBodyPart(GameObject part)
    {
        // With dismemberment disabled, a hit on any part simply ragdolls the whole body.
        if (!Settings.dismemberment)
        {
            CreateCompleteRagdoll();
            return;
        }

        // Only the first removable part whose GameObject matches is cut; if none match, nothing
        // happens, not even the ragdoll.
        for (int i = 0; i < bodyParts.Length; i++)
        {
            if (bodyParts[i] != null && bodyParts[i].removable && bodyParts[i].gameObject == part)
            {
                if (useVC)
                {
                    CutCombinedMesh(bodyParts[i]);
                }
				
                ShowPartMeshRenderer();

                bodyParts[i].addCharacterJoint = false;

                Transform t = bodyParts[i].transform.parent;

                // After the mesh cut, a part without a parent stops here, with no blood,
                // detachment or ragdoll.
                if (t == null) return;

                Vector3 pos = bodyParts[i].transform.localPosition;

                // Blood cluster position for RagdollHips
                if (t.name == "Armature" && middleBone != null)
                {
                    // A part sitting directly under the Armature root gets its blood on middleBone
                    // instead, at the part's world position converted into middleBone's local
                    // space.
                    t = middleBone;
                    pos = t.InverseTransformPoint(bodyParts[i].transform.position);
                }

                if (Settings.blood && !cantBleed)
                {
                    // Once an earlier ragdoll conversion has destroyed unit, this falls back to
                    // lastType; outside custom battles lastType is never assigned and keeps its
                    // default.
                    GameObject blood = BloodManager.GetBlood(unit != null ? unit.unitType : lastType);
                    blood.transform.SetParent(t.transform);
                    blood.transform.localPosition = pos;
                    blood.transform.localRotation = bodyParts[i].transform.localRotation;
                    blood.transform.localScale = new Vector3(1, 1, 1);
                    Destroy(blood, UnityEngine.Random.Range(DespawnData.minBloodTime, DespawnData.maxBloodTime));
                }

                // Unparenting the part and removing its joint free it from the skeleton before the
                // ragdoll is built.
                bodyParts[i].transform.SetParent(null);

                if (bodyParts[i].joint != null)
                {
                    Destroy(bodyParts[i].joint);
                }

                // A detached part despawns when noDespawn is off or GameManager.ForceDespawn is
                // set, independent of the custom battle check used for the body.
                if(!Settings.noDespawn || GameManager.ForceDespawn)
                    Destroy(bodyParts[i].gameObject, despawnTime);

                CreateCompleteRagdoll();
                break;
            }
        }
    }

    /// <summary>
    /// Only turns on updateWhenOffscreen, so the combined renderer keeps updating even when its
    /// bounds leave the view as detached parts move apart.
    /// </summary>
    public void ShowPartMeshRenderer()
    {
        combinedRenderer.updateWhenOffscreen = true;

    }

    /// <summary>
    /// Any type other than Blue gets the red material.
    /// </summary>
    public void ChangeMaterialBasedOnUnitType(Unit.UnitType type)
    {
        combinedRenderer.sharedMaterial = type == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
    }

    private void CutCombinedMesh(BodyPart part)
    {
        // Needs a detachGroup part, a destroyed-mesh clone and a combined renderer; if any is
        // missing it returns without recording the cut.
        if (!part.detachGroup)
            return;

        if (destroyedCombinedMeshInstance == null)
            return;

        if (combinedRenderer == null)
            return;

        // Attached cloth is cut for the same part first.
        for (int i = 0; i < skinnedCloth.Count; i++)
        {
            if (skinnedCloth[i] != null)
            {
                skinnedCloth[i].CutSkinnedCloth(part);
            }
        }
        // The parent is captured now, before DestroyBodyPart unparents the part.
        dismemberedBones.Add((part, part.transform.parent));

        var mesh = destroyedCombinedMeshInstance;
        var bones = combinedRenderer.bones;
        var bonesWeights = mesh.boneWeights;
        // colors is indexed with the bone-weight index, so the mesh must carry one vertex color
        // per vertex.
        var colors = mesh.colors;

        // Apply weight cut on bone combination
        for (int i = 0; i < dismemberedBones.Count; i++)
        {
            // Parts that have since been destroyed are skipped.
            if ((dismemberedBones[i].Item1) == null)
                continue;

            // bone0 is the part's bone and bone1 its former parent, both as indices into the
            // renderer's bone array.
            int bone0 = Array.IndexOf(bones, dismemberedBones[i].Item1.transform);
            int bone1 = Array.IndexOf(bones, dismemberedBones[i].Item2);
            Color group = dismemberedBones[i].Item1.vertexGroup;

            // Only vertices weighted between exactly these two bones, in either slot order,
            // change. A vertex whose color equals the part's vertexGroup goes fully to the part
            // bone, and any other goes fully to the parent. For example, with boneIndex0 = bone1,
            // boneIndex1 = bone0 and a matching color, the result is weight0 = 0 and weight1 = 1,
            // so the vertex follows the part.
            for (int u = 0; u < bonesWeights.Length; u++)
            {
                if (bonesWeights[u].boneIndex0 == bone0 && bonesWeights[u].boneIndex1 == bone1)
                {
                    bonesWeights[u].weight1 = colors[u] == group ? 0 : 1;
                    bonesWeights[u].weight0 = colors[u] == group ? 1 : 0;
                }
                if (bonesWeights[u].boneIndex1 == bone0 && bonesWeights[u].boneIndex0 == bone1)
                {
                    bonesWeights[u].weight0 = colors[u] == group ? 0 : 1;
                    bonesWeights[u].weight1 = colors[u] == group ? 1 : 0;
                }
            }
        }

        // Mesh.boneWeights hands out a copy, so the edited array has to be written back and the
        // mesh reassigned before the renderer uses it.
        mesh.boneWeights = bonesWeights;
        combinedRenderer.sharedMesh = mesh;

        // The SuperInvoke callback turns forced per-render matrix recalculation back off, after
        // first checking that the renderer still exists.
        combinedRenderer.forceMatrixRecalculationPerRender = true;
        this.SuperInvoke(() =>
        {
            if (combinedRenderer != null)
                combinedRenderer.forceMatrixRecalculationPerRender = false;
        }, 2);
    }

    /// <summary>
    /// Zerstört alle Vertex aus einem Mesh welche einem bestimmten Joint angehören.
    /// 
    /// joint: Das Joint das entfernt werden soll
    /// </summary>
    public void CutJoint(CharacterJoint joint)
    {
        SkinnedMeshRenderer smr = combinedRenderer;
        // The clone is taken from whatever mesh the renderer shows at the first call and is reused
        // by every later call.
        if (runtimeMeshInstance == null)
        {
            runtimeMeshInstance = Instantiate(smr.sharedMesh);
        }
        Mesh mesh = runtimeMeshInstance;

        CutJointFromMesh(mesh, joint);
        // The destroyed clone gets the same cut, so a later swap to it keeps the hole.
        if (destroyedCombinedMeshInstance != null)
        {
            CutJointFromMesh(destroyedCombinedMeshInstance, joint);
        }
        // If a dismemberment has already put the destroyed clone on the renderer, it stays there,
        // already cut above.
        if (smr.sharedMesh != destroyedCombinedMeshInstance)
            smr.sharedMesh = mesh;
    }

    /// <summary>
    /// Deletes every triangle that uses a vertex within about 0.00045 of any listed joint position.
    /// The vertices stay and only the index list shrinks. An unknown joint prints a message and
    /// leaves the mesh unchanged.
    /// </summary>
    private void CutJointFromMesh(Mesh m, CharacterJoint joint)
    {
        Vector3[] jointVerts;
        switch (joint)
        {
            case CharacterJoint.LeftElbow:
                jointVerts = leftElbowVerts;
                break;
            case CharacterJoint.RightElbow:
                jointVerts = rightElbowVerts;
                break;
            case CharacterJoint.LeftKnee:
                jointVerts = leftKneeVerts;
                break;
            case CharacterJoint.RightKnee:
                jointVerts = rightKneeVerts;
                break;

            default:
                print("Missing switch label!");
                return;
        }

        Vector3[] vertices = m.vertices;
        List<int> triangles = m.triangles.ToList();

        int jLength = jointVerts.Length;
        int vLength = vertices.Length;
        int tLength = triangles.Count;
        // List of Triangles as 3-Tuple starting from triangle[0]
        for (int i = 0; i < jLength; i++)
        {
            for (int u = 0; u < vLength; u++)
            {
                if ((vertices[u] - jointVerts[i]).sqrMagnitude < 0.0000002f)
                {
                    // tLength follows the shrinking list; after a removal, e is stepped back so
                    // the triangle that moved into slot e is tested as well.
                    for (int e = 0; e <= tLength - 3; e += 3)
                    {
                        if (triangles[e] == u || triangles[e + 1] == u || triangles[e + 2] == u)
                        {
                            triangles.RemoveAt(e + 2);
                            triangles.RemoveAt(e + 1);
                            triangles.RemoveAt(e);
                            e -= 3;
                            tLength -= 3;
                        }
                    }
                }

            }
        }


        // Assigning the array replaces the mesh's index data with the reduced list.
        m.triangles = triangles.ToArray();
    }

    /// <summary>
    /// Picks count random parts, and repeats are possible; Random.Range excludes its upper bound,
    /// so indices stay valid. Any exception, such as one from a null entry, is swallowed. Because
    /// the first cut ragdolls the body, later picks only detach further parts.
    /// </summary>
    public void DismemberRandom(int count)
    {
        for (int i = 0; i < count; i++)
        {
            try
            {
                DestroyBodyPart(bodyParts[UnityEngine.Random.Range(0, bodyParts.Length)].gameObject);
            }
            catch
            {
            }
        }
    }
}
