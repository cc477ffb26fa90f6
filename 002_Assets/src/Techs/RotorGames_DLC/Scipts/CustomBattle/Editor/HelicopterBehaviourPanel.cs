/*
 * Edits helicopter behaviour (missile use, skill, movement type and waypoints) for helicopters
 * selected in the custom battle editor. Activate narrows the selection to units with a Helicopter
 * component and gives any that lack data some defaults. If more than one helicopter remains, it
 * shows the error panel instead of values. The listeners registered in Init write each control
 * change into every unit in units. Waypoints are placed interactively: a waypoint button spawns a
 * marker, and Update moves it over a horizontal plane until a left click stores it in slot
 * currentIndex or Escape cancels. DrawWaypoints rebuilds the scene markers and connecting lines
 * from the first unit's data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class HelicopterBehaviourPanel : EditorObjectSettingsPanel
{
	public UI_Selection useRocketsSelection;
	public Slider skillSlider;
	public UI_Selection movementTypeSelection;
	public GameObject wayPointPanel;
	public Button[] wayPointButtons;
	public Button[] deleteWayPointButtons;
	public ToggleButtonSwitch wayPointTypeSwitch;
	/// <summary>
	/// Indexed by movement type; Update eases the panel height toward the chosen entry.
	/// </summary>
	public float[] panelHeights;
	public Color blueUIColor;
	public Color greyUIColor;
	public GameObject wayPointPrefab;
    RectTransform rt;

    /// <summary>
    /// Non-null only while a marker is following the mouse for placement.
    /// </summary>
    private GameObject currentWaypoint;
    private int currentIndex;
    /// <summary>
    /// Set true while the placement ray hits the plane; cleared 0.05 seconds after a left-button
    /// release or Escape.
    /// </summary>
    [HideInInspector]
    public bool isPlacingWaypoint;

	/// <summary>
	/// Seconds left during which slider changes are not written to units. UpdateVisualsFromObject
	/// sets it so that loading a value into the slider does not count as an edit.
	/// </summary>
	float dontUpdateSkillSlider;

	List<CustomBattleEditorUnit> units = new List<CustomBattleEditorUnit>();
    /// <summary>
    /// Markers created by DrawWaypoints; the line objects are parented to them, so destroying a
    /// marker also removes its lines.
    /// </summary>
    List<GameObject> sceneWaypoints = new List<GameObject>();

	protected override void Init()
	{
		rt = gameObject.GetComponent<RectTransform>();
		wayPointTypeSwitch.dontAutoSet = true;

		useRocketsSelection.onValueChanged +=
		  () =>
		  {
			  if (units != null && units.Count > 0)
			  {
				  for (int i = 0; i < units.Count; i++)
				  {
					  if (units[i] != null)
					  {
						  // Selection index 1 means missiles on.
						  units[i].helicopterData.useMissles = useRocketsSelection.Index == 1;
					  }
				  }
			  }
		  };

		skillSlider.onValueChanged.AddListener(
		(float f) =>
		{
			if (units != null && units.Count > 0)
			{
				for (int i = 0; i < units.Count; i++)
				{
					// While the guard time is still running, the whole loop changes nothing.
					if (dontUpdateSkillSlider <= 0)
					{
						if (units[i] != null)
						{
							units[i].helicopterData.skill = skillSlider.value;
						}
					}
				}
			}
		});

		for (int i = 0; i < wayPointButtons.Length; i++)
		{
			// Copies the loop variable so each button handler keeps its own slot.
			int index = i;
			wayPointButtons[i].onClick.AddListener(
				() =>
				{
					currentIndex = index;
                    // Only one marker is spawned at a time; pressing another slot's button during
                    // placement only changes the target slot.
                    if(currentWaypoint == null)
                    {
                        currentWaypoint = GameObject.Instantiate(wayPointPrefab);
                    }
                });

			deleteWayPointButtons[i].onClick.AddListener(
				() =>
				{
					DeleteWaypoint(index);
				});
		}

		movementTypeSelection.onValueChanged +=
			() =>
			{
				if (units != null && units.Count > 0)
				{
					for (int i = 0; i < units.Count; i++)
					{
						units[i].helicopterData.movementType = movementTypeSelection.Index;
						// Movement type 1 is waypoint movement; ten empty slots are allocated the
						// first time it is used.
						if (units[i].helicopterData.movementType == 1)
						{
							if (units[i].helicopterData.wayPoints == null)
							{
								units[i].helicopterData.wayPoints = new SerializableVector3[10];
							}
							DrawWaypoints();
						}
						else
						{
							DeleteSceneWaypoints();
						}
					}
				}
			};

        wayPointTypeSwitch.onValueChanged +=
            () =>
            {
                if (units != null && units.Count > 0)
                {
					for (int i = 0; i < units.Count; i++)
					{
						// Mode 1 makes DrawWaypoints add a closing line from the last marker back
						// to the first.
						units[i].helicopterData.wayPointMode = wayPointTypeSwitch.SelectedIndex;
					}
                }
				DrawWaypoints();
            };
	}

	protected override void Activate(List<GameObject> selectedUnits)
	{
		// Hides the panel when the editor is absent or nothing is selected.
		if (CustomBattleEditor.Instance == null || selectedUnits.Count == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		units.Clear();
		selectedUnits.ForEach(n => units.Add(n.GetComponent<CustomBattleEditorUnit>()));
		// Runs backwards so that RemoveAt does not shift unvisited entries.
		for(int i = units.Count - 1; i >= 0; i--)
		{
			if(units[i].GetComponent<Helicopter>() == null)
			{
				units.RemoveAt(i);
			}
			else if (units[i].helicopterData == null)
			{
                // Missing data defaults to missiles on and a skill of 0.5.
                units[i].helicopterData = new CustomBattleData.CustomBattleObject.HelicopterData();
				units[i].helicopterData.useMissles = true;
                units[i].helicopterData.skill = 0.5f;
            }
		}

		if(units.Count == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		// Several helicopters are not edited together; only the error panel is shown.
		if (units.Count > 1)
		{
			ShowErrorPanel();
            return;
		}
        HideErrorPanel();
        UpdateVisualsFromObject(units[0]);
	}

	private void Update()
	{
		// The waypoint panel is visible only for movement type 1.
		if (movementTypeSelection.Index == 0 && wayPointPanel.activeInHierarchy)
		{
			wayPointPanel.SetActive(false);
		}
		else if (movementTypeSelection.Index == 1 && !wayPointPanel.activeInHierarchy)
		{
			wayPointPanel.SetActive(true);
		}
		// While the error panel is up, the height animation and waypoint placement are skipped.
		if(ErrorPanelActive)
        {
            return;
        }
		float targetHeight = panelHeights[Mathp.Clamp(movementTypeSelection.Index, 0, panelHeights.Length)];
		// Moves a fraction deltaTime*10 of the remaining gap each frame, about one sixth at 60
		// frames per second.
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathp.Lerp(rt.sizeDelta.y, targetHeight, Time.deltaTime * 10));

		if (dontUpdateSkillSlider > 0)
		{
			dontUpdateSkillSlider -= Time.deltaTime;
		}

        if(currentWaypoint != null)
        {
            // Refreshed every frame while a marker is being placed.
            CustomBattleEditor.Instance.pauseMenuTimer = 0.2f;

            RaycastHit hit = new RaycastHit();
			// The three points all share the first unit's y, so this is the horizontal plane at
			// the helicopter's height.
			Plane p = new Plane(new Vector3(-10000, units[0].transform.position.y, -10000), Vector3.forward*10000 + Vector3.up*units[0].transform.position.y, Vector3.right*10000 + Vector3.up*units[0].transform.position.y);
			float dist = 0;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			
			if (p.Raycast(ray, out dist))
			{
				hit.point = ray.GetPoint(dist);
				Vector3 pos = hit.point;
				// Clamps x and z to the range -400..1000; a hit at x = 1200 is stored as 1000.
				if (pos.x > 1000)
				{
					pos.x = 1000;
				}
				if (pos.x < -400)
				{
					pos.x = -400;
				}
				if (pos.z > 1000)
				{
					pos.z = 1000;
				}
				if (pos.z < -400)
				{
					pos.z = -400;
				}
				hit.point = pos;
				isPlacingWaypoint = true;
				currentWaypoint.transform.position = hit.point;

				if (Input.GetMouseButtonDown(0))
				{
					// The moving marker is discarded; SetWaypoint then redraws the stored markers
					// from data.
					Destroy(currentWaypoint);
					SetWaypoint(currentIndex, hit.point);
				}
			}
			if (Input.GetKeyDown(KeyCode.Escape))
            {
                Destroy(currentWaypoint);
                this.SuperInvoke(() => { isPlacingWaypoint = false; }, 0.05f);
            }
        }

        // Clearing is delayed by 0.05 seconds, so the flag still reads true in the frames right
        // after the placing click.
        if(Input.GetMouseButtonUp(0))
        {
            this.SuperInvoke(() => { isPlacingWaypoint = false; }, 0.05f);
        }

	}

	void UpdateVisualsFromObject(CustomBattleEditorUnit unit)
	{
		dontUpdateSkillSlider = 0.1f;
		useRocketsSelection.Index = unit.helicopterData.useMissles ? 1 : 0;
		skillSlider.value = unit.helicopterData.skill;
		movementTypeSelection.Index = unit.helicopterData.movementType;
        wayPointTypeSwitch.SelectedIndex = unit.helicopterData.wayPointMode;
        DrawWaypointUI(unit);
	}

    void DrawWaypointUI(CustomBattleEditorUnit unit)
    {
        if (movementTypeSelection.Index == 1)
        {
			for (int i = 0; i < wayPointButtons.Length; i++)
			{
				// A zero vector marks an empty slot, so a waypoint exactly at the origin is shown
				// as unset. Set slots are shown blue and empty ones grey.
				if (unit.helicopterData.wayPoints[i] != SerializableVector3.zero)
				{
					wayPointButtons[i].targetGraphic.color = blueUIColor;
				}
				else
				{
					wayPointButtons[i].targetGraphic.color = greyUIColor;
				}
			}
			DrawWaypoints();
        }
        else
        {
            for (int i = 0; i < wayPointButtons.Length; i++)
            {
                wayPointButtons[i].targetGraphic.color = greyUIColor;
            }
        }
    }

    void DeleteWaypoint(int index)
    {
		for (int i = 0; i < units.Count; i++)
		{
			if (units[i].helicopterData.wayPoints == null)
			{
				units[i].helicopterData.wayPoints = new SerializableVector3[10];
			}
			// Writes the zero sentinel into the slot for every unit, then refreshes the UI from
			// the first unit.
			units[i].helicopterData.wayPoints[index] = Vector3.zero;
		}
		DrawWaypointUI(units[0]);
    }

    void SetWaypoint(int index, Vector3 pos)
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].helicopterData.wayPoints == null)
            {
                units[i].helicopterData.wayPoints = new SerializableVector3[10];
            }
            units[i].helicopterData.wayPoints[index] = pos;
        }
        DrawWaypointUI(units[0]);
    }

    void DeleteSceneWaypoints()
    {
        for (int i = 0; i < sceneWaypoints.Count; i++)
        {
            GameObject.Destroy(sceneWaypoints[i]);
        }
    }

    void DrawWaypoints()
    {
        // Destroys the previous markers; their child lines go with them.
        for (int i = 0; i < sceneWaypoints.Count; i++)
        {
            GameObject.Destroy(sceneWaypoints[i]);
		}
		sceneWaypoints.Clear();

        if(units.Count > 0)
        {
			if (units[0].helicopterData.movementType == 1)
			{
				if (units[0].helicopterData.wayPoints == null)
				{
					return;
				}
				for (int i = 0; i < units[0].helicopterData.wayPoints.Length; i++)
				{
					// Empty slots are skipped, so markers are compacted: with slots 0, 2 and 5
					// set, three markers are drawn and lines join 0–2 and 2–5.
					if (units[0].helicopterData.wayPoints[i] != SerializableVector3.zero)
					{
						GameObject g = GameObject.Instantiate(wayPointPrefab, (Vector3)units[0].helicopterData.wayPoints[i], Quaternion.identity);
						sceneWaypoints.Add(g);
					}
				}

                // Each line joins consecutive markers and is parented to the earlier one.
                for(int i = 0; i < sceneWaypoints.Count - 1; i++)
                {
                    GameObject lineObject = new GameObject("Line");
                    LineRenderer lr = lineObject.AddComponent<LineRenderer>();
                    lr.useWorldSpace = true;
                    lr.startWidth = 0.3f;
                    lr.endWidth = 0.3f;
                    lr.SetPositions(new Vector3[] { sceneWaypoints[i].transform.position, sceneWaypoints[i + 1].transform.position });
                    lr.sharedMaterial = sceneWaypoints[0].GetComponent<Renderer>().sharedMaterial;
                    lr.transform.SetParent(sceneWaypoints[i].transform);
                }
                // Loop mode with more than two markers also joins the last marker to the first.
                if (sceneWaypoints.Count > 2 && units[0].helicopterData.wayPointMode == 1)
                {
                    GameObject lineObject = new GameObject("Line");
                    LineRenderer lr = lineObject.AddComponent<LineRenderer>();
                    lr.useWorldSpace = true;
                    lr.startWidth = 0.3f;
                    lr.endWidth = 0.3f;
                    lr.SetPositions(new Vector3[] { sceneWaypoints[0].transform.position, sceneWaypoints[sceneWaypoints.Count - 1].transform.position });
                    lr.sharedMaterial = sceneWaypoints[0].GetComponent<Renderer>().sharedMaterial;
                    lr.transform.SetParent(sceneWaypoints[0].transform);
                }
			}
        }
    }

    private void OnDisable()
    {
        // units is cleared first, so DrawWaypoints only removes markers and draws nothing.
        units.Clear();
        DrawWaypoints();
    }

    protected override System.Object GetCurrentData()
	{
		if (units.Count > 0 && units[0] != null)
		{
            // Returns the first unit's data object itself.
            return units[0].helicopterData;
		}
		return null;
	}

	protected override void Paste(System.Object settings)
	{
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] != null)
            {
				// Gives every unit the same settings object, so they share one instance
				// afterwards.
				units[i].helicopterData = (CustomBattleData.CustomBattleObject.HelicopterData)settings;
            }
        }
        if (units.Count > 0 && units[0] != null)
        {
			UpdateVisualsFromObject(units[0]);
            HideErrorPanel();
        }
    }
}
