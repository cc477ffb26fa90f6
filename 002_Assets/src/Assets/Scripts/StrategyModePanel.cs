/*
 * Runs the strategy-mode battle controls: the player selects units of the controlled faction by
 * clicking or by dragging a box, and gives move or attack orders by clicking walkable ground,
 * enemy units or towers. Start wires the toggle listeners, then sets the initial toggle and
 * faction state. Once the battle has started, each Update redraws the path lines, re-sends ongoing
 * attack orders every half second, and then handles mouse input unless the pointer is over UI.
 * Every change of selection goes through SelectUnits, which first clears the markers, the path
 * lines and UnitManagerV2.forbittenAIs. Faction and toggle changes push activation flags to
 * UnitManagerV2 and drop the selection.
 */
using AncientWarfare3;
using AncientWarfare3.AW3AI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static UnityEngine.UI.CanvasScaler;

public class StrategyModePanel : MonoBehaviour
{
	/// <summary>
	/// Pairs a selected AI with its Unit. As a struct, List.Contains matches entries by their field
	/// values, which SelectUnits relies on to skip units it has already added.
	/// </summary>
	[System.Serializable]
	public struct SelectedUnitData
    {
		public AI ai;
		public Unit unit;
		public SelectedUnitData(AI ai, Unit unit)
        {
			this.ai = ai;
			this.unit = unit;
        }
    }
	/// <summary>
	/// A standing order for one unit. UpdateTargetJobs counts timer down and, every timerUpdateRate
	/// seconds, re-sends target to the unit while both still exist.
	/// </summary>
	[System.Serializable]
	public class TargetJob
    {
		public SelectedUnitData unitData;
		public AI target;
		public const float timerUpdateRate = 0.5f;
		public float timer;
		public ITargeting otherTarget;
		public TargetJob(SelectedUnitData unitData, AI target)
        {
			this.unitData = unitData;
			this.target = target;
			timer = timerUpdateRate;
        }
    }
	/// <summary>
	/// Offset added to every path corner, so that each line is drawn slightly above its path
	/// points.
	/// </summary>
	private static readonly Vector3 pathCornerUp = Vector3.up * 0.025f;
	public Toggle healthBarToggle;
	public Toggle pathToggle;
	public UI_Selection factionSelection;
	public Toggle autoDefendingToggle;
	public Toggle selectedOnlyToggle;
	
	public GameObject healthbarPrefab;
	public GameObject unitSelectionMarkerPrefab;
	public RectTransform selectionRt;
	public RectTransform interactionRt;

	public Sprite attackSprite;
	public Sprite moveSprite;

	public Material pathRendererMaterial;
	List<GameObject> healthbars = new List<GameObject>();
	List<GameObject> selectionMarkers = new List<GameObject>();
	/// <summary>
	/// One entry per selected unit: its AI, its line renderer, the last path index or path count
	/// drawn, and the agent whose path is shown. The -100 start value forces a first redraw.
	/// </summary>
	List<Tuple<AI, LineRenderer, int, LandMovementAgent>> pathMarkers = new List<Tuple<AI, LineRenderer, int, LandMovementAgent>>();
	List<SelectedUnitData> selectedUnits = new List<SelectedUnitData>();

	List<TargetJob> targetJobs = new List<TargetJob>();

	RectTransform canvasRt;
	Rect selectionRect;
	Image interactionImage;

	/// <summary>
	/// Set in Awake, so it is null before this panel has woken.
	/// </summary>
	public static StrategyModePanel Instance { get; private set; }

	/// <summary>
	/// SelectionCode sets this to true at the start of each run and to false while the move or
	/// attack icon is shown. While the pointer is over UI, it keeps its last value.
	/// </summary>
	public bool ShowCursor { get; private set; }

	void Awake()
    {
		Instance = this;
	}

