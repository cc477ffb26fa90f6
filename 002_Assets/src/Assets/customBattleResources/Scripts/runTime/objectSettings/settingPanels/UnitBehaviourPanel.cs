/*
 * Edits the behaviour settings (mode, attack range, skill and patrol waypoints) of the units
 * selected in the custom battle editor. Activate filters the selection down to units that can take
 * a behaviour. It then either loads the first unit's values into the controls or, when the units'
 * modes differ, shows the error panel until Merge or Paste resolves it. Every control writes
 * straight into each selected unit's behaviour, while the waypoint markers and lines in the scene
 * are drawn from the first unit only. Waypoint placement starts from a slot button, follows the
 * cursor in Update and is committed by a left click.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using static CustomBattleData.CustomBattleObject;

public class UnitBehaviourPanel : EditorObjectSettingsPanel
{
    public ToggleButtonSwitch behaviourSwitch;
    public Text descriptionText;

    public ToggleButtonSwitch attackRangeSwitch;
    public Slider skillSlider;

    public GameObject[] behaviourPanels;
    /// <summary>
    /// Target panel height for each behaviour mode, indexed by behaviourSwitch.SelectedIndex;
    /// Update eases the panel toward it.
    /// </summary>
    public float[] behaviourHeights;
    
    //patrol behavior panel
    [Header("PatrolBehaviourPanel")]
    public Button[] wayPointButtons;
    public Button[] wayPointDeleteButtons;
    public ToggleButtonSwitch movementSwitch;

    //other ui
    [Header("Other")]
    public Color blueUIColor;
    public Color greyUIColor;
    public GameObject wayPointPrefab;

    /// <summary>
    /// Waypoint slot chosen by the last slot button click; SetWaypoint writes the clicked point
    /// into this slot.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Preview marker that follows the cursor; while it exists, Update treats the panel as being in
    /// placement mode.
    /// </summary>
    private GameObject currentWaypoint;
    RectTransform rt;

    //behaviourdata
    List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();
    private bool isPlacingWaypoint;
    public bool IsPlacingWaypoint { get { return isPlacingWaypoint; } }
    /// <summary>
    /// Seconds left during which skill slider changes are not written to units, so
    /// UpdateVisualsFromUnit's own slider assignment does not overwrite every selected unit's
    /// skill.
    /// </summary>
    private float dontUpdateSkillSlider;

    /// <summary>
    /// Markers spawned by DrawWaypoints for the first unit's waypoints; line segments are parented
    /// to them, so destroying a marker also removes its line.
    /// </summary>
    List<GameObject> sceneWaypoints = new List<GameObject>();

    protected override void Init() {
        behaviourSwitch.dontAutoSet = true;
        attackRangeSwitch.dontAutoSet = true;
        movementSwitch.dontAutoSet = true;

        rt = gameObject.GetComponent<RectTransform>();

        behaviourSwitch.onValueChanged += delegate { BehaviourSwitchChanged(); };
        // Runs once while the unit list is still empty, so it only sets the description and the
        // visible sub-panel.
        BehaviourSwitchChanged();
        for (int i = 0; i < wayPointButtons.Length; i++) {
            // Copies the loop variable so each listener keeps its own slot; a closure over i would
            // see the loop's final value.
            int index = i;
            wayPointButtons[i].onClick.AddListener(delegate {
                currentIndex = index;
                // A second slot click while a preview exists only retargets the slot instead of
                // spawning another marker.
                if (currentWaypoint == null) {
                    currentWaypoint = Instantiate(wayPointPrefab);
                }
            });

            wayPointDeleteButtons[i].onClick.AddListener(delegate {
                DeleteWaypoint(index);
            });
        }

        attackRangeSwitch.onValueChanged += delegate {
            for (int i = 0; i < units.Count; i++) {
                // The switch index is cast straight to AttackRange, so the switch order must match
                // the enum order; both range circles are then resized to the new range.
                units[i].behaviour.attackRange = (UnitBehaviour.AttackRange)attackRangeSwitch.SelectedIndex;
                if (units[i].rangeCircle != null) {
                    units[i].rangeCircle.SetRange(CustomBattleEditor.CalcUnitAttackRange(units[i], true));
                }
                if (units[i].followRangeCircle != null) {
                    units[i].followRangeCircle.SetRange(CustomBattleEditor.CalcUnitAttackRange(units[i],false));
                }
            }
        };

        movementSwitch.onValueChanged += delegate {
            for (int i = 0; i < units.Count; i++) {
                units[i].behaviour.repeat = movementSwitch.SelectedIndex != 0;   
            }
            // Redrawn because the closing segment from the last marker to the first depends on
            // repeat.
            DrawWaypoints();
        };
        skillSlider.onValueChanged.AddListener(delegate (float f) {
            // Ignores changes while the countdown set by UpdateVisualsFromUnit is still running.
            if(dontUpdateSkillSlider <= 0) {
                for (int i = 0; i < units.Count; i++) {
                    units[i].behaviour.skill = skillSlider.value;
                }
            }
        });
    }

    void Update() {
        if (ErrorPanelActive) {
            return;
        }
        // Eases the panel's height toward the selected mode's height each frame, at a rate of
        // Time.deltaTime * 10.
        float h = behaviourHeights[Mathp.Clamp(behaviourSwitch.SelectedIndex, 0, behaviourHeights.Length)];
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathp.Lerp(rt.sizeDelta.y, h, Time.deltaTime * 10));

        if(dontUpdateSkillSlider > 0) {
            dontUpdateSkillSlider -= Time.deltaTime;
        }

        // Placement mode: the preview sticks to whatever is hit under the cursor on the
        // TerrainPlane or PlacementLayer layers within 100 units, and a left click destroys the
        // preview and stores the hit point in the chosen slot.
        if (currentWaypoint != null) {
            CustomBattleEditor.Instance.pauseMenuTimer = 0.2f;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100, LayerMask.GetMask("TerrainPlane", "PlacementLayer"))) {
                isPlacingWaypoint = true;
                currentWaypoint.transform.position = hit.point;
                if (Input.GetKeyDown(KeyCode.Mouse0)) {
                    Destroy(currentWaypoint);
                    SetWaypoint(currentIndex, hit.point);
                }
            }
            // Escape cancels placement without storing anything; the flag is cleared through
            // SuperInvoke with a 0.05 argument rather than at once.
            if (Input.GetKeyDown(KeyCode.Escape)) {
                Destroy(currentWaypoint);
                this.SuperInvoke(delegate {
                    isPlacingWaypoint = false;
                }, 0.05f);
            }
        }
        // Any left button release clears the flag the same way, which ends the placement state
        // after a committing click.
        if (Input.GetKeyUp(KeyCode.Mouse0)) {
            this.SuperInvoke(delegate {
                isPlacingWaypoint = false;
            }, 0.05f);
        }
    }

    /// <summary>
    /// Refreshes the panel for a new selection; with no editor instance or an empty selection, the
    /// panel hides itself.
    /// </summary>
    protected override void Activate(List<GameObject> selectedUnits) {
        if (CustomBattleEditor.Instance == null || selectedUnits.Count == 0) {
            behaviourSwitch.dontAutoSet = true;
            attackRangeSwitch.dontAutoSet = true;
            movementSwitch.dontAutoSet = true;
            gameObject.SetActive(false);
            return;
        }
        units.Clear();
        selectedUnits.ForEach(delegate (GameObject n) {
            units.Add(n.GetComponent<CustomBattleEditorUnit>());
        });

        // Walks backwards so that RemoveAt does not skip the element after a removed one. Objects,
        // air vehicles, war planes, ships, untyped units and units with id -1 or -6 are dropped,
        // and remaining units without a behaviour get a new one.
        for (int i = units.Count - 1; i >= 0; i--) {
            if (units[i].isObject || units[i].GetComponent<AirVehicle>() != null ||
                units[i].GetComponent<WarPlane>() != null || units[i].tag == "Ship" || units[i].unitType == Unit.UnitType.None ||
                units[i].id == -1 || units[i].id == -6) {
                units.RemoveAt(i);
            } else if (units[i].behaviour == null) {
                units[i].behaviour = new UnitBehaviour();
            }
        }

        if (units.Count == 0) {
            gameObject.SetActive(false);
            return;
        }

        // The switches can show only one mode. A mixed selection, for example two Guard units and
        // one Patrol unit, therefore shows the error panel until Merge or Paste makes the modes
        // equal.
        if (units.Count > 0 && !units.All(delegate (CustomBattleEditorUnit n) { return n.behaviour.behaviourType == units[0].behaviour.behaviourType; })) {
            ShowErrorPanel();
        } else {
            HideErrorPanel();
            UpdateVisualsFromUnit(units[0]);
        }
    }

    /// <summary>
    /// Applies the selected mode: updates the description, shows only the sub-panel at the same
    /// index, and writes the mode to every selected unit.
    /// </summary>
    void BehaviourSwitchChanged() {
        if (behaviourSwitch.SelectedIndex == 0) {
            descriptionText.text = "Default mode\nUnits will move slower towards far targets if they are allowed to. They will attack units in the selected attack range.";
        } else if (behaviourSwitch.SelectedIndex == 1) {
            descriptionText.text = "Guard mode\nUnits will stay at their position. They will attack units in the selected attack range.";
        } else if (behaviourSwitch.SelectedIndex == 2) {
            descriptionText.text = "Patrol mode\nUnits will patrol between their waypoints. They will attack units in the selected attack range.";
        }
        for (int i = 0; i < behaviourPanels.Length; i++) {
            if (i == behaviourSwitch.SelectedIndex) {
                behaviourPanels[i].SetActive(true);
            } else {
                behaviourPanels[i].SetActive(false);
            }
        }

        for (int i = 0; i < units.Count; i++) {
            units[i].behaviour.behaviourType = (UnitBehaviour.BehaviourType)behaviourSwitch.SelectedIndex;
            if (units[i].behaviour.behaviourType == UnitBehaviour.BehaviourType.Patrol) {
                // Patrol units get ten empty slots on first use; a zero vector marks an unused
                // slot throughout this class.
                if(units[i].behaviour.wayPoints == null) {
                    units[i].behaviour.wayPoints = new SerializableVector3[10];
                }
                DrawWaypoints();
            }

            // Non-default modes show a second, follow range circle, which is created only when the
            // follow and attack distances differ; Default mode removes it.
            if (units[i].behaviour.behaviourType != UnitBehaviour.BehaviourType.Default) {
                if(units[i].followRangeCircle == null && units[i].followDistance != units[i].attackDistance) {
                    CustomBattleEditor.Instance.CreateRangeCircle(units[i], false);
                }
                if (units[i].followRangeCircle != null) {
                    units[i].followRangeCircle.SetRange(CustomBattleEditor.CalcUnitAttackRange(units[i], false));
                }
            } else if (units[i].followRangeCircle != null) {
                Destroy(units[i].followRangeCircle.gameObject);
            }
        }
    }

    void UpdateVisualsFromUnit(CustomBattleEditorUnit unit) {
        // Starts the 0.1 second skill slider lock before the controls are set from the unit.
        dontUpdateSkillSlider = 0.1f;
        behaviourSwitch.SelectedIndex = (int)unit.behaviour.behaviourType;
        attackRangeSwitch.SelectedIndex = (int)unit.behaviour.attackRange;
        movementSwitch.SelectedIndex = unit.behaviour.repeat ? 1 : 0;
        skillSlider.value = unit.behaviour.skill;

        DrawWaypointUI(unit);
    }

    /// <summary>
    /// Colours each slot button blue when the unit has a non-zero point in that slot and grey
    /// otherwise; outside Patrol mode, all buttons are grey.
    /// </summary>
    void DrawWaypointUI(CustomBattleEditorUnit unit) {
        if (unit.behaviour.behaviourType == UnitBehaviour.BehaviourType.Patrol) {
            for (int i = 0; i < wayPointButtons.Length; i++) {
                if (i < unit.behaviour.wayPoints.Length && unit.behaviour.wayPoints[i] != SerializableVector3.zero) {
                    wayPointButtons[i].targetGraphic.color = blueUIColor;
                } else {
                    wayPointButtons[i].targetGraphic.color = greyUIColor;
                }
            }
            DrawWaypoints();
        }  else {
            for (int i = 0; i < wayPointButtons.Length; i++) {
                wayPointButtons[i].targetGraphic.color = greyUIColor;
            }
        }
    }

    /// <summary>
    /// Clears one slot on every selected unit by setting it to zero, then recolours the buttons
    /// from the first unit.
    /// </summary>
    void DeleteWaypoint(int index) {
        for (int i = 0; i < units.Count; i++) {
            if(units[i].behaviour.wayPoints == null) {
                units[i].behaviour.wayPoints = new SerializableVector3[10];
            }
            units[i].behaviour.wayPoints[index] = Vector3.zero;
        }
        DrawWaypointUI(units[0]);
    }

    /// <summary>
    /// Stores the same world point in one slot for every selected unit, allocating ten slots where
    /// none exist, then refreshes the buttons and markers from the first unit.
    /// </summary>
    void SetWaypoint(int index, Vector3 pos) {
        for (int i = 0; i < units.Count; i++) {
            if (units[i].behaviour.wayPoints == null || units[i].behaviour.wayPoints.Length == 0) {
                units[i].behaviour.wayPoints = new SerializableVector3[10];
            }
            units[i].behaviour.wayPoints[index] = pos;
        }
        DrawWaypointUI(units[0]);
    }

    /// <summary>
    /// Rebuilds the scene markers from scratch: removes the old ones, spawns one per non-zero slot
    /// of the first unit, then links consecutive markers with 0.3-wide lines.
    /// </summary>
    void DrawWaypoints() {
        for (int i = 0; i < sceneWaypoints.Count; i++) {
            Destroy(sceneWaypoints[i]);
        }
        
        sceneWaypoints.Clear();
        if (units.Count > 0) {
            if(units[0].behaviour.wayPoints == null) {
                return;
            }
            for(int i = 0; i < units[0].behaviour.wayPoints.Length; i++) {
                // Empty slots are skipped, so lines join the remaining points in slot order; with
                // slots 0, 3 and 7 set, this gives three markers and two segments.
                if (units[0].behaviour.wayPoints[i] != SerializableVector3.zero) {
                    GameObject g = Instantiate(wayPointPrefab, units[0].behaviour.wayPoints[i], Quaternion.identity);
                    sceneWaypoints.Add(g);
                }
            }
            for(int i = 0; i < sceneWaypoints.Count - 1; i++) {
                GameObject lineContainer = new GameObject("Line");
                LineRenderer lineR = lineContainer.AddComponent<LineRenderer>();
                lineR.useWorldSpace = true;
                lineR.startWidth = 0.3f;
                lineR.endWidth = 0.3f;
                lineR.SetPositions(new Vector3[] { sceneWaypoints[i].transform.position, sceneWaypoints[i + 1].transform.position });
                lineR.sharedMaterial = sceneWaypoints[0].GetComponent<Renderer>().sharedMaterial;
                lineR.transform.SetParent(sceneWaypoints[i].transform);
            }

            // A looping route adds a segment from the last marker back to the first, but only with
            // three or more markers, so in the example above a third segment closes the triangle.
            if(sceneWaypoints.Count > 2 && units[0].behaviour.repeat) {
                GameObject lineContainer = new GameObject("Line");
                LineRenderer lineR = lineContainer.AddComponent<LineRenderer>();
                lineR.useWorldSpace = true;
                lineR.startWidth = 0.3f;
                lineR.endWidth = 0.3f;
                lineR.SetPositions(new Vector3[] { sceneWaypoints[0].transform.position, sceneWaypoints[sceneWaypoints.Count - 1].transform.position });
                lineR.sharedMaterial = sceneWaypoints[0].GetComponent<Renderer>().sharedMaterial;
                lineR.transform.SetParent(sceneWaypoints[0].transform);
            }

        }
    }

    /// <summary>
    /// Leaving the panel cancels placement and removes the preview and all scene markers, together
    /// with their lines.
    /// </summary>
    void OnDisable() {
        isPlacingWaypoint = false;
        if(currentWaypoint != null) {
            Destroy(currentWaypoint);
        }
        for (int i = 0; i < sceneWaypoints.Count; i++) {
            Destroy(sceneWaypoints[i]);
        }
    }

    /// <summary>
    /// Supplies the first unit's behaviour as the value to copy.
    /// </summary>
    protected override object GetCurrentData() {
        if (units.Count > 0 && units[0] != null) {
            return units[0].behaviour;
        }
        return null;
    }

    /// <summary>
    /// Gives each selected unit the pasted behaviour and reloads the controls; the selection then
    /// shares one mode, so the error panel is hidden.
    /// </summary>
    protected override void Paste(object settings) {
        for (int i = 0; i < units.Count; i++) {
            if (units[i] != null) {
                units[i].behaviour = (UnitBehaviour)settings;
            }
        }
        if (units.Count > 0 && units[0] != null) {
            UpdateVisualsFromUnit(units[0]);
        }
        HideErrorPanel();
    }

    /// <summary>
    /// Resolves a mixed selection by giving every unit the most common mode.
    /// </summary>
    protected override void Merge() {
        if (units.Count > 0) {
            var behaviours = new int[] {
                units.Count(n => n.behaviour.behaviourType == UnitBehaviour.BehaviourType.Default), 
                units.Count(n => n.behaviour.behaviourType == UnitBehaviour.BehaviourType.Guard),
                units.Count(n => n.behaviour.behaviourType == UnitBehaviour.BehaviourType.Patrol) };
            int index = 0;
            // The strict comparison lets the earlier mode win ties: counts {2, 2, 1} pick Default,
            // and {1, 2, 2} pick Guard.
            for (int i = 1; i < behaviours.Length; i++) {
                if (behaviours[i] > behaviours[index]) {
                    index = i;
                }
            }
            for (int i = 0; i < units.Count; i++) {
                // The count array order Default, Guard, Patrol is taken to match the enum values
                // 0, 1 and 2.
                units[i].behaviour.behaviourType = (UnitBehaviour.BehaviourType)index;
            }
            HideErrorPanel();
            UpdateVisualsFromUnit(units[0]);
        }
    }
}
