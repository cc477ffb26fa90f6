/*
 * Runs a terrain editing panel: each frame Update raycasts the mouse onto the terrain, selects
 * mesh vertices inside a rotatable square or circular brush, and either reshapes their heights
 * through ModifyTerrain or paints a non-tree mask texture shown by a projector. A road tool places
 * and drags RoadNode handles, keeping loadedRoads in step with the drawn roads through DrawRoads.
 * OnEnable snapshots the vertex heights and loads the editor's roads. Apply writes heights, mask
 * and roads back to CustomBattleEditor, Close reverts the mesh to the snapshot, and OnDisable
 * destroys every object the panel spawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EditTerrainPanel : MonoBehaviour
{
    public ToggleButtonSwitch toolSwitch;
    public ToggleButtonSwitch shapeSwitch;

    public ToggleButtonSwitch roadTypeSwitch;
    public Text roadTypeText;

    public Text shapeText;
    public Slider radiusSlider;
    public Text radiusText;
    public Text heightSliderText;
    public Slider heightSlider;
    public Text speedSliderText;
    public Slider speedSlider;
    public Text rotationText;
    public Slider rotationSlider;
    public Text roadWidthText;
    public Slider roadWidthSlider;
    public Button editExistingButton;
    public Button createNewButton;
    public Text roadToolInfoText;
    public Button resetHeightsButton;
    public Button applyButton;
    public Button closeButton;
    public Toggle clearAreaToggle;
    public Mesh nodeMesh;
    public Material nodeMaterial;
    public GameObject projectorPrefab;
    public Shader projectorShader;
    Texture2D projectorTexture;
    GameObject projector;
    public GameObject editMarkerPrefab;
    GameObject editMarker;
    RectTransform rt;
    /// <summary>
    /// Vertex heights captured in OnEnable, in mesh vertex order; Close restores them and scans
    /// them to decide whether water stays.
    /// </summary>
    float[] initHeights;
    /// <summary>
    /// Each road's data paired with the object drawn for it; the object is null while the road has
    /// fewer than two points or has not been drawn. RoadNode.roadIndex indexes this list.
    /// </summary>
    List<Tuple<CustomBattleData.CustomTerrainData.RoadData, GameObject>> loadedRoads = new List<Tuple<CustomBattleData.CustomTerrainData.RoadData, GameObject>>();
    /// <summary>
    /// Handle objects for road points, rebuilt by DrawRoads; every rebuild destroys all of them,
    /// whichever roads are redrawn.
    /// </summary>
    List<GameObject> currentRoadNodes = new List<GameObject>();
    public GameObject roadNodePrefab;
    /// <summary>
    /// Either the cursor node that follows the mouse while new points are placed, or the existing
    /// handle being dragged; placement clicks are ignored while it is null.
    /// </summary>
    GameObject currentRoadNode;
    /// <summary>
    /// True after Create New, when clicks append points to the last road; false in edit mode, when
    /// handles are dragged.
    /// </summary>
    bool roadPlacement;
    const int previewInterpolationIterations = 2;
    /// <summary>
    /// Pixels of exactly this colour count as non-tree area in GetCurrentNonTreeArea; any other
    /// colour reads as false.
    /// </summary>
    static readonly Color colorTrue = Color.red;
    static readonly Color colorFalse = new Color(0.804f, 0.804f, 0.804f, 0.804f);
    List<Tuple<int, int>> worldGroundVertSolver;
    /// <summary>
    /// Matches the height slider's maximum of 40 after the division by 3 that ModifyTerrain applies
    /// to the slider value.
    /// </summary>
    private const float maxHeight = 40f / 3f;

    // Use this for initialization
    void Start()
    {
        rt = gameObject.GetComponent<RectTransform>();
        closeButton.onClick.AddListener(() =>
        {
            // A non-null currentHeightPoints means heights were applied earlier, so the mesh
            // returns to this session's snapshot rather than the terrain's own original.
            if (CustomBattleEditor.Instance.currentHeightPoints != null)
            {
                CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().RevertToOriginal(initHeights);
            } else
            {
                CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().RevertToOriginal();
            }
            CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().ShowChildren();
            if (CustomBattleEditor.Instance.currentTerrain.GetComponentInChildren<LPWAsset.LowPolyWaterScript>() != null)
            {
                bool works = false;
                // Water is kept only if at least one snapshot height is at or below -0.05;
                // otherwise the water object created in OnEnable is destroyed.
                for (int i = 0; i < initHeights.Length; i++)
                {
                    if (initHeights[i] <= -0.05f)
                    {
                        works = true;
                    }
                }
                if (!works)
                {
                    Destroy(CustomBattleEditor.Instance.currentTerrain.GetComponentInChildren<LPWAsset.LowPolyWaterScript>().gameObject);
                }
            }
            this.gameObject.SetActive(false);
        });
        applyButton.onClick.AddListener(() =>
        {
            CustomBattleEditor.Instance.currentHeightPoints = CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().GetModifiedPoints();
            // The mask is read back from the projector texture, so painted pixels become the saved
            // non-tree area.
            CustomBattleEditor.Instance.nonTreeArea = GetCurrentNonTreeArea();
            // Only the road data is kept; the drawn objects are destroyed in OnDisable when the
            // panel is hidden.
            CustomBattleEditor.Instance.roads = loadedRoads.Select(n => n.item1).ToList();
            // The rebuild runs 0.1 seconds later through a by-name Invoke, after this panel has
            // been deactivated.
            CustomBattleEditor.Instance.Invoke("EditTerrainPanelRebuild", 0.1f);
            this.gameObject.SetActive(false);
        });
        toolSwitch.onValueChanged += () =>
        {
            // Selecting tool 3 also forces brush shape 2, which gives that tool the distance
            // falloff in ModifyTerrain.
            if (toolSwitch.SelectedIndex == 3)
            {
                shapeSwitch.SelectedIndex = 2;
            }
            int index = toolSwitch.SelectedIndex;
            // Brush shape, radius and rotation controls show for tools 0–5 and 7; speed shows only
            // for the height tools 0–2, 4 and 5, the target height only for tool 2, and the road
            // controls only for tool 6.
            shapeText.gameObject.SetActive(index <= 5 || index == 7);
            shapeSwitch.gameObject.SetActive(index <= 5 || index == 7);

            radiusText.gameObject.SetActive(index <= 5 || index == 7);
            radiusSlider.gameObject.SetActive(index <= 5 || index == 7);

            speedSliderText.gameObject.SetActive(index <= 2 || index == 4 || index == 5);
            speedSlider.gameObject.SetActive(index <= 2 || index == 4 || index == 5);

            rotationText.gameObject.SetActive(index <= 5 || index == 7);
            rotationSlider.gameObject.SetActive(index <= 5 || index == 7);

            heightSliderText.gameObject.SetActive(index == 2);
            heightSlider.gameObject.SetActive(index == 2);

            clearAreaToggle.gameObject.SetActive(index == 7);

            roadTypeText.gameObject.SetActive(index == 6);
            roadTypeSwitch.gameObject.SetActive(index == 6);
            roadWidthText.gameObject.SetActive(index == 6);
            roadWidthSlider.gameObject.SetActive(index == 6);
            createNewButton.gameObject.SetActive(index == 6);
            editExistingButton.gameObject.SetActive(index == 6);
            roadToolInfoText.gameObject.SetActive(index == 6);
        };
        // Selecting 1 and then 0 leaves tool 0 active while making the selection change, so a
        // change-triggered handler lays out the controls for tool 0.
        toolSwitch.SelectedIndex = 1;
        toolSwitch.SelectedIndex = 0;

        resetHeightsButton.onClick.AddListener(
            () =>
            {
                MeshFilter meshFilter = CustomBattleEditor.Instance.currentTerrain.GetComponent<MeshFilter>();
                Vector3[] vertices = meshFilter.sharedMesh.vertices;
                // Each vertex keeps x and z and takes the root height with the same index, so the
                // root array must be at least as long as the vertex array.
                float[] roots = CustomTerrain.Instance.RootHeights;
                for (int i = 0; i < vertices.Length; ++i)
                {
                    vertices[i] = new Vector3(vertices[i].x, roots[i], vertices[i].z);
                }
                meshFilter.sharedMesh.vertices = vertices;
                meshFilter.sharedMesh.RecalculateNormals();
                // Clearing this makes Close fall back to the parameterless RevertToOriginal.
                CustomBattleEditor.Instance.currentHeightPoints = null;
            });

        createNewButton.onClick.AddListener(() =>
        {
            // The new road starts with no points and uses the current type and width;
            // RoadToolIteration always appends to the last entry, which is this one.
            loadedRoads.Add(new Tuple<CustomBattleData.CustomTerrainData.RoadData, GameObject>(new CustomBattleData.CustomTerrainData.RoadData(roadTypeSwitch.SelectedIndex, new List<SerializableVector3>(), roadWidthSlider.value), null));
            if (currentRoadNode == null)
            {
                currentRoadNode = Instantiate(roadNodePrefab);
            }
            // Handles from earlier placement or editing are removed so that currentRoadNodes holds
            // only the new road's handles.
            for (int i = 0; i < currentRoadNodes.Count; i++)
            {
                Destroy(currentRoadNodes[i]);
            }
            currentRoadNodes.Clear();
            roadPlacement = true;
            roadToolInfoText.text = "Click somewhere to place nodes for the current road.";
        });

        editExistingButton.onClick.AddListener(() =>
        {
            // Removing the cursor node means no handle is being dragged until one is clicked in
            // Update.
            if (currentRoadNode != null)
            {
                Destroy(currentRoadNode);
            }
            // Redraws every road with handles, each tagged with its road and point index so that a
            // drag or delete finds its point.
            DrawRoads(loadedRoads, true);
            roadPlacement = false;
            roadToolInfoText.text = "Drag a node to modify the road.\nHover over it with the cursor and press the delete button to delete it.";
        });

        heightSlider.maxValue = 40f;
        roadWidthSlider.minValue = 1f;
        roadWidthSlider.maxValue = 30f;
    }

    private void OnEnable()
    {
        // Without an editor or terrain there is nothing to snapshot; the rest of the setup is
        // skipped.
        if (CustomBattleEditor.Instance == null || CustomBattleEditor.Instance.currentTerrain == null)
        {
            initHeights = null;
        }
        else
        {
            CustomBattleEditor.Instance.currentTerrain.GetComponent<CustomTerrain>().HideChildren();
            Mesh mesh = CustomBattleEditor.Instance.currentTerrain.GetComponent<MeshFilter>().sharedMesh;
            Vector3[] verts = mesh.vertices;
            initHeights = new float[verts.Length];
            for (int i = 0; i < verts.Length; ++i)
            {
                initHeights[i] = verts[i].y;
            }
            CustomBattleEditor.Instance.environmentGenerator.GenerateWater(CustomBattleEditor.Instance.currentTerrain, CustomBattleEditor.Instance.terrainBiomeSelection.GetEnumValue<TerrainType>());

            roadPlacement = false;


            // Each road starts with a null object; DrawRoads fills in objects only for roads with
            // at least two points.
            loadedRoads.Clear();
            for (int i = 0; i < CustomBattleEditor.Instance.roads.Count; i++)
            {
                loadedRoads.Add(new Tuple<CustomBattleData.CustomTerrainData.RoadData, GameObject>(CustomBattleEditor.Instance.roads[i], null));
            }
            DrawRoads(loadedRoads);

            worldGroundVertSolver = CustomBattleEditor.Instance.WorldGroundVertSolver;
            CustomTerrain.Instance.worldGround.gameObject.SetActive(false);
            if (projector == null)
            {
                // The projector is centred at 150 or 300 on x and z depending on the terrain size
                // setting, and the Euler rotation of 90 on x points it straight down.
                projector = Instantiate(projectorPrefab, RandomEnvironmentGenerator.Instance.CurrentTerrainSize == TerrainSize.Default ? new Vector3(150, 10, 150) : new Vector3(300f, 10f, 300f), Quaternion.Euler(90, 0, 0));
                var projectorComponent = projector.GetComponent<Projector>();
                projectorComponent.ignoreLayers = -8193;
                // Half of the texture's width, so one mask pixel maps to one unit of the
                // orthographic projection.
                projectorComponent.orthographicSize = (int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3 * 0.5f;
                projectorComponent.material = new Material(projectorShader);
                // The mask texture is square, at three times the terrain size value per side.
                int size = (int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3;
                projectorTexture = new Texture2D(size, size);
                projectorComponent.material.SetTexture("_ShadowTex", projectorTexture);
                projectorComponent.material.SetFloat("_Power", 0.5f);
                projector.SetActive(false);

                var area = CustomBattleEditor.Instance.nonTreeArea;
                // With no stored area nothing is painted; otherwise every true cell of the stored
                // area is redrawn in colorTrue at the same coordinates.
                if (area == null || area.Size == 0)
                {
                    area = new CustomBattleData.CustomTerrainData.NonTreeArea((int)RandomEnvironmentGenerator.Instance.CurrentTerrainSize * 3);
                }
                else
                {
                    for (int i = 0; i < size; i++)
                    {
                        for (int j = 0; j < size; j++)
                        {
                            if (area.Get(i, j))
                            {
                                projectorTexture.SetPixel(i, j, colorTrue);
                            }
                        }
                    }
                    projectorTexture.Apply();
                }
            }
            if (editMarker == null)
            {
                editMarker = Instantiate(editMarkerPrefab);
                editMarker.gameObject.SetActive(false);
            }
        }
    }

    private CustomBattleData.CustomTerrainData.NonTreeArea GetCurrentNonTreeArea()
    {
        // Without a projector texture an empty area is returned.
        if (projectorTexture == null)
        {
            return new CustomBattleData.CustomTerrainData.NonTreeArea();
        }
        var area = new CustomBattleData.CustomTerrainData.NonTreeArea(projectorTexture.width);
        // The texture is square, so width bounds both loops.
        for (int i = 0; i < projectorTexture.width; i++)
        {
            for (int j = 0; j < projectorTexture.width; j++)
            {
                area.Set(i, j, projectorTexture.GetPixel(i, j) == colorTrue);
            }
        }

        return area;
    }

    private void OnDisable()
    {
        CustomBattleEditor.Instance.environmentSettingsPanel.GetComponent<CanvasGroup>().alpha = 1;
        // Removes every spawned object: handles, the cursor node, drawn roads, the projector and
        // the edit marker; OnEnable creates new ones the next time the panel opens.
        for (int i = 0; i < currentRoadNodes.Count; i++)
        {
            Destroy(currentRoadNodes[i]);
        }
        currentRoadNodes.Clear();
        if (currentRoadNode != null)
        {
            Destroy(currentRoadNode);
        }
        for (int i = 0; i < loadedRoads.Count; i++)
        {
            if (loadedRoads[i].item2 != null)
            {
                Destroy(loadedRoads[i].item2);
            }
        }
        loadedRoads.Clear();
        roadToolInfoText.text = "";
        if (projector != null)
        {
            Destroy(projector);
        }
        if (editMarker != null)
        {
            Destroy(editMarker);
        }

        // Brush edits change only the rendered mesh while the button is held; reassigning the
        // collider mesh here brings collision up to date with the final heights.
        CustomTerrain.Instance.GetComponent<MeshFilter>().sharedMesh.RecalculateNormals();
        CustomTerrain.Instance.GetComponent<MeshCollider>().sharedMesh = CustomTerrain.Instance.GetComponent<MeshFilter>().sharedMesh;
    }

    // Update is called once per frame
    void Update()
    {
        // While a slider holds UI focus the whole frame is skipped, so dragging a slider does not
        // also paint the terrain.
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Slider>() != null)
        {
            return;
        }


        if (toolSwitch.SelectedIndex == 7)
        {
            if (!projector.activeInHierarchy)
            {
                projector.SetActive(true);
            }
        }
        else if (projector.activeInHierarchy)
        {
            projector.SetActive(false);
        }

        // Leaving the road tool drops the cursor or dragged node.
        if (toolSwitch.SelectedIndex != 6)
        {
            if (currentRoadNode != null)
            {
                Destroy(currentRoadNode);
            }
        }

        if (toolSwitch.SelectedIndex == 6)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && currentRoadNode != null)
            {
                Destroy(currentRoadNode);
            }
            editMarker.gameObject.SetActive(false);
        }
        else
        {
            editMarker.gameObject.SetActive(true);
        }
        GameObject terrainObject = CustomBattleEditor.Instance.currentTerrain;
        Mesh m = terrainObject.GetComponent<MeshFilter>().sharedMesh;
        Vector3 objectScale = terrainObject.transform.localScale;
        // A copy of the vertex array; the scaling below only affects this copy and is used for
        // brush selection, while ModifyTerrain reads a fresh copy of the mesh vertices.
        Vector3[] verts = m.vertices;

        MeshFilter worldGround = CustomBattleEditor.Instance.WorldGroundMeshFilter;
        Vector3 midPoint = Camera.main.transform.position;
        midPoint.y = 0;
        RaycastHit temp;

        // A road handle under the cursor can be picked only when no node is already held; this
        // raycast uses the Default layer, the terrain raycast below uses TerrainPlane.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out temp, Mathf.Infinity, LayerMask.GetMask("Default")) && currentRoadNode == null && temp.transform.GetComponent<RoadNode>() != null)
        {
            if (Input.GetKey(KeyCode.Mouse0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                currentRoadNode = temp.transform.gameObject;
            }

            if (Input.GetKey(InputControls.Current.deleteKey.code) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                currentRoadNode = temp.transform.gameObject;
                // Deleting a point leaves the handles' point indices stale; the DrawRoads call
                // below recreates the handles with fresh indices.
                loadedRoads[currentRoadNode.GetComponent<RoadNode>().roadIndex].item1.points.RemoveAt(currentRoadNode.GetComponent<RoadNode>().pointIndex);
                // A road left with one point or none is destroyed and removed, which shifts the
                // road index of every later road by one.
                if (loadedRoads[currentRoadNode.GetComponent<RoadNode>().roadIndex].item1.points.Count <= 1)
                {
                    if (loadedRoads[currentRoadNode.GetComponent<RoadNode>().roadIndex].item2 != null)
                    {
                        Destroy(loadedRoads[currentRoadNode.GetComponent<RoadNode>().roadIndex].item2);
                    }
                    loadedRoads.RemoveAt(currentRoadNode.GetComponent<RoadNode>().roadIndex);
                }
                currentRoadNode = null;
                DrawRoads(loadedRoads, true);
            }
        }

        RaycastHit hit;
        // On a hit the brush centre moves to the hit point; on a miss it stays at the camera
        // position flattened to y = 0.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane")))
        {
            midPoint = hit.point;
            if (toolSwitch.SelectedIndex == 6)
            {
                if (currentRoadNode != null)
                {
                    // Follow mouse
                    currentRoadNode.transform.position = hit.point;
                }
                // The road tool never reaches the brush code below; it returns whether or not the
                // terrain was hit.
                RoadToolIteration(hit);
                return;
            }
        }

        if (toolSwitch.SelectedIndex == 6)
        {
            // Escape drops the cursor node, which ends point placement because RoadToolIteration
            // ignores clicks while it is null.
            if (Input.GetKeyDown(KeyCode.Escape) && currentRoadNode != null)
            {
                Destroy(currentRoadNode);
            }
            return;
        }

        if (editMarker != null && editMarker.activeInHierarchy)
        {
            editMarker.transform.rotation = Quaternion.Euler(90f, rotationSlider.value, 0f);
        }

        if (toolSwitch.SelectedIndex == 7)
        {
            // The mask painter ignores the rotation slider and keeps the marker unrotated.
            editMarker.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        }

        List<int> indexList = new List<int>();

        //Show the indicator for the currently selected settings
        float radius = radiusSlider.value;
        // The radius slider acts as a squared radius: the box bounds use its square root, while
        // the circle test compares FlatSquareDistance with the slider value itself. A slider value
        // of 25 gives a half-width of 5.
        float squareRadius = Mathf.Sqrt(radiusSlider.value);
        float modShape = shapeSwitch.SelectedIndex;
        // Offsets are rotated back by the marker's yaw so that square and ramp brushes select in
        // the marker's own axes.
        Quaternion invRotation = Quaternion.Inverse(Quaternion.Euler(0, editMarker.transform.eulerAngles.y, 0));
        Vector3 v;
        for (int i = 0; i < verts.Length; i++)
        {
            verts[i] *= objectScale.x;

            v = verts[i] - midPoint;
            v = invRotation * v;

            // Shapes 0 and 5 use the rotated square; every other shape uses an unrotated box
            // followed by the circle test.
            if (modShape == 0 || modShape == 5)
            {
                if (Mathp.Abs(v.x) > squareRadius || Mathp.Abs(v.z) > squareRadius)
                {
                    continue;
                }
            }
            else if (Mathp.Abs(verts[i].x - midPoint.x) > squareRadius || Mathp.Abs(verts[i].z - midPoint.z) > squareRadius || Mathp.FlatSquareDistance(midPoint, verts[i]) > radius)
            {
                continue;
            }

            bool intersectWithHole = false;
            foreach (TerrainHole hole in TerrainHole.Instances)
            {
                // Vertices within 3.1 of any terrain hole are left out of the selection.
                if (hole.AreaContainsPoint(verts[i], 3.1f))
                {
                    intersectWithHole = true;
                    break;
                }
            }
            if (intersectWithHole)
            {
                continue;
            }

            indexList.Add(i);
            // The marker is shown and moved only when at least one vertex is selected, placed 20
            // units above the brush centre and sized to the square half-width.
            editMarker.gameObject.SetActive(true);
            editMarker.transform.position = midPoint + Vector3.up * 20;

            var projector = editMarker.GetComponent<Projector>();
            projector.orthographicSize = squareRadius;
            var m2 = projector.material;

            // The marker texture follows the brush shape; indices 0 to 5 select rectangle, circle,
            // smooth circle, noise circle, smooth noise circle and gradient ramp.
            if (shapeSwitch.SelectedIndex == 0)
            {
                m2.SetTexture("_ShadowTex", GameManager.ResourceReferences.rectTerrainPaintTexture);
            }
            else if (shapeSwitch.SelectedIndex == 1)
            {
                m2.SetTexture("_ShadowTex", GameManager.ResourceReferences.circleTerrainPaintTexture);
            }
            else if (shapeSwitch.SelectedIndex == 2)
            {
                m2.SetTexture("_ShadowTex", GameManager.ResourceReferences.smoothCircleTerrainPaintTexture);
            }
            else if (shapeSwitch.SelectedIndex == 3)
            {
                m2.SetTexture("_ShadowTex", GameManager.ResourceReferences.circleNoiseTerrainPaintTexture);
            }
            else if (shapeSwitch.SelectedIndex == 4)
            {
                m2.SetTexture("_ShadowTex", GameManager.ResourceReferences.smoothCircleNoiseTerrainPaintTexture);
            }
            else if (shapeSwitch.SelectedIndex == 5)
            {
                m2.SetTexture("_ShadowTex", GameManager.ResourceReferences.gradientRampTerrainPaintTexture);
            }
        }

        if (Input.GetKey(KeyCode.Mouse0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            if (toolSwitch.SelectedIndex == 7)
            {
                // With Clear Area on, pixels are reset to colorFalse, which GetCurrentNonTreeArea
                // reads back as false.
                Color color = !clearAreaToggle.isOn ? colorTrue : colorFalse;
                int count = indexList.Count;
                for (int i = 0; i < count; i++)
                {
                    Vector3 temp2 = verts[indexList[i]];
                    int size = projectorTexture.width;
                    // The scaled vertex x and z are rounded to a pixel, and a 3×3 block around it
                    // is painted, clipped to the texture. A vertex at (10.4, 0, 7.6) paints pixels
                    // 9–11 on x and 7–9 on z.
                    int x = Mathf.RoundToInt(temp2.x);
                    int z = Mathf.RoundToInt(temp2.z);
                    for (int j = -1; j < 2; j++)
                    {
                        for (int k = -1; k < 2; k++)
                        {
                            if (x + j >= 0 && x + j < size && z + k >= 0 && z + k < size)
                            {
                                projectorTexture.SetPixel(x + j, z + k, color);
                            }
                        }
                    }
                }
                projectorTexture.Apply();
            }
            else
            {
                ModifyTerrain(indexList, terrainObject.GetComponent<MeshFilter>(), m, midPoint, invRotation, objectScale.x, worldGround, worldGroundVertSolver);
            }
        }

        if (Input.GetKeyUp(KeyCode.Mouse0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            // Releasing the mouse refreshes collision once, rather than on every frame of the
            // stroke.
            terrainObject.GetComponent<MeshCollider>().sharedMesh = terrainObject.GetComponent<MeshFilter>().sharedMesh;
        }

    }

    private void RoadToolIteration(RaycastHit hit)
    {
        if (roadPlacement)
        {
            // GetKeyDown makes each click add exactly one point, and placement needs the cursor
            // node, so after Escape clicks add nothing.
            if (Input.GetKeyDown(KeyCode.Mouse0) && currentRoadNode != null && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                currentRoadNodes.Add(Instantiate(roadNodePrefab, hit.point, Quaternion.identity));
                // The point goes to the last road in the list, the one Create New appended.
                loadedRoads[loadedRoads.Count - 1].item1.points.Add((SerializableVector3)hit.point);
                if (loadedRoads[loadedRoads.Count - 1].item1.points.Count > 1)
                {
                    // Redrawing only the new road destroys all handles and recreates them tagged
                    // with road index 0 of the one-element list; the loop below retags them with
                    // the road's real index.
                    DrawRoads(new List<Tuple<CustomBattleData.CustomTerrainData.RoadData, GameObject>>() { loadedRoads[loadedRoads.Count - 1] }, true);
                    for (int j = 0; j < currentRoadNodes.Count; j++)
                    {
                        currentRoadNodes[j].GetComponent<RoadNode>().SetRoadPointIndex(loadedRoads.Count - 1, j);
                    }
                }
            }
        }
        else if (currentRoadNode != null)
        {
            if (Input.GetKeyUp(KeyCode.Mouse0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                // On release the dragged handle's current position, the last terrain hit, replaces
                // the point it was tagged with, and every road is redrawn.
                loadedRoads[currentRoadNode.GetComponent<RoadNode>().roadIndex].item1.points[currentRoadNode.GetComponent<RoadNode>().pointIndex] = (SerializableVector3)hit.point;
                currentRoadNode = null;
                DrawRoads(loadedRoads, true);
            }
        }
    }

    private void DrawRoads(List<Tuple<CustomBattleData.CustomTerrainData.RoadData, GameObject>> roads, bool withPoints = false)
    {
        // Only the passed roads lose their drawn objects, but all handles are destroyed, so any
        // handles wanted afterwards must be recreated here or by the caller.
        for(int i = 0; i < roads.Count; ++i)
        {
            if (roads[i].item2 != null)
            {
                Destroy(roads[i].item2);
            }
        }

        for (int i = 0; i < currentRoadNodes.Count; i++)
        {
            Destroy(currentRoadNodes[i]);
        }
        currentRoadNodes.Clear();

        for (int i = 0; i < roads.Count; ++i)
        {
            // A road needs at least two points to be drawn; with fewer its object is set to null
            // and it gets no handles.
            if (roads[i].item1.points.Count > 1)
            {
                if (withPoints)
                {
                    for (int j = 0; j < roads[i].item1.points.Count; j++)
                    {
                        GameObject temp = Instantiate(roadNodePrefab, (Vector3)roads[i].item1.points[j], Quaternion.identity);
                        temp.GetComponent<RoadNode>().SetRoadPointIndex(i, j);
                        currentRoadNodes.Add(temp);
                    }
                }

                // The drawn object is written back into the shared tuple, so a one-element list
                // from RoadToolIteration updates the matching entry in loadedRoads.
                roads[i].item2 = RandomEnvironmentGenerator.DrawRoad(roads[i].item1);
            }
            else
            {
                roads[i].item2 = null;
            }
        }
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
    private void ModifyTerrain(List<int> indexList, MeshFilter meshFilter, Mesh m, Vector3 midPoint, Quaternion dirRotation, float terrainScale, MeshFilter worldGround, List<Tuple<int, int>> worldGroundVertSolver)
    {
        Vector3[] verts = m.vertices;
        Vector3[] worldGroundVerts = worldGround.sharedMesh.vertices;

        // The step scales with frame time and the speed slider, so an edit changes heights at the
        // same rate per second at any frame rate.
        float time = Time.deltaTime * 2f;
        float radius = Mathf.Sqrt(radiusSlider.value);
        // The falloff radius is the square root of twice the slider value, so it reaches past the
        // selection box. A slider value of 8 gives 4.
        float finalRadius = Mathf.Sqrt(radiusSlider.value * 2f);
        float finalHeight = heightSlider.value / 3f;
        float speed = speedSlider.value;
        float modShape = shapeSwitch.SelectedIndex;
        int modTool = toolSwitch.SelectedIndex;
        int indexListCount = indexList.Count;
        for (int i = 0; i < indexListCount; ++i)
        {
            int index = indexList[i];
            Vector3 pnt = verts[index];

            float iterTime = time * speed;
            float newminHeight = 0f;

            if (modShape == 2 || modShape == 4)
            {
                // The step falls off linearly with distance and is multiplied by 5. With
                // finalRadius 4, a vertex 2 away gets a factor of 2.5, which becomes 0.5 after the
                // 0.2 below for every tool except 3.
                iterTime *= (finalRadius - Mathp.FlatDistance(midPoint, pnt * terrainScale)) / finalRadius * 5f;

                if (toolSwitch.SelectedIndex != 3)
                {
                    iterTime *= 0.2f;
                    if (iterTime < 0)
                    {
                        iterTime = 0;
                    }
                }
            }
            if (modShape == 5)
            {
                float ratio = 0f;
                Vector3 yod = pnt * 3f - midPoint;
                yod.y = 0f;
                yod = dirRotation * yod;
                // The ramp ratio runs along the marker's z axis, from 0 at -radius to 1 at
                // +radius, so one edge barely moves and the opposite edge gets the full step.
                ratio = (yod.z + radius) / (radius * 2f);

                iterTime *= ratio;
            }

            if (modShape == 3 || modShape == 4)
            {
                // Noise shapes raise the step by up to 30 percent, varying with the vertex
                // position.
                iterTime *= 1f + Mathf.PerlinNoise(pnt.x * 0.99f, pnt.z * 0.99f) * 0.3f;
            }
            if (modTool == 0)
            {
                pnt += new Vector3(0, iterTime, 0);
            }
            else if (modTool == 1)
            {
                pnt += new Vector3(0, -iterTime, 0);
            }
            else if (modTool == 2)
            {
                // Tool 2 eases each height toward the slider value divided by 3; a slider value of
                // 30 gives a target of 10.
                pnt.y = Mathp.Lerp(pnt.y, finalHeight, iterTime * 2f);
            }
            else if (modTool == 3)
            {
                pnt += new Vector3(0, -iterTime, 0);
                // Tools 3, 4 and 5 also lower the height floor, to -0.5, -10 and -100; the other
                // tools keep a floor of 0.
                newminHeight = -0.5f;
            }
            else if (modTool == 4)
            {
                pnt -= new Vector3(0, iterTime, 0);
                newminHeight = -10f;
            }
            else if (modTool == 5)
            {
                // The average is taken over verts, which already holds this frame's changes to the
                // vertices handled earlier in the loop.
                pnt.y = Mathp.Lerp(pnt.y, indexList.Average(n => verts[n].y), iterTime);
                newminHeight = -100f;
            }
            // Every edited height ends between its tool's floor and maxHeight.
            pnt.y = Mathp.Clamp(pnt.y, newminHeight, maxHeight);
            verts[index] = pnt;
        }

        m.vertices = verts;
        m.RecalculateNormals();
        // Only the rendered mesh changes here; the collider is refreshed on mouse release and in
        // OnDisable.
        meshFilter.sharedMesh = m;

        var worldGroundMesh = worldGround.sharedMesh;
        worldGroundMesh.vertices = worldGroundVerts;
        worldGround.sharedMesh = worldGroundMesh;
    }
}