	void Start()
    {
		// The canvas rect is used to convert screen pixels into canvas units for the selection box
		// and the interaction icon.
		canvasRt = transform.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
		healthBarToggle.onValueChanged.AddListener((bool a) =>
		{
			if (healthBarToggle.isOn)
			{
				healthBarToggle.GetComponent<TextTooltip>().text = "Hide health bars";

				//Spawn all Health Bars
				//Remove existing health bars
				healthbars.Clear();

				//Adding new ones
				AI[] ais = FindObjectsOfType<AI>();

				for (int i = 0; i < ais.Length; i++)
				{
					// Only AIs with CharacterBodyParts get a bar; for example, a UnitHeight of 1.8
					// places the bar at a local height of 2.3.
					if (ais[i].GetComponent<CharacterBodyParts>() != null)
					{
						GameObject go = Instantiate(healthbarPrefab);
						go.transform.SetParent(ais[i].transform);
						go.transform.localPosition = new Vector3(0, ais[i].UnitHeight + 0.5f, 0);
						go.GetComponent<Healthbar>().Init(ais[i].GetComponent<HealthComponent>());
						healthbars.Add(go);
					}
				}
			}
			else
			{
				healthBarToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Show health bars");

				ClearHealthbars();
			}
		});

		pathToggle.onValueChanged.AddListener((bool a) =>
		{
			if (pathToggle.isOn)
			{
				pathToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Hide target paths");

				CreatePathMarkers();
			}
			else
			{
				pathToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Show target paths");

				ClearPathMarkers();
			}
		});

		factionSelection.onValueChanged += () => FactionSelectionChanged();

		autoDefendingToggle.onValueChanged.AddListener((bool a) =>
		{
			if (autoDefendingToggle.isOn) autoDefendingToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Deactivate automatic defending");
			else autoDefendingToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Enable automatic defending");
			// Both toggles change the flags computed in FactionSelectionChanged, so each one
			// recomputes them, which also clears the selection.
			FactionSelectionChanged();
		});
		selectedOnlyToggle.onValueChanged.AddListener((bool a) =>
		{
			if (selectedOnlyToggle.isOn) selectedOnlyToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Deactivate control selected only");
			else selectedOnlyToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Enable control selected only");
			FactionSelectionChanged();
		});

		// A Toggle raises onValueChanged only when its value actually changes, so these lines
		// spawn health bars and path markers only if the toggles started off.
		healthBarToggle.isOn = true;
		pathToggle.isOn = true;

		interactionRt.gameObject.SetActive(false);
		interactionImage = interactionRt.GetComponent<Image>();

		// Index is compared directly with (int)unitType elsewhere, so the chosen index is the unit
		// type number the player controls.
		factionSelection.Index = Settings.playerType == Unit.UnitType.Blue ? 0 : 1;
		autoDefendingToggle.isOn = false;
		selectedOnlyToggle.isOn = false;

		// Called explicitly because the assignments above may not raise any listener when the
		// values are already unchanged.
		FactionSelectionChanged();
    }

	void Update()
    {
		if (!CustomBattleRuntime.BattleStarted)
		{
			return;
		}

		UpdatePathRenderer();

		UpdateTargetJobs();

		// Path and order updates still run while the pointer is over UI; only selection and
		// ordering are skipped, so clicks on panel controls do not also act on the world.
		if(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
			return;
        }

		SelectionCode();
	}

