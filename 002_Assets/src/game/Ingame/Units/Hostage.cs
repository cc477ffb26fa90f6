/*
 * Stays in place while captured and, once freed, follows the freeing player's trail. FreeUnit
 * clears captured, stores the player and registers the unit with UnitManagerV2. From then on
 * Update records the player's positions in a queue and walks through them whenever it is more than
 * 5 units from the player. SwitchState toggles waiting, which halts it and throws away the
 * recorded trail. To targeting code it acts as a target-only ITargeting, and it sits in
 * CharacterInteractionManager's list from Awake until OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using AncientWarfare3;
using AncientWarfare3.AW3AI;

public class Hostage : MonoBehaviour, ITargeting, IReceivableObject
{
    private UnitEquipment ue;
    private PassiveUnitController passiveUnitController;
    private Animator an;
    private HealthComponent hc;

    #region Getter
    public bool Captured
    {
        get { return captured; }
    }
    public bool Wait
    {
        get { return wait; }
    }
    #endregion Getter

    /// <summary>
    /// Hostages start captured, and Update does nothing until FreeUnit clears this.
    /// </summary>
    bool captured = true;
    bool wait;
    Transform player;
    Vector3 currentTargetPos;
    Vector3 lastPlayerPos;

    /// <summary>
    /// A breadcrumb trail of player positions, used up in the order they were recorded.
    /// </summary>
    readonly Queue<Vector3> playerPositions = new Queue<Vector3>();

    void Awake()
    {
        ue = gameObject.GetComponent<UnitEquipment>();
        passiveUnitController = gameObject.GetComponent<PassiveUnitController>();
        an = gameObject.GetComponent<Animator>();
        hc = gameObject.GetComponent<HealthComponent>();

        if (hc != null)
        {
            // On death only this component is destroyed, which runs OnDestroy and removes it from
            // the interaction list.
            hc.onKill += () => Destroy(this);
        }
        
        ((IReceivableObject)this).Register();
    }

    void Start()
    {
        gameObject.tag = "Hostage";
    }

    public void ChangeVisuals(CustomBattleData.CustomBattleObject.HostageData.HostageType type)
    {
        switch (type)
        {
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Naked:
                // Every case differs only in the fourth and fifth arguments; all the others stay
                // -1 or null.
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Medieval:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 37, 32, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Modern:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 1, 19, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.WWI:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 100, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.WWII:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 134, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.WildWest:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 245, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Future:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 175, 176, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Greek:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 199, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Roman:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 202, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Egyptian:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 196, -1, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.StoneAge:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 226, 227, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            case CustomBattleData.CustomBattleObject.HostageData.HostageType.Apocalypse:
                ue.data = new UnitEquipment.UnitEquipmentData(-1, -1, -1, 140, 141, -1, -1, -1, -1, -1, -1, null, -1, -1);
                break;
            default:
                // An unknown type keeps the existing equipment data, which is still flagged and
                // passed on below.
                print("Switch label missing!");
                break;
        }

        ue.data.ignoreAnimationController = true;
        // Called after the switch so it works on the newly chosen data.
        UnitArmorizer.ArmorizeUnit(gameObject);
    }

    void Update()
    {
        // The tag is written again on every frame, not only in Start.
        gameObject.tag = "Hostage";

        if (captured)
        {
            return;
        }
        // Dropping the trail keeps the hostage from retracing, after resuming, where the player
        // went in the meantime.
        if (wait)
        {
            playerPositions.Clear();
            return;
        }

        bool isWalking = false;

        if (player != null)
        {
            Vector3 p = player.position;

            // A point is recorded only once the player is more than 0.5 from the last recorded
            // one.
            if (Vector3.Distance(lastPlayerPos, p) > 0.5f)
            {
                playerPositions.Enqueue(p);
                lastPlayerPos = p;
            }

            Vector3 cp = transform.position;

            // Within 5 units of the player the hostage stands still.
            if (Vector3.Distance(cp, player.position) > 5f)
            {
                // pd is measured to the old target, so on a frame that takes a new point the
                // hostage moves only if it had stopped more than 0.25 short of the old one.
                float pd = Vector3.Distance(cp, currentTargetPos);

                // A zero target means none has been taken yet; with an empty queue the old target
                // is kept.
                if (currentTargetPos == default(Vector3) || pd < 0.5f)
                {
                    if (playerPositions.Count > 0)
                    {
                        currentTargetPos = playerPositions.Dequeue();
                    }
                }

                if (pd > 0.25f)
                {
                    Vector3 direction = currentTargetPos - cp;
                    transform.position += direction.normalized * Time.deltaTime * 5f;

                    direction.y = 0;
                    // Turning uses the flattened direction so the hostage stays upright.
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime * 5f);

                    isWalking = true;
                }
            }
        }

        if (!isWalking)
        {
            an.SetInteger("WalkingState", 0);
        }
        else
        {
            an.SetInteger("WalkingState", 2);
        }
    }

    public void SwitchState()
    {
        // currentTargetPos is kept, so after resuming the hostage first heads back to it.
        wait = !wait;
        an.SetInteger("WalkingState", 0);
    }

    public void FreeUnit(Transform player)
    {
        captured = false;
        passiveUnitController.ResetPose();
        this.player = player;

        // The unit joins the unit manager only when freed.
        UnitManagerV2.Instance.AddUnit(gameObject.GetComponent<Unit>());
    }

    #region ITargeting

    float ITargeting.FieldOfView
    {
        get { return 360; }
    }

    /// <summary>
    /// This and the other ITargeting members return fixed values, true here and elsewhere zero,
    /// false or defaults, so the hostage only ever serves as a target seen from all sides.
    /// </summary>
    bool ITargeting.IsTargetOnly
    {
        get { return true; }
    }

    bool ITargeting.CountAsUnit
    {
        get { return false; }
    }

    /// <summary>
    /// A position cache filled by UpdatePos and UpdatePosFor and read through CurrentPos; the local
    /// cp in Update is a separate variable.
    /// </summary>
    Vector3 cp;

    Vector3 ITargeting.CurrentPos
    {
        get { return cp; }
    }

    Vector3 ITargeting.CurrentForward
    {
        get { return default(Vector3); }
    }

    bool ITargeting.ClassificationChanged
    {
        get { return false; }
        set { }
    }

    UClassification ITargeting.CurrentClassification
    {
        get { return UClassification.Is_On_Terrain | UClassification.Is_Ancient_AI; }
    }

    TargetData ITargeting.CurrentTarget
    {
        get { return default(TargetData); }
    }

    float ITargeting.LastNoiseTimer
    {
        get { return 0; }
    }

    float ITargeting.LastNoiseRange
    {
        get { return 0; }
    }

    float ITargeting.LastDamageTimer
    {
        get { return 0; }
    }

    bool ITargeting.UseMinAttackRange
    {
        get { return false; }
    }

    float ITargeting.MinAttackDistance
    {
        get { return 0; }
    }

    float ITargeting.AttackDistance
    {
        get { return 0; }
    }

    float ITargeting.FollowDistance
    {
        get { return 0; }
    }

    bool ITargeting.TargetOwnFaction
    {
        get { return false; }
    }

    bool ITargeting.PrioritizeLowestHealth
    {
        get { return false; }
    }

    bool ITargeting.AlsoPrioritizeFullHealthTargets
    {
        get { return false; }
    }

    bool ITargeting.IsFlagBearer
    {
        get { return false; }
    }

    bool ITargeting.UseFlatDistanceDetection
    {
        get { return false; }
    }

    bool ITargeting.UseAngleDetection
    {
        get { return false; }
    }

    Vector2 ITargeting.AngleRange
    {
        get { return default(Vector2); }
    }

    int ITargeting.NodeArea
    {
        get { return 0; }
    }

    void ITargeting.UpdatePosFor()
    {
        // Unity's overloaded == is true once the object is destroyed, so a call through a stale
        // interface reference does nothing.
        if (this == null)
        {
            return;
        }

        cp = transform.position;
    }

    void ITargeting.UpdatePos()
    {
        if (this == null)
        {
            return;
        }

        cp = transform.position;
    }

    TClassification[] ITargeting.GetPriorityQueue()
    {
        return new TClassification[] { };
    }

    void ITargeting.SetTarget(TargetData data)
    {

    }
    #endregion

    #region IReceivableObject

    bool IReceivableObject.CanBeReceived()
    {
        return true;
    }

    IReceivableObjectType IReceivableObject.GetReceivableObjectType()
    {
        return IReceivableObjectType.Hostage;
    }

    Vector3 IReceivableObject.GetPosition()
    {
        // The interaction point sits two units above the pivot.
        return transform.position + Vector3.up * 2;
    }

    GameObject IReceivableObject.GetGameObject()
    {
        // The same destroyed-object check, so callers get null instead of a destroyed object.
        if (this == null)
        {
            return null;
        }

        return gameObject;
    }

    void IReceivableObject.Register()
    {
        CharacterInteractionManager.allObjects.Add(this);
    }

    void IReceivableObject.Unregister()
    {
        CharacterInteractionManager.allObjects.Remove(this);
    }

    bool IReceivableObject.CanGetAmmoFrom()
    {
        return false;
    }

    global::Tuple<BulletDatabase.Caliber, int> IReceivableObject.GetAmmo()
    {
        // Returns zero energy rounds; CanGetAmmoFrom already reports false.
        return new global::Tuple<BulletDatabase.Caliber, int>(BulletDatabase.Caliber._Energy, 0);
    }

    bool IReceivableObject.IsRaycastOnly()
    {
        return false;
    }

    #endregion IReceivableObject

    void OnDestroy()
    {
        ((IReceivableObject)this).Unregister();
    }
}
