/*
 * Drives a standing, non-combat character. Start attaches its hand-held items, applies per-bone
 * and armature offsets and starts its configured animations. LateUpdate re-applies the bone
 * offsets every frame and watches for damage or a nearby AI target. Either trigger calls Flee,
 * which drops the items as physics objects, undoes the offsets and sends the pathfinding agent
 * away in steps chosen by SetFleeTarget. isFleeing switches between the posed and fleeing
 * branches, and no method here clears it. The movement agent is added only after the battle is
 * prepared, and death drops the items and removes this component.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PassiveUnitController : MonoBehaviour
{

    /// <summary>
    /// Read in Start and every frame. Its boneModifications entries are also written to: bone and
    /// originalY in Start, and yModification in ResetPose.
    /// </summary>
    public UnitAsset.PassiveUnitSettings settings;

    private Animator an;

    private CharacterHelpComponent helpComponent;

    private AnimationHelper animHelper;

    private AI ai;

    private HealthComponent hc;

    private bool isFleeing;

    /// <summary>
    /// Guards AddLandMovementAgent so it runs once, on the first LateUpdate after the battle is
    /// prepared.
    /// </summary>
    private bool agentCreated;

    private Vector3 fleeDirection;

    private const float fleeDistance = 5f;

    /// <summary>
    /// Makes Flee undo the armature offset from Start at most once, however often Flee is called.
    /// </summary>
    private bool resetArmature;

    /// <summary>
    /// Items spawned in Start. ResetEquipment empties this list, so later calls find nothing to
    /// drop.
    /// </summary>
    private List<GameObject> equipment = new List<GameObject>();

    /// <summary>
    /// Per-bone height override. bone and originalY are filled at runtime and not serialized, so
    /// only boneName and yModification come from data.
    /// </summary>
    [Serializable]
    public class BoneModification
    {
        public string boneName;

        [NonSerialized]
        public Transform bone;

        public float yModification;

        [NonSerialized]
        public float originalY;

        /// <summary>
        /// Copies only the serialized fields, so the clone's bone is null and originalY is 0 until
        /// they are set again as in Start.
        /// </summary>
        internal PassiveUnitController.BoneModification Clone()
        {
            return new PassiveUnitController.BoneModification()
            {
                boneName = this.boneName,
                yModification = this.yModification
            };
        }
    }

    private void Start()
    {
        this.an = base.gameObject.GetComponent<Animator>();
        this.helpComponent = base.gameObject.GetComponent<CharacterHelpComponent>();
        this.animHelper = base.gameObject.GetComponent<AnimationHelper>();
        this.ai = base.gameObject.GetComponent<AI>();
        PassiveUnitEquipment passiveUnitEquipment;
        if (this.settings.boneModifications != null)
        {
            for (int i = 0; i < this.settings.boneModifications.Length; i++)
            {
                // Bones are resolved here, before originalY is captured further down, because that
                // loop and LateUpdate read bone directly.
                this.settings.boneModifications[i].bone = UnitArmorizer.GetBone(base.gameObject, this.settings.boneModifications[i].boneName);
            }
        }
        this.hc = base.gameObject.GetComponent<HealthComponent>();
        passiveUnitEquipment = null;
        // Each prefab must carry a PassiveUnitEquipment whose localPosition and localRotation
        // (Euler degrees) place it after SetParent. The three prefabs go to the right hand, the
        // left hand and the unit root.
        if (this.settings.rightHandItemPrefab != null)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.settings.rightHandItemPrefab);
            gameObject.transform.SetParent(this.animHelper.rightHand_end);
            passiveUnitEquipment = gameObject.GetComponent<PassiveUnitEquipment>();
            gameObject.transform.localPosition = passiveUnitEquipment.localPosition;
            gameObject.transform.localRotation = Quaternion.Euler(passiveUnitEquipment.localRotation);
            this.equipment.Add(gameObject);
        }
        if (this.settings.leftHandItemPrefab != null)
        {
            GameObject gameObject1 = UnityEngine.Object.Instantiate<GameObject>(this.settings.leftHandItemPrefab);
            gameObject1.transform.SetParent(this.animHelper.leftHand_end);
            passiveUnitEquipment = gameObject1.GetComponent<PassiveUnitEquipment>();
            gameObject1.transform.localPosition = passiveUnitEquipment.localPosition;
            gameObject1.transform.localRotation = Quaternion.Euler(passiveUnitEquipment.localRotation);
            this.equipment.Add(gameObject1);
        }
        if (this.settings.noneHandItemPrefab != null)
        {
            GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.settings.noneHandItemPrefab);
            gameObject2.transform.SetParent(base.transform);
            passiveUnitEquipment = gameObject2.GetComponent<PassiveUnitEquipment>();
            gameObject2.transform.localPosition = passiveUnitEquipment.localPosition;
            gameObject2.transform.localRotation = Quaternion.Euler(passiveUnitEquipment.localRotation);
            this.equipment.Add(gameObject2);
        }
        // animationName plays on layer 1. legAnimationName, when non-empty, plays on layer 0, the
        // same layer LateUpdate checks for Legs_Idle and Legs_Walk.
        this.an.Play(this.settings.animationName, 1);
        if (this.settings.legAnimationName != "")
        {
            this.an.Play(this.settings.legAnimationName, 0);
        }
        // On death the items fall as physics objects and this component removes itself, so
        // LateUpdate stops driving the body.
        this.hc.onKill += () => {
            this.ResetEquipment();
            UnityEngine.Object.Destroy(this);
        };
        // Shifts and rotates the Armature child by the configured offsets; Flee and ResetPose
        // apply the inverse.
        if (this.settings.modifyArmature)
        {
            Transform transforms = base.transform.Find("Armature");
            if (transforms != null)
            {
                transforms.localPosition = transforms.localPosition + this.settings.armaturePositionOffset;
                transforms.Rotate(this.settings.armatureRotationOffset, Space.World);
            }
        }
        for (int j = 0; this.settings.boneModifications != null && j < this.settings.boneModifications.Length; j++)
        {
            // originalY stores the bone's current local z, the value restored when fleeing or
            // resetting.
            this.settings.boneModifications[j].originalY = this.settings.boneModifications[j].bone.localPosition.z;
        }
        if (GameManager.IsCustomBattleEditor)
        {
            base.tag = "Untagged";
        }
    }

    private void LateUpdate()
    {
        if (!this.agentCreated && this.ai != null && CustomBattleRuntime.BattlePrepared)
        {
            this.ai.AddLandMovementAgent();
            this.agentCreated = true;
        }
        // This runs in LateUpdate, after the Animator has posed the skeleton, so the written z
        // overrides the animation each frame. While posed, z = yModification / 100, so 12 gives
        // 0.12; while fleeing, z goes back to originalY.
        for (int i = 0; this.settings.boneModifications != null && i < this.settings.boneModifications.Length; i++)
        {
            Vector3 vector3 = this.settings.boneModifications[i].bone.localPosition;
            if (!this.isFleeing)
            {
                vector3.z = this.settings.boneModifications[i].yModification / 100f;
            }
            else
            {
                vector3.z = this.settings.boneModifications[i].originalY;
            }
            this.settings.boneModifications[i].bone.localPosition = vector3;
        }
        // Without an AI the unit only keeps its pose and never flees.
        if (this.ai == null)
        {
            return;
        }
        if (this.isFleeing)
        {
            // Without a path nothing is updated this frame, but the method still returns, so Flee
            // is not triggered again.
            if (this.ai.agent.HasPath)
            {
                // Within 0.25 units of the goal the unit stands idle. Between 0.25 and 1 it picks
                // a new point 5 units further along fleeDirection so it keeps moving, and it walks
                // meanwhile. Near the terrain edge SetFleeTarget sets nothing, so the unit
                // eventually stops.
                if (this.ai.agent.RemainingDistance <= 0.25f)
                {
                    if (!this.an.GetCurrentAnimatorStateInfo(0).IsName("Legs_Idle"))
                    {
                        this.an.Play("Legs_Idle", 0);
                    }
                }
                else
                {
                    if (this.ai.agent.RemainingDistance < 1f)
                    {
                        this.SetFleeTarget();
                    }
                    if (!this.an.GetCurrentAnimatorStateInfo(0).IsName("Legs_Walk"))
                    {
                        this.an.Play("Legs_Walk", 0);
                    }
                }
            }
            return;
        }
        if (!this.settings.cantFlee)
        {
            // Any damage (health below full) starts a flight from a random point within one unit
            // on x and z, giving a random direction. A target closer than 7 units starts a flight
            // straight away from it. If both apply, the second call sets the final direction.
            if (this.hc.NormalizedHealth < 1f)
            {
                this.Flee(base.transform.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)));
            }
            if (this.ai != null && this.ai.Target != null && Vector3.Distance(this.ai.Target.transform.position, base.transform.position) < 7f)
            {
                this.Flee(this.ai.Target.transform.position);
            }
        }
    }

    private void Flee(Vector3 targetPos)
    {
        if (this.settings.cantFlee || this.ai == null)
        {
            return;
        }
        this.isFleeing = true;
        this.ResetEquipment();
        // Points away from targetPos. y is zeroed after normalizing, so a height difference leaves
        // a horizontal vector shorter than 1 and a step shorter than 5 units.
        this.fleeDirection = -(targetPos - base.transform.position).normalized;
        this.fleeDirection.y = 0f;
        this.SetFleeTarget();
        this.ai.agent.IsStopped = false;
        this.ai.agent.speed = this.ai.movementSpeed;
        this.an.CrossFade("Legs_Idle", 0.3f);
        this.an.CrossFade("Body_PassiveUnit_HandsUp", 0.3f);
        // Restores bone z immediately instead of waiting for LateUpdate's fleeing branch.
        for (int i = 0; this.settings.boneModifications != null && i < this.settings.boneModifications.Length; i++)
        {
            Vector3 vector3 = this.settings.boneModifications[i].bone.localPosition;
            vector3.z = this.settings.boneModifications[i].originalY;
            this.settings.boneModifications[i].bone.localPosition = vector3;
        }
        if (!this.resetArmature)
        {
            this.resetArmature = true;
            if (this.settings.modifyArmature)
            {
                Transform transforms = base.transform.Find("Armature");
                if (transforms != null)
                {
                    transforms.localPosition = transforms.localPosition - this.settings.armaturePositionOffset;
                    transforms.Rotate(-this.settings.armatureRotationOffset, Space.World);
                }
            }
        }
    }

    private void SetFleeTarget()
    {
        if (this.ai == null)
        {
            return;
        }
        // No destination is set without a heightmap, or when the point 5 units along fleeDirection
        // lies outside 0 to (int)CurrentTerrainSize * 3 on x or z. In that case the agent keeps
        // its previous destination. Inside those bounds, y is snapped to the heightmap.
        if (RandomEnvironmentGenerator.CurrentHeightmap != null)
        {
            Vector3 vector3 = base.transform.position + this.fleeDirection * 5f;
            if (vector3.x >= 0f && vector3.x <= (int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3 && vector3.z >= 0f && vector3.z <= (int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3)
            {
                float mainRoadHeight = RandomEnvironmentGenerator.CurrentHeightmap.GetExactHeight(vector3.x, vector3.z);
                vector3.y = mainRoadHeight;
                this.ai.agent.SetDestination(vector3, false);
            }
        }
    }

    /// <summary>
    /// Returns the unit to its unmodified pose. yModification is set to originalY * 100 so that
    /// LateUpdate's division by 100 reproduces the original z: originalY 0.05 gives 5, which gives
    /// back 0.05.
    /// </summary>
    public void ResetPose()
    {
        this.an.CrossFade("Legs_Idle", 0.3f);
        this.an.CrossFade("Body_PassiveUnit_HandsUp", 0.3f);
        this.ResetEquipment();
        for (int i = 0; this.settings.boneModifications != null && i < this.settings.boneModifications.Length; i++)
        {
            Vector3 vector3 = this.settings.boneModifications[i].bone.localPosition;
            this.settings.boneModifications[i].yModification = this.settings.boneModifications[i].originalY * 100f;
            vector3.z = this.settings.boneModifications[i].originalY;
            this.settings.boneModifications[i].bone.localPosition = vector3;
        }
        if (this.settings.modifyArmature)
        {
            Transform transforms = base.transform.Find("Armature");
            if (transforms != null)
            {
                transforms.localPosition = transforms.localPosition - this.settings.armaturePositionOffset;
                transforms.Rotate(-this.settings.armatureRotationOffset, Space.World);
            }
        }
    }

    /// <summary>
    /// Walks the list backwards. Each item gets a convex MeshCollider built from its MeshFilter
    /// mesh (Unity requires convex mesh colliders on non-kinematic rigidbodies) and a Rigidbody. It
    /// is then detached so it falls freely and destroyed after a random time between
    /// DespawnData.minObjectTime and maxObjectTime. Every item needs a MeshFilter.
    /// </summary>
    private void ResetEquipment()
    {
        for (int i = this.equipment.Count - 1; i >= 0; i--)
        {
            MeshCollider meshCollider = this.equipment[i].AddComponent<MeshCollider>();
            meshCollider.sharedMesh = this.equipment[i].GetComponent<MeshFilter>().sharedMesh;
            meshCollider.convex = true;
            this.equipment[i].AddComponent<Rigidbody>();
            this.equipment[i].transform.SetParent(null);
            UnityEngine.Object.Destroy(this.equipment[i], UnityEngine.Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
        }
        this.equipment.Clear();
    }
}