	/// <summary>
	/// Each frame this hides the interaction icon and raycasts under the mouse. Order mode is
	/// checked first, then a click to select a unit, then box selection.
	/// </summary>
	private void SelectionCode()
	{
		RaycastHit hit;
		bool rightClick = false;
		bool dependCheck = false;
		interactionRt.gameObject.SetActive(false);
		ShowCursor = true;

		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
		{
			// Order mode needs a current selection, with no Ctrl, no Shift and no right mouse
			// button held. Holding Ctrl or Shift switches the same clicks to selection.
			if (selectedUnits.Count > 0 && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.Mouse1))
			{
				LandMovementSystemNode node = LandMovementSystemManager.Instance.GetNodeFromPosition(LandMovementSystemLayer.Unit, hit.point);
				AI aiRef = hit.transform.root.GetComponent<AI>();
				Tower tower = hit.transform.root.GetComponent<Tower>();

				// Checked before the AI and tower branches, so a hit point that lies on a walkable
				// unit-layer node gives a move order even when the ray hit a unit.
				if (node != null && node.Walkable)
                {
					ShowInteraction(hit.point, moveSprite);
					ShowCursor = false;
					if (Input.GetKeyUp(KeyCode.Mouse0))
					{
						for (int i = 0; i < selectedUnits.Count; i++)
						{
							if (selectedUnits[i].ai != null)
							{
								// With no target unit, no target AI and no other target,
								// SetUnitTarget classifies this order as Is_Waypoint at hit.point.
								SetUnitTarget(selectedUnits[i], null, null, hit.point, null, true);
							}
						}

						return;
					}
				}
				else if (aiRef != null)
				{
					Unit unitRef = aiRef.Unit;

					// Only units whose type number differs from the controlled faction index count
					// as attack targets.
					if (unitRef != null && (int)unitRef.unitType != factionSelection.Index)
					{
						ShowInteraction(hit.point, attackSprite);
						ShowCursor = false;
						if (Input.GetKeyUp(KeyCode.Mouse0))
						{
							for (int i = 0; i < selectedUnits.Count; i++)
							{
								if (selectedUnits[i].ai != null)
								{
									SetUnitTarget(selectedUnits[i], unitRef, aiRef, Vector3.zero, null, true);
								}
							}

							return;
						}
					}
				}
				else if (tower != null && tower.attackPoints != null && tower.attackPoints.Length > 0)
                {
					ShowInteraction(hit.point, attackSprite);
					ShowCursor = false;
					if (Input.GetKeyUp(KeyCode.Mouse0))
					{
						for (int i = 0; i < selectedUnits.Count; i++)
						{
							if (selectedUnits[i].ai != null)
							{
								// Each selected unit picks the tower attack point nearest to
								// itself by squared distance. For a unit at the origin with points
								// at (3,0,0) and (0,0,5), the values are 9 and 25, so the first
								// point is chosen.
								Vector3 selectedPosition = selectedUnits[i].ai.transform.position;
								int selectedBestIndex = 0;

								float selectedClosestDistance = float.PositiveInfinity;

								for (int u = 0; u < tower.attackPoints.Length; u++)
								{
									float selectedDistance = (tower.attackPoints[u].position - selectedPosition).sqrMagnitude;
									if (selectedDistance < selectedClosestDistance)
									{
										selectedBestIndex = u;
										selectedClosestDistance = selectedDistance;
									}
								}

								// targetAI is null here, so the job stored for this unit has a
								// null target, and UpdateTargetJobs removes it after its first
								// half-second countdown.
								SetUnitTarget(selectedUnits[i], tower.attackPoints[selectedBestIndex].GetComponent<Unit>(), null, Vector3.zero, tower.attackPoints[selectedBestIndex].GetComponent<TargetableBuilding>(), true);
							}
						}

						return;
                    }
                }
            }

			// Reached when no order was issued this frame: nothing is selected, a modifier is
			// held, or the hovered object was no valid target.
			if (Input.GetKeyUp(KeyCode.Mouse0))
			{
				AI aiRef = hit.transform.root.GetComponent<AI>();
				Unit unitRef = aiRef != null ? aiRef.GetComponent<Unit>() : null;
				// A unit is selectable when it is of the controlled type and its AI is not exactly
				// a PositionThreadSync; the exact type test lets subclasses through. With Ctrl or
				// Shift held, the clicked unit is added to the existing selection.
				if (unitRef != null && aiRef.GetType() != typeof(PositionThreadSync) && (int)unitRef.unitType == factionSelection.Index && !dependCheck)
				{
					// rightClick marks that this release already selected a unit, so the
					// box-selection step below skips it.
					rightClick = true;

					// Zeroing the start corner also keeps the box from being used in this release.
					selectionRect.min = Vector2.zero;
					List<SelectedUnitData> dependencies = SelectDependencies(aiRef);

					if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift))
					{
						//Keep the selection
						SelectUnits(new Rect(0, 0, 0, 0), new SelectedUnitData[] { new SelectedUnitData(aiRef, unitRef) }.Concat(dependencies.ToArray()).Concat(selectedUnits).ToArray());
					}
					else SelectUnits(new Rect(0, 0, 0, 0), new SelectedUnitData[] { new SelectedUnitData(aiRef, unitRef) }.Concat(dependencies.ToArray()).ToArray());
				}

