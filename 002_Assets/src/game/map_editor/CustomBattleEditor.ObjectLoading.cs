/*
 * Turns saved battle entries into live scene objects and also produces camera thumbnails, rotating
 * autosaves and a preview mesh of walkable navigation data. LoadObject resolves a prefab through
 * GetSpecialUnitInstance or GetPrefabInstance and then copies each saved setting onto the new
 * object's components. The thumbnail methods render a stripped copy of the main camera into a
 * shared render texture. DisplayNavigationData and NavPreviewClose form a pair: the first hides
 * the editor UI, fills the static surface and obstacle lists and builds a mesh, and the second
 * undoes that state and frees the mesh.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CustomBattleEditor : MonoBehaviour
{
    /// <summary>
    /// Returns null when no instance could be made, and every setup step below is skipped in that
    /// case. Negative ids go through the special-unit path, which receives the current reference
    /// data and the player's type and equipment. All other ids go through the prefab databases, and
    /// custom unit data is passed only for entries flagged as custom units.
    /// </summary>
    public GameObject LoadObject(CustomBattleData.CustomBattleObject obj, Unit.UnitType playerType, EquipmentPanel.EquipmentPanelData playerEquipment)
    {
        PreviewData previewData = new PreviewData();
        previewData.Set(obj.id, obj.type, obj.isObject, obj.isEquipment, false, obj.isEnvironment, obj.variantIndex, default, default);
        GameObject go = null;
        if (obj.id < 0)
        {
            go = GetSpecialUnitInstance(previewData, currentReferenceData, playerType, playerEquipment);
        }
        else
        {
            go = GetPrefabInstance(previewData, obj.isCustomUnit ? obj.customData : null);
        }
        if (go != null)
        {
            PreparePreviewUnit(go, previewData);
            if (obj.isObject)
            {
                // Tower placement colliders are switched on again for placed towers, after
                // PreparePreviewUnit has run on the instance.
                if (go.GetComponent<Tower>() != null)
                {
                    Tower tower = go.GetComponent<Tower>();
                    if (tower.placementColliders != null)
                    {
                        foreach (Collider collider in tower.placementColliders)
                        {
                            collider.enabled = true;
                        }
                    }
                }

                // Spawners take their queue, direction and limit from the saved entry, so a
                // reloaded spawner behaves as it did when saved.
                UnitSpawner spawner = go.GetComponent<UnitSpawner>();
                if (spawner != null)
                {
                    spawner.SetQueue(obj.spawningQueue);
                    spawner.spawnDirection = obj.unitSpawnerDirection;
                    spawner.spawnLimit = obj.unitSpawnerLimit;
                }

                if (go.GetComponent<GenericBuildingSystemObject>() != null)
                {
                    go.GetComponent<GenericBuildingSystemObject>().forcedBuildingId = obj.genericBuildingId;
                }
            }

            Vector3 targetPos = obj.pos;

            // Only the first row of children is searched for an Animal. The animal's height
            // difference is added to the saved y, so with a saved y of 10 and a difference of 0.5
            // the object is placed at y 10.5.
            Animal animal = go.GetComponentInFirstChildRow<Animal>();

            if (animal != null)
            {
                targetPos.y += animal.GetHeightDifference();
            }

            go.transform.position = targetPos;
            go.transform.rotation = Quaternion.Euler(obj.rot);

            // The behaviour fields are copied onto the editor component first, and then each
            // optional settings block is pushed to its matching runtime component when both exist.
            // A null settings block leaves that component at its prefab default.
            if (go.GetComponent<CustomBattleEditorUnit>() != null)
            {
                CustomBattleEditorUnit cbu = go.GetComponent<CustomBattleEditorUnit>();
                cbu.behaviour = obj.behaviour;
                cbu.lastPosition = go.transform.position;
                // Ship behaviour is copied only for objects tagged Ship, and the object behaviours
                // only when the component reports itself as an object.
                if (go.tag == "Ship")
                {
                    cbu.shipBehaviour = obj.shipBehaviour;
                }
                if (cbu.isObject)
                {
                    cbu.objectTargetBehaviour = obj.objectTargetBehaviour;
                    cbu.buildingBehaviour = obj.buildingBehaviour;
                }

                cbu.dropPlaneData = obj.dropPlaneData;
                cbu.warPlaneData = obj.warPlaneData;
                // Restoring the reference data depends on these flags. A later entry with the
                // elimination flag replaces an earlier one, and squad members are appended in load
                // order.
                if (obj.isCurrentEliminationTarget)
                {
                    currentReferenceData.eliminationTarget = cbu;
                }
                if (obj.isSquadMember)
                {
                    currentReferenceData.squadUnits.Add(go.GetComponent<CustomBattleEditorUnit>());
                }
                // Hostage data is copied onto the editor component only for this one id. The
                // Hostage visuals at the end of the method are driven by obj.hostageData directly.
                if (obj.id == -6)
                {
                    cbu.hostageData = obj.hostageData;
                }
                cbu.helicopterData = obj.helicopterData;
                cbu.transportVehicleData = obj.transportVehicleData;

                cbu.signSettings = obj.signSettings;
                cbu.vehicleColorSettings = obj.vehicleColorSettings;
                if (cbu.vehicleColorSettings != null)
                {
                    ColorChangeableVehicle v = cbu.GetComponent<ColorChangeableVehicle>();
                    if (v != null)
                    {
                        v.SetMaterial(VehicleColorPanel.GetMaterial(cbu.vehicleColorSettings.materialIndex));
                    }
                }
                if (cbu.signSettings != null)
                {
                    TextSign sign = cbu.GetComponent<TextSign>();
                    if (sign != null)
                    {
                        sign.SetDisplayText(cbu.signSettings.textData);
                    }
                }

                cbu.modernWeaponSettings = obj.modernWeaponSettings;
                if (cbu.modernWeaponSettings != null)
                {
                    ModernWeapon w = cbu.GetComponent<ModernWeapon>();
                    if (w != null)
                    {
                        // Attachment data has to be loaded before AttachmentSetup runs, because
                        // the setup is called right after the load.
                        w.LoadAttachmentData(cbu.modernWeaponSettings);
                        w.AttachmentSetup();
                    }
                }
                cbu.shieldFieldSettings = obj.shieldFieldSettings;
                if (cbu.shieldFieldSettings != null)
                {
                    ShieldField_Grenade s = cbu.GetComponent<ShieldField_Grenade>();
                    if (s != null)
                    {
                        s.SetSettings(cbu.shieldFieldSettings);
                    }
                }

                cbu.objectColorSettings = obj.objectColorSettings;
                if (cbu.objectColorSettings != null)
                {
                    ColorAdjustableObject cao = cbu.GetComponent<ColorAdjustableObject>();
                    if (cao != null) cao.AdjustColor(cbu.objectColorSettings.colorIndex);
                }

                cbu.flagSettings = obj.flagSettings;
                if (cbu.flagSettings != null)
                {
                    Flag f = cbu.GetComponent<Flag>();
                    if (f != null) f.SetMaterial(cbu.flagSettings.startType);
                }
            }

            // Finds PlacementLayer colliders within one unit of the saved position and parents the
            // object to the root of any whose root is tagged Ship. The loop does not break, so
            // when several ships match, the last one in the array becomes the parent. SetParent
            // keeps the world position by default.
            if (obj.isOnShip)
            {
                Collider[] cols = Physics.OverlapSphere(obj.pos, 1f, LayerMask.GetMask("PlacementLayer"));
                for (int j = 0; j < cols.Length; j++)
                {
                    if (cols[j].transform.root.tag == "Ship")
                    {
                        go.transform.SetParent(cols[j].transform.root);
                    }
                }
            }

            Hostage host = go.GetComponent<Hostage>();
            if (host != null && obj.hostageData != null)
            {
                host.ChangeVisuals(obj.hostageData.hostageType);
            }
        }

        return go;
    }

    /// <summary>
    /// Merges plain spawn settings and custom-unit entries into one list of 4-tuples. Plain entries
    /// come first, in order, with null custom data. Custom entries follow with the fixed id 12000
    /// and their own type, count field and data. For example, two plain entries and one custom
    /// entry give three results, and the third starts with 12000. Either input may be null.
    /// </summary>
    public static List<Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>> CombineUnitSettingsData(List<Tuple<int, Unit.UnitType, int>> original, List<CustomUnitSpawnEntry> custom)
    {
        var result = new List<Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>>();

        if (original != null)
        {
            for (int i = 0; i < original.Count; i++)
            {
                result.Add(new Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>(original[i].item1, original[i].item2, original[i].item3, null));
            }
        }

        if (custom != null)
        {
            for (int p = 0; p < custom.Count; p++)
            {
                result.Add(new Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>(12000, custom[p].item2, custom[p].item3, custom[p].item4));
            }
        }

        return result;
    }

    /// <summary>
    /// Renders the current main-camera view into the shared thumbnail render texture synchronously
    /// and returns it as a new Texture2D. The caller owns the returned texture.
    /// </summary>
    public Texture2D GetThumbnail()
    {
        if (renderTexture == null) renderTexture = Resources.Load<RenderTexture>("BattleThumbnailRenderTexture");

        // The clone is retagged so that Camera.main keeps resolving to the original camera. Its
        // AudioListener and any fly or RTS camera controllers are removed, because the clone only
        // has to render.
        GameObject newCameraObj = Instantiate(Camera.main.gameObject);
        newCameraObj.tag = "Untagged";
        Destroy(newCameraObj.GetComponent<AudioListener>());
        if (newCameraObj.GetComponent<SmoothFlyCamera>() != null) Destroy(newCameraObj.GetComponent<SmoothFlyCamera>());
        if (newCameraObj.GetComponent<RTSCamera>() != null) Destroy(newCameraObj.GetComponent<RTSCamera>());
        Camera newCam = newCameraObj.GetComponent<Camera>();

        newCam.targetTexture = renderTexture;
        newCameraObj.transform.position = Camera.main.transform.position;
        newCameraObj.transform.rotation = Camera.main.transform.rotation;

        // ReadPixels copies from RenderTexture.active, so the active texture must be set before
        // the render and the read and reset afterwards. The readback texture is sized to match the
        // render texture.
        RenderTexture.active = renderTexture;
        newCam.Render();

        Texture2D tex2D = new Texture2D(renderTexture.width, renderTexture.height);
        tex2D.ReadPixels(new Rect(0, 0, tex2D.width, tex2D.height), 0, 0);
        tex2D.Apply();
        RenderTexture.active = null;

        Destroy(newCameraObj);
        return tex2D;
    }

    /// <summary>
    /// Starts the coroutine and returns at once, so the PNG is not on disk when this call returns.
    /// </summary>
    public void CreateThumbnail(string path)
    {
        StartCoroutine(SaveThumbnail(path));
    }

    /// <summary>
    /// Does the same steps as GetThumbnail but spreads them over several frames with yields, then
    /// encodes to PNG. FileMode.Create overwrites any file already at the path.
    /// </summary>
    IEnumerator SaveThumbnail(string path)
    {
        if (renderTexture == null) renderTexture = Resources.Load<RenderTexture>("BattleThumbnailRenderTexture");

        GameObject newCameraObj = Instantiate(Camera.main.gameObject);
        newCameraObj.tag = "Untagged";
        Destroy(newCameraObj.GetComponent<AudioListener>());
        if (newCameraObj.GetComponent<SmoothFlyCamera>() != null) Destroy(newCameraObj.GetComponent<SmoothFlyCamera>());
        if (newCameraObj.GetComponent<RTSCamera>() != null) Destroy(newCameraObj.GetComponent<RTSCamera>());
        Camera newCam = newCameraObj.GetComponent<Camera>();

        newCam.targetTexture = renderTexture;
        newCameraObj.transform.position = Camera.main.transform.position;
        newCameraObj.transform.rotation = Camera.main.transform.rotation;
        yield return null;

        RenderTexture.active = renderTexture;
        newCam.Render();

        Texture2D tex2D = new Texture2D(renderTexture.width, renderTexture.height);
        tex2D.ReadPixels(new Rect(0, 0, tex2D.width, tex2D.height), 0, 0);
        tex2D.Apply();
        RenderTexture.active = null;
        yield return null;

        // The camera clone is destroyed before encoding. The texture already holds the pixels, so
        // the encode does not need the camera.
        Destroy(newCam.gameObject);
        yield return null;
        byte[] pngBytes = tex2D.EncodeToPNG();

        using (FileStream sr = new FileStream(path, FileMode.Create))
        {
            sr.Write(pngBytes, 0, pngBytes.Length);
        }
        yield return null;
    }

    /// <summary>
    /// In the prefab editor this returns without resetting the timer. With autosaving turned off it
    /// only resets the timer. Otherwise it writes to one of five rotating slots and records the
    /// next slot in PlayerPrefs.
    /// </summary>
    public async Task AutosaveCurrent()
    {
        if (isPrefabEditor) return;
        if (!Settings.autosavingEnabled)
        {
            autosaveTimer = autosaveInterval;
            return;
        }
        isAutosaving = true;
        int autosaveIndex = PlayerPrefs.GetInt("autosaveIndex", 0);
        // A stored index outside 0..4 falls back to slot 0. After slot 4 is written, 5 is stored,
        // and the next call resets it to 0, which gives the rotation.
        if (autosaveIndex < 0 || autosaveIndex >= 5)
        {
            autosaveIndex = 0;
        }

        string targetPath = defaultSavePath + "Autosave_" + autosaveIndex + ".xml";
        autosaveNotification.SetActive(true);

        // A failure in building or serializing the data is only logged. The flag, the timer and
        // the slot index are still advanced below.
        try
        {
            CustomBattleData cbd = GetCurrentBattleData(targetPath);

            await AsyncFileLoader<CustomBattleData>.GetLoader<CustomBattleData>().SerializeToFile(targetPath, cbd);
        }
        catch
        {
            Debug.LogError("Error occurred while saving autosave!");
        }

        isAutosaving = false;
        autosaveTimer = autosaveInterval;

        autosaveNotification.SetActive(false);
        MessageSystem.Instance.ShowMessage("Auto saved battle!", 3f);
        autosaveIndex++;
        PlayerPrefs.SetInt("autosaveIndex", autosaveIndex);
    }

    /// <summary>
    /// Lists every autosave slot file that exists, paired with a timestamp read from inside the
    /// file, in slot order.
    /// </summary>
    public (DateTime, string)[] GetAutosaves()
    {
        List<(DateTime, string)> result = new List<(DateTime, string)>();
        for (int i = 0; i < 5; ++i)
        {
            string path = defaultSavePath + "Autosave_" + i + ".xml";
            if (File.Exists(path))
            {
                DateTime time = default;
                try
                {

                    // Advances the reader nine nodes and expects it to land on an element whose
                    // content parses as a DateTime. Any read or parse failure leaves the time at
                    // default(DateTime), and the path is still returned.
                    using (XmlReader reader = XmlReader.Create(path))
                    {
                        for (int k = 0; k < 9; k++)
                        {
                            reader.Read();
                        }
                        time = reader.ReadElementContentAsDateTime();
                    }
                }
                catch
                {

                }
                result.Add((time, path));
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Runs as async void across many frames, using Task.Yield between stages to update the
    /// progress panel. It leaves the static surface and obstacle lists filled and navPreview set,
    /// and NavPreviewClose is what clears them.
    /// </summary>
    async void DisplayNavigationData()
    {
        isGeneratingNavPreview = true;
        ownCg.alpha = 0.0001f;
        ownCg.interactable = false;
        AsyncOperationPanel.Instance.DeactivateFastLoading();
        UpdateNavigationProgress("Preparing objectss...", 0f);

        // Cached obstacle colliders are enabled so that the surface and obstacle lookups and the
        // generator below see them. Null entries are skipped.
        foreach (CustomBattleEditorUnit obj in CustomBattleEditorUnit.Instances)
        {
            for (int i = 0; i < obj.cachedObstacleColliders.Count; i++)
            {
                if (obj.cachedObstacleColliders[i] == null) continue;
                obj.cachedObstacleColliders[i].enabled = true;
            }
        }

        UpdateNavigationProgress("Preparing objectss...", 0.05f);
        await Task.Yield();
        // The static instance lists are replaced with what is in the scene now, and each surface
        // stores its node data here so it can be reverted at the end.
        List<LandMovementSurfaceObject> surfaces = FindObjectsOfType<LandMovementSurfaceObject>().ToList();
        LandMovementSurfaceObject.instances = surfaces;

        for (int i = 0; i < surfaces.Count; i++)
        {
            surfaces[i].StoreNodeData();
        }
        await Task.Yield();
        LandMovementObstacle.instances = FindObjectsOfType<LandMovementObstacle>().ToList();

        UpdateNavigationProgress("Generating navigation data...", 0.1f);
        await Task.Yield();

        // The generator yields (progress, data) pairs. Progress from 0 to 1 is mapped to 0.1 to
        // 0.5 on the panel, so a generator progress of 0.5 shows 0.3. After the loop, Current
        // holds the last yielded pair, and that pair carries the finished data.
        var enumerator = LandMovementSystemGenerator.GenerateNavigationData(LandMovementSystemLayer.Unit, 1f, RandomEnvironmentGenerator.CurrentHeightmap, (int)CustomTerrain.Instance.size * 3);
        while (enumerator.MoveNext())
        {
            UpdateNavigationProgress("Generating navigation data...", Mathf.Lerp(0.1f, 0.5f, enumerator.Current.Item1));
            await Task.Yield();
        }

        LandMovementSystemData data = enumerator.Current.Item2;
        await Task.Yield();

        // Once generation is done, the obstacle colliders are switched off again. Colliders on the
        // placement and equipment placement layers are left enabled.
        foreach (CustomBattleEditorUnit obj in CustomBattleEditorUnit.Instances)
        {
            for (int i = 0; i < obj.cachedObstacleColliders.Count; i++)
            {
                if (obj.cachedObstacleColliders[i] == null) continue;
                if (obj.cachedObstacleColliders[i].gameObject.layer != placementLayer && obj.cachedObstacleColliders[i].gameObject.layer != equipmentPlacementLayer)
                {
                    obj.cachedObstacleColliders[i].enabled = false;
                }
            }
        }

        UpdateNavigationProgress("Generating navigation mesh...", 0.5f);
        await Task.Yield();

        // The strip template is 0.05 wide, with a half-width of 0.025, and one unit long along z.
        // It is later stretched to the link length.
        float cubedSize = 0.05f;

        cubedSize *= 0.5f;

        Vector3[] verts = new Vector3[] {
            new Vector3(-cubedSize, 0, -0.5f),
            new Vector3(cubedSize, 0, -0.5f),
            new Vector3(-cubedSize, 0, 0.5f),
            new Vector3(cubedSize, 0, 0.5f) };

        int[] tris = new int[] { 0, 2, 1, 1, 2, 3 };
        Vector3[] norms = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };

        //generate mesh with mesh data
        Vector3 groundOffset = Vector3.up * 0.2f;
        MeshData md = new MeshData();

        var nodes = data.nodes;

        // Maps a node's unraised world position to its vertex index, so nodes shared by several
        // triangles reuse one vertex. The edges set records triangle edges as ordered index pairs.
        var verts2 = new Dictionary<Vector3, int>();
        var edges = new HashSet<Vector2Int>();

        // For each walkable node, every pair of walkable neighbours j<k whose mutual link
        // ConfirmLink accepts forms a triangle with the node.
        for (int i = 0; i < nodes.Length; i++)
        {
            LandMovementSystemNode node = nodes[i];
            if (node.walkable)
            {
                for (int j = 0; j < node.neighbours.Length; j++)
                {
                    if (nodes[node.neighbours[j]].walkable)
                    {
                        for (int k = j; k < node.neighbours.Length; k++)
                        {
                            if (nodes[node.neighbours[k]].walkable)
                            {
                                if (j == k) continue;

                                if (ConfirmLink(nodes[node.neighbours[j]], nodes[node.neighbours[k]]))
                                {
                                    //add a triangle
                                    int currentVertCount = md.vertices.Count;

                                    Vector3 vert0 = node.worldPos;
                                    Vector3 vert1 = nodes[node.neighbours[j]].worldPos;
                                    Vector3 vert2 = nodes[node.neighbours[k]].worldPos;

                                    // Only triangles whose cross product has a non-negative y
                                    // component are kept, so every kept triangle has the same
                                    // winding when seen from above. Triangles of the other winding
                                    // are skipped, not flipped.
                                    float cross = Vector3.Cross(vert1 - vert0, vert2 - vert0).y;

                                    if (cross < 0)
                                    {
                                        continue;
                                    }

                                    int vert0Index = -1;

                                    if (verts2.TryGetValue(vert0, out var possibleVertIndex))
                                    {
                                        vert0Index = possibleVertIndex;
                                    }

                                    int vert1Index = -1;

                                    if (verts2.TryGetValue(vert1, out possibleVertIndex))
                                    {
                                        vert1Index = possibleVertIndex;
                                    }

                                    int vert2Index = -1;

                                    if (verts2.TryGetValue(vert2, out possibleVertIndex))
                                    {
                                        vert2Index = possibleVertIndex;
                                    }

                                    if (vert0Index == -1)
                                    {
                                        vert0Index = currentVertCount++;
                                        verts2[vert0] = vert0Index;
                                        vert0 += groundOffset;
                                        md.vertices.Add(vert0);
                                        md.normals.Add(Vector3.up);
                                    }
                                    if (vert1Index == -1)
                                    {
                                        vert1Index = currentVertCount++;
                                        verts2[vert1] = vert1Index;
                                        vert1 += groundOffset;
                                        md.vertices.Add(vert1);
                                        md.normals.Add(Vector3.up);
                                    }
                                    if (vert2Index == -1)
                                    {
                                        vert2Index = currentVertCount++;
                                        verts2[vert2] = vert2Index;
                                        vert2 += groundOffset;
                                        md.vertices.Add(vert2);
                                        md.normals.Add(Vector3.up);
                                    }

                                    md.triangles.Add(vert0Index);
                                    md.triangles.Add(vert1Index);
                                    md.triangles.Add(vert2Index);

                                    edges.Add(new Vector2Int(vert0Index, vert1Index));
                                    edges.Add(new Vector2Int(vert1Index, vert2Index));
                                    edges.Add(new Vector2Int(vert0Index, vert2Index));
                                }
                            }
                        }
                    }
                }
            }
        }

        UpdateNavigationProgress("Generating navigation mesh...", 0.7f);
        await Task.Yield();

        // Second pass: a walkable link that is not already an edge of some triangle is drawn as a
        // thin quad. Both orders of the pair are checked because the edges set is ordered.
        for (int i = 0; i < nodes.Length; i++)
        {
            LandMovementSystemNode node = nodes[i];
            if (node.walkable)
            {
                for (int j = 0; j < node.neighbours.Length; j++)
                {
                    if (nodes[node.neighbours[j]].walkable && ConfirmLink(node, nodes[node.neighbours[j]]))
                    {
                        // TryGetValue leaves 0 when a position has no triangle vertex. A pair
                        // where either lookup gives 0 is skipped, whether the position is missing
                        // or maps to the first vertex.
                        verts2.TryGetValue(node.worldPos, out var nodeVertIndex);
                        verts2.TryGetValue(nodes[node.neighbours[j]].worldPos, out var neighbourVertIndex);
                        if (neighbourVertIndex == 0 || nodeVertIndex == 0 || edges.Contains(new Vector2Int(neighbourVertIndex, nodeVertIndex)) || edges.Contains(new Vector2Int(nodeVertIndex, neighbourVertIndex)))
                        {
                            continue;
                        }

                        //add a square
                        int currentVertCount = md.vertices.Count;

                        // The template is scaled along z by the link length, turned to face along
                        // the link and centred on its midpoint. For nodes 2 units apart, this
                        // gives a quad 0.05 wide and 2 long, halfway between them and 0.2 above.
                        Vector3 direction = node.worldPos - nodes[node.neighbours[j]].worldPos;
                        float longFactor = direction.magnitude;

                        Quaternion rot = Quaternion.LookRotation(direction);

                        for (int k = 0; k < verts.Length; k++)
                        {
                            Vector3 vert = verts[k];
                            vert.z *= longFactor;
                            vert = rot * vert;
                            vert += nodes[node.neighbours[j]].worldPos + direction * 0.5f + groundOffset;
                            md.vertices.Add(vert);
                        }

                        for (int k = 0; k < tris.Length; k++)
                        {
                            md.triangles.Add(currentVertCount + tris[k]);
                        }
                        md.normals.AddRange(norms);
                    }
                }
            }
        }

        UpdateNavigationProgress("Generating navigation mesh...", 0.8f);
        await Task.Yield();
        Mesh mesh = md.ToMesh();

        UpdateNavigationProgress("Generating navigation mesh...", 0.9f);
        await Task.Yield();
        // The normals added by hand are all up, and they are replaced here by normals computed
        // from the triangles.
        mesh.RecalculateNormals();
        await Task.Yield();

        Material mat = new Material(Shader.Find("Standard"));
        mat.color = Color.cyan;
        mat.SetFloat("_Glossiness", 0.0f);
        mat.SetFloat("_Metallic", 0.0f);

        // navPreview holds the created object so that NavPreviewClose can destroy it and its mesh.
        navPreview = new GameObject("NavGrid");
        MeshFilter mf = navPreview.AddComponent<MeshFilter>();
        mf.sharedMesh = mesh;
        MeshRenderer mr = navPreview.AddComponent<MeshRenderer>();
        mr.material = mat;

        UpdateNavigationProgress("Collecting garbage...", 0.95f);
        await Task.Yield();
        enumerator.Dispose();

        // Each surface's node data is restored from the copy stored before generation.
        for (int i = 0; i < surfaces.Count; i++)
        {
            surfaces[i].RevertNodeData();
        }

        System.GC.Collect();

        navPreviewPanel.gameObject.SetActive(true);
        AsyncOperationPanel.Instance.Hide();
        await Task.Yield();
    }

    /// <summary>
    /// Reverses the state left by DisplayNavigationData. The mesh is destroyed explicitly because a
    /// mesh created at runtime is not freed when its GameObject is destroyed.
    /// </summary>
    public void NavPreviewClose()
    {
        ownCg.alpha = 1f;
        ownCg.interactable = true;
        navPreviewPanel.gameObject.SetActive(false);
        LandMovementSurfaceObject.instances.Clear();
        LandMovementObstacle.instances.Clear();
        if (navPreview != null)
        {
            if (navPreview.TryGetComponent(out MeshFilter mf) && mf.sharedMesh != null)
            {
                Destroy(mf.sharedMesh);
            }
            Destroy(navPreview);
        }
        isGeneratingNavPreview = false;
    }

    /// <summary>
    /// The custom-unit icon caches are emptied when the editor is destroyed.
    /// </summary>
    void OnDestroy()
    {
        customUnitBlueIconCache.Clear();
        customUnitRedIconCache.Clear();
    }

    /// <summary>
    /// Both markers are created from their prefabs and start inactive, so they stay hidden until
    /// something activates them.
    /// </summary>
    void InstantiateRequiredObjects()
    {
        airVehicleMarker = Instantiate(airVehicleMarkerPrefab);
        airVehicleMarker.SetActive(false);

        eliminationTargetMarker = Instantiate(eliminationTargetMarkerPrefab);
        eliminationTargetMarker.SetActive(false);
    }

    /// <summary>
    /// Creates the save and thumbnail directories if they are missing. Failures are printed rather
    /// than thrown, so startup continues even when a directory could not be made.
    /// </summary>
    void ValidateSaveDirectories(string defaultSavePath, string defaultSaveThumbnailPath)
    {
        if (!Directory.Exists(defaultSavePath))
        {
            try
            {
                Directory.CreateDirectory(defaultSavePath);
            }
            catch (Exception ex)
            {
                print("[CustomBattleEditor]Could not create default save path at " + defaultSavePath + "\n" + ex.Message + "\n" + ex.StackTrace);
            }
        }

        if (!Directory.Exists(defaultSaveThumbnailPath))
        {
            try
            {
                Directory.CreateDirectory(defaultSaveThumbnailPath);
            }
            catch (Exception ex)
            {
                print("[CustomBattleEditor]Could not create default save thumbnail path at " + defaultSaveThumbnailPath + "\n" + ex.Message + "\n" + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// Chooses a database by flag in the order object, equipment, environment, and returns null for
    /// anything else, which includes units. For objects, the variant index returned by the object
    /// database is written back into previewData.
    /// </summary>
    static GameObject GetPrefab(PreviewData previewData, CustomUnitCreator.CustomUnitData customUnitData = default)
    {
        GameObject prefab;
        if (previewData.isObject)
        {
            var result = GameManager.objectDatabase.GetPrefab(previewData.id, previewData.variantIndex);

            previewData.variantIndex = result.Item2;
            prefab = result.Item1;
        }
        else if (previewData.isEquipment)
        {
            prefab = GameManager.equipmentDatabase.GetPrefab(previewData.id);
        }
        else if (previewData.isEnvironment)
        {
            prefab = GameManager.environmentDatabase.GetPrefab(previewData.id);
        }
        else
        {
            prefab = null;
        }

        return prefab;
    }

    /// <summary>
    /// When no prefab is found and the preview is a unit, the unit database builds the instance
    /// with the custom data. Either way the new object starts at (5000, 5000, 5000) until the
    /// caller moves it. The method returns null when neither path applies.
    /// </summary>
    public static GameObject GetPrefabInstance(PreviewData previewData, CustomUnitCreator.CustomUnitData customUnitData = default)
    {
        GameObject prefab = GetPrefab(previewData, customUnitData);

        if (prefab != null)
        {
            GameObject go = Instantiate(prefab);
            go.transform.position = Vector3.one * 5000;
            return go;
        }
        else if (previewData.IsUnit)
        {
            GameObject go = GameManager.unitDatabase.GetPrefabInstance(previewData.id, previewData.type, customUnitData);
            go.transform.position = Vector3.one * 5000;
            return go;
        }

        return null;
    }
}