				if (unitRef == null)
				{
					// A zero-size rect contains no point, so clicking anything without a Unit
					// drops the whole selection.
					SelectUnits(new Rect(0, 0, 0, 0), null);
				}
			}
		}

		// Vector2.zero acts as the "unset corner" value throughout, so a drag that starts exactly
		// at screen pixel (0,0) is treated as no drag.
		if (Input.GetKeyDown(KeyCode.Mouse0))
		{
			selectionRect.min = Input.mousePosition;
			selectionRect.max = Vector2.zero;
		}

		if (Input.GetKey(KeyCode.Mouse0))
		{
			// With units selected and no modifier held, dragging does not grow a box, because the
			// same button is used to give orders.
			if (selectedUnits.Count == 0 || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift))
			{
				selectionRect.max = Input.mousePosition;
				if (selectionRect.min != Vector2.zero)
				{
					selectionRt.gameObject.SetActive(true);
				}
			}
		}

		if (Input.GetKeyUp(KeyCode.Mouse0))
		{
			selectionRt.gameObject.SetActive(false);
			if (selectionRect.min != Vector2.zero && selectionRect.max != Vector2.zero && !dependCheck && !rightClick)
			{
				if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift))
				{
					//Keep the selection
					SelectUnits(selectionRect, selectedUnits.ToArray());
				}
				else SelectUnits(selectionRect, null);
				selectionRect.min = Vector2.zero;
			}
		}

		if (selectionRt.gameObject.activeInHierarchy)
		{
			// Screen pixels are scaled to canvas units, and Abs handles drags to the left or
			// downward. For a 1920-pixel screen, a 960-unit canvas and a width of -200, the size
			// is 100.
			selectionRt.sizeDelta = new Vector2(Mathp.Abs(selectionRect.width / Screen.width * canvasRt.rect.width), Mathp.Abs(selectionRect.height / Screen.height * canvasRt.rect.height));
			// The box is placed at its centre in canvas units. With min.x 400 and width -200 in
			// that example, the x position is 200 - 50 = 150, which matches the screen centre of
			// 300.
			selectionRt.anchoredPosition = new Vector2(selectionRect.min.x / Screen.width * canvasRt.rect.width + selectionRect.width * 0.5f / Screen.width * canvasRt.rect.width, selectionRect.min.y / Screen.height * canvasRt.rect.height + selectionRect.height * 0.5f / Screen.height * canvasRt.rect.height);
		}
	}

	private void UpdateTargetJobs()
    {
		float dt = Time.deltaTime;
		// Walks backward so that RemoveAt does not shift the jobs still to be visited. A job is
		// removed, rather than re-sent, once its unit AI or its target is null.
		for (int i = targetJobs.Count - 1; i >= 0; i--)
        {
			if(targetJobs[i].timer > 0)
            {
				targetJobs[i].timer -= dt;
            }
            else
            {
				targetJobs[i].timer = TargetJob.timerUpdateRate;

                if (targetJobs[i].unitData.ai != null && targetJobs[i].target != null)
				{
					TargetData data = new TargetData();
					// The distance is recomputed at each re-send, so the target keeps the live
					// distance between the two units.
					data.SetData(targetJobs[i].target.Unit, (targetJobs[i].unitData.ai.transform.position - targetJobs[i].target.transform.position).magnitude, Vector3.zero, (targetJobs[i].target as ITargeting).CurrentClassification, 0, null);
					data.SetDirectInstruction();
					targetJobs[i].unitData.ai.SetTarget(data);
                }
				else
                {
					targetJobs.RemoveAt(i);
                }
            }
        }
    }

	private void UpdatePathRenderer()
    {
		// Redraws a line only when its progress marker changed: agents compare CurrentPathIndex,
		// and Vehicles compare their CurrentPath count.
		for (int i = 0; i < pathMarkers.Count; i++)
        {
			if (pathMarkers[i].item1 != null)
			{
				LandMovementAgent agent = pathMarkers[i].item4;
				if (agent != null && agent.CurrentPathIndex != pathMarkers[i].item3 && !(pathMarkers[i].item1 is Vehicle))
				{
					//Random rubber banding prevention
					if (agent.CurrentPathIndex > 0)
					{
						pathMarkers[i].item3 = agent.CurrentPathIndex;
					}

					UpdatePathRenderer(i, agent.RemainingPathCorners);
				}
				else if (pathMarkers[i].item1 is Vehicle && (pathMarkers[i].item1 as Vehicle).CurrentPath != null && (pathMarkers[i].item1 as Vehicle).CurrentPath.Count != pathMarkers[i].item3)
				{
					var vehicle = (pathMarkers[i].item1 as Vehicle);
					//The vehicles actual Vehicle.targetLocation represents
					//where the agents go, so new path corners are set
					pathMarkers[i].item3 = vehicle.CurrentPath.Count;
					UpdatePathRenderer(i, vehicle.CurrentPath);
				}
			}
		}
	}

	private void UpdatePathRenderer(int i, List<Vector3> pathCorners)
    {
		// Resizes the line to the corner count before setting the positions, so that no old points
		// remain.
		pathMarkers[i].item2.positionCount = pathCorners.Count;

		for (int u = 0; u < pathCorners.Count; u++)
		{
			pathMarkers[i].item2.SetPosition(u, pathCorners[u] + pathCornerUp);
		}
	}

	/// <summary>
	/// Builds the order's TargetData: the distance to the target unit, or to targetPos if there is
	/// none. The classification comes from targetAI, else from otherTarget, else is Is_Waypoint.
	/// The height is targetAI's UnitHeight, or 0. With updateJob, each unit AI keeps at most one
	/// job.
	/// </summary>
	private void SetUnitTarget(SelectedUnitData selectedUnit, Unit target, AI targetAI, Vector3 targetPos, ITargeting otherTarget, bool updateJob = false)
    {
		TargetData targetData = new TargetData();
		targetData.SetData(target, target != null ? (selectedUnit.ai.transform.position - target.transform.position).magnitude : (selectedUnit.ai.transform.position - targetPos).magnitude, targetPos, targetAI != null ? (targetAI as ITargeting).CurrentClassification : (otherTarget == null ? UClassification.Is_Waypoint : otherTarget.CurrentClassification), targetAI != null ? targetAI.UnitHeight : 0, null);
		targetData.SetDirectInstruction();
		selectedUnit.ai.SetTarget(targetData);

		if(updateJob)
        {
			//Check if already no target job is set
			bool found = false;
			for (int u = 0; u < targetJobs.Count; u++)
            {
				if(targetJobs[u].unitData.ai == selectedUnit.ai)
                {
					TargetJob job = targetJobs[u];
					// An existing job keeps its running timer; only its targets are replaced.
					job.target = targetAI;
					job.otherTarget = otherTarget;
					targetJobs[u] = job;

					found = true;
					break;
                }
            }
			//Not found - create a new target job
            if (!found)
            {
				// A new job starts with a full half-second timer, so its first re-send happens
				// half a second after the order.
				targetJobs.Add(new TargetJob(selectedUnit, targetAI));
			}
		}
    }


	private void FactionSelectionChanged()
	{
		factionSelection.GetComponent<TextTooltip>().SetTextAndUpdate("Change control faction");

		// Each faction is activated unless it is the controlled index, and either toggle keeps
		// every faction activated. For example, with index 0 and both toggles off, blue is off
		// while red and none are on.
		UnitManagerV2.Instance.blueActivated = factionSelection.Index != 0 || autoDefendingToggle.isOn || selectedOnlyToggle.isOn;
		UnitManagerV2.Instance.redActivated = factionSelection.Index != 1 || autoDefendingToggle.isOn || selectedOnlyToggle.isOn;
		UnitManagerV2.Instance.noneActivated = factionSelection.Index != 2 || autoDefendingToggle.isOn || selectedOnlyToggle.isOn;

		// Defend-only is set only for the controlled faction, and only while automatic defending
		// is on.
		UnitManagerV2.Instance.blueDefendOnly = factionSelection.Index == 0 && autoDefendingToggle.isOn;
		UnitManagerV2.Instance.redDefendOnly = factionSelection.Index == 1 && autoDefendingToggle.isOn;
		UnitManagerV2.Instance.noneDefendOnly = factionSelection.Index == 2 && autoDefendingToggle.isOn;

		ClearSelected();
	}

	/// <summary>
	/// Receives both the move sprite and the attack sprite despite the parameter's name. It maps
	/// the world point to screen pixels, then to canvas units.
	/// </summary>
	private void ShowInteraction(Vector3 worldPos, Sprite attackSprite)
	{
		interactionRt.gameObject.SetActive(true);
		interactionImage.sprite = attackSprite;
		Vector2 screenPos = Camera.main.WorldToScreenPoint(worldPos);
		interactionRt.anchoredPosition = new Vector2(screenPos.x / Screen.width * canvasRt.rect.width, screenPos.y / Screen.height * canvasRt.rect.height);
	}

	/// <summary>
	/// Besides emptying the selection, this destroys the selection markers and path lines and
	/// empties forbittenAIs, so nothing from the old selection remains.
	/// </summary>
	private void ClearSelected()
    {
		selectedUnits.Clear();
		for(int i = 0; i < selectionMarkers.Count; i++)
        {
			if(selectionMarkers[i] != null)
            {
				Destroy(selectionMarkers[i]);
            }
        }

		ClearPathMarkers();
		selectionMarkers.Clear();
		UnitManagerV2.Instance.forbittenAIs.Clear();
	}

	//fixedSelected indicates units muss bei der Auswahl dabei sein
	private void SelectUnits(Rect selectionRect, SelectedUnitData[] fixedSelected)
	{
		// Always starts from an empty selection. The fixed units with a non-null AI come first,
		// then the box hits in the order FindObjectsOfType returns them.
		ClearSelected();

		if (fixedSelected != null)
		{
			for (int i = 0; i < fixedSelected.Length; i++)
			{
				if (fixedSelected[i].ai != null)
				{
					selectedUnits.Add(fixedSelected[i]);
				}
			}
		}

		AI[] ais = FindObjectsOfType<AI>();

		for (int i = 0; i < ais.Length; i++)
		{
			Unit unitRef = ais[i].GetComponent<Unit>();

			// The box is tested in screen space with allowInverse set to true, so a box dragged in
			// any direction works. A unit already in the list is not added again.
			if (selectionRect.Contains(Camera.main.WorldToScreenPoint(ais[i].transform.position), true) && unitRef != null && (int)unitRef.unitType == factionSelection.Index && !selectedUnits.Contains(new SelectedUnitData(ais[i], unitRef)) && ais[i].GetType() != typeof(PositionThreadSync))
			{
				selectedUnits.Add(new SelectedUnitData(ais[i], unitRef));

				var dependendSelected = SelectDependencies(ais[i]);
				for(int u = 0; u < dependendSelected.Count; u++)
                {
					selectedUnits.Add(dependendSelected[u]);
                }
			}
		}

		for (int i = 0; i < selectedUnits.Count; i++)
		{
			if (selectedUnits[i].ai != null)
			{
				CharacterBodyParts cbp = selectedUnits[i].ai.GetComponent<CharacterBodyParts>();
				Vehicle vehicle = selectedUnits[i].ai.GetComponent<Vehicle>();
				
				// Markers go only on units with CharacterBodyParts or a Vehicle. A base scale of
				// 0.33 becomes 2.31 for vehicles, and their height rises from 0.01 to 0.06.
				if (cbp != null || vehicle != null)
				{
					GameObject go = Instantiate(unitSelectionMarkerPrefab);
					go.transform.SetParent(selectedUnits[i].ai.transform);
					go.transform.localPosition = new Vector3(0, 0.01f, 0);
					go.transform.localScale = new Vector3(0.33f, 0.33f, 0.33f);
					if(vehicle != null)
                    {
						go.transform.localScale *= 7;

						go.transform.localPosition += Vector3.up * 0.05f;
                    }

					selectionMarkers.Add(go);

					// For riders, the local position is replaced by one lowered by the ridden
					// animal's GetHeightDifference.
					if (selectedUnits[i].ai.isRider)
					{
						Animal animalRef = selectedUnits[i].ai.animal.GetComponent<Animal>();

						if (animalRef != null)
						{
							go.transform.localPosition = new Vector3(0, 0.01f - animalRef.GetHeightDifference(), 0);
						}
					}
				}
			}
		}

		// ClearSelected destroyed the old lines, so they are rebuilt for the new selection.
		if (pathToggle.isOn)
		{
			CreatePathMarkers();
		}

		//Update forbbiten ai ids
		if (selectedOnlyToggle.isOn)
		{
			UnitManagerV2.Instance.forbittenAIs.Clear();
			for (int i = 0; i < selectedUnits.Count; i++)
			{
				if (selectedUnits[i].ai != null)
				{
					UnitManagerV2.Instance.forbittenAIs.Add(selectedUnits[i].ai.Id);
				}
			}
		}
	}

	private void CreatePathMarkers()
    {
		// Adds one empty line per selected unit, including units whose AI is null. Those have a
		// null agent, and UpdatePathRenderer skips them. The -100 value differs from any real
		// index or count, so the next update draws each line.
		for (int i = 0; i < selectedUnits.Count; i++)
		{
			GameObject go = new GameObject("PathRenderer");
			LineRenderer lr = go.AddComponent<LineRenderer>();
			lr.useWorldSpace = true;
			lr.widthMultiplier = 0.05f;
			lr.sharedMaterial = pathRendererMaterial;
			lr.positionCount = 0;

			//Man müsste diese Lösung als unsauber bezeichnen...
			LandMovementAgent lma = null;
			if (selectedUnits[i].ai != null)
			{
				lma = selectedUnits[i].ai.agent;
				if (selectedUnits[i].ai.isSiegeControlUnit)
				{
					//Get the actual siege weapons agent since the agent representing the horse travels ahead of the siege weapon
					//can not just say .isSiegeAI since it isn't always correct due to save loading not letting the agent to movement of said unit
					if(selectedUnits[i].ai.siegeWeaponTransform != null)
                    {
						lma = selectedUnits[i].ai.siegeWeaponTransform.GetComponent<LandMovementAgent>();
					}
				}
			}

			pathMarkers.Add(new Tuple<AI, LineRenderer, int, LandMovementAgent>(selectedUnits[i].ai, lr, -100, lma));
		}
	}

	/// <summary>
	/// Only an AI whose exact type is Tank yields dependencies. Each weapon with useMainTarget off
	/// contributes its pts AI and that AI's Unit, so these units are selected and ordered together
	/// with the tank. Every other type yields an empty list.
	/// </summary>
	private List<SelectedUnitData> SelectDependencies(AI ai)
    {
		List<SelectedUnitData> result = new List<SelectedUnitData>();

		//Tank-only
		if (ai.GetType() == typeof(Tank))
		{
			Tank tankRef = (Tank)ai;
			for (int i = 0; i < tankRef.weapons.Length; i++)
			{
				if (!tankRef.weapons[i].useMainTarget)
				{
					result.Add(new SelectedUnitData(tankRef.weapons[i].pts, tankRef.weapons[i].pts.GetComponent<Unit>()));
				}
			}
        }

		return result;
    }

	/// <summary>
	/// Destroys the whole GameObject behind each line renderer, not only the component, then
	/// empties the list.
	/// </summary>
	private void ClearPathMarkers()
	{
		if (pathMarkers != null)
		{
			for (int i = 0; i < pathMarkers.Count; i++)
			{
				if (pathMarkers[i].item2 != null)
				{
					Destroy(pathMarkers[i].item2.gameObject);
				}
			}

			pathMarkers.Clear();
		}
	}

	private void ClearHealthbars()
    {
		for (int i = 0; i < healthbars.Count; i++)
		{
			if (healthbars[i] != null)
			{
				Destroy(healthbars[i]);
			}
		}

		healthbars.Clear();
	}

	/// <summary>
	/// Hides the box, drops the selection (which also empties forbittenAIs) and removes the health
	/// bars. The toggle states are left as they are.
	/// </summary>
	void OnDisable()
	{
		selectionRt.gameObject.SetActive(false);
		ClearSelected();
		ClearHealthbars();
	}
}
