/*
 * Saves the drawing as one JSON file and rebuilds a canvas from one. SaveDrawing and WriteAutoSave
 * both get their text from BuildSaveJson. BuildSaveJson walks the parent transforms set in the
 * inspector, asks SaveBuildManager for each object's JSON, parses that back into a typed record
 * and serializes one Serializablelist. LoadDrawing reads and checks the file, then BuildFromData
 * hands each record to SaveBuildManager in a fixed order: chambers, lines and runs, environment,
 * line labels, settings, reference picture, title blocks and legend. hasUnsavedChanges arms
 * autoSavePending every frame, and a manual save or FinishLoad clears both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using DataModels;
using SaveBuildManagerNamespace;
using SFB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Saves and loads the drawing as a .drainage file. Sits on the canvas root beside
/// SaveBuildManager, which reads the prefabs and parents held here.
/// </summary>
public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Written as saveVersion. Files with no version or one starting with "1." are legacy files
    /// and go through SaveBuildManager's legacy conversion.
    /// </summary>
    public const string CurrentSaveVersion = "2.0";
    /// <summary>
    /// Kept without the dot; SaveDrawing adds "." + this, so a typed "plan" becomes
    /// "plan.drainage", while "Plan.DRAINAGE" is left as it is because the check ignores case.
    /// </summary>
    public const string FileExtension = "drainage";

    [Header("State")]
    public bool hasUnsavedChanges;
    /// <summary>
    /// The saveVersion of the file being loaded; empty or "1.*" means a legacy file.
    /// </summary>
    public string loadedFileVersion;

    /// <summary>
    /// The file this drawing was last saved to or opened from; empty for a new drawing, so the
    /// first Save asks for a path.
    /// </summary>
    public string currentFilePath;

    /// <summary>
    /// Set when there are changes the auto-save has not yet written.
    /// </summary>
    private bool autoSavePending;
    /// <summary>
    /// The last auto-saved JSON with its lastSaved entry cut out. WriteAutoSave compares against
    /// it, so a drawing that differs only in its save time writes nothing. It stays null until the
    /// first auto-save succeeds.
    /// </summary>
    private string lastAutoSaveJson;

    [Header("Prefabs")]
    public GameObject DotPrefab;
    public GameObject AcoPrefab;
    public GameObject LinePrefab;
    public GameObject PlotBasePrefab;
    public GameObject PointPrefab;
    public GameObject LineBasePrefab;
    public GameObject LinePointPrefab;
    public GameObject CirclePrefab;
    public GameObject SquarePrefab;
    public GameObject AssetPrefab;
    public GameObject TextBoxPrefab;
    public GameObject DefectPrefab;
    public GameObject BracketPrefab;
    public GameObject TextPrefab_Dim;

    [Header("Sprites")]
    public Sprite BushSprite;
    public Sprite TreeSprite;

    [Header("Parents")]
    public Transform DotParent;
    public Transform LineParent;
    public Transform PlotParent;
    public Transform LineShapeParent;
    public Transform CircleParent;
    public Transform SquareParent;
    public Transform FoliageParent;
    public Transform RoadParent;
    public Transform TextBoxParent;
    public Transform DefectParent;
    /// <summary>
    /// BuildSaveJson skips any parent left unset, so that kind of object is then missing from the
    /// file.
    /// </summary>
    public Transform DimensionParent;

    UIServiceHub app;
    SaveBuildManager sbm;

    void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        // Either may stay null here; most methods check app, and BuildSaveJson and LoadDrawing
        // look up sbm again when it is missing.
        sbm = GetComponent<SaveBuildManager>();

        // The legend belongs to the drawing: a new canvas starts with an empty legend, which
        // export mode configures on first open and a loaded file fills.
        if (app != null && app.legendScript != null)
        {
            app.legendScript.LoadSaveData(null);
        }
    }

    void Update()
    {
        // Any unsaved change arms the auto-save; WriteAutoSave skips a drawing it has already
        // written unchanged.
        if (hasUnsavedChanges)
        {
            // While hasUnsavedChanges stays true, this sets the flag again on every frame, even
            // right after WriteAutoSave cleared it. So the comparison with lastAutoSaveJson, not
            // this flag, is what stops repeated writes of the same drawing.
            autoSavePending = true;
        }
    }

    /// <summary>
    /// Clears only the pending flag; lastAutoSaveJson is kept, so the next auto-save still compares
    /// against the last file it wrote.
    /// </summary>
    public void ClearAutoSaveFlag()
    {
        autoSavePending = false;
    }

    // ── Save ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Save As, or Save of a drawing that has no file yet, asks for the path through the file
    /// dialog; a cancelled dialog saves nothing.
    /// </summary>
    public void SaveDrawing(bool saveAs)
    {
        // For a drawing that already has a file, a plain Save writes straight over it without
        // opening a dialog.
        string path = currentFilePath;

        if (saveAs || string.IsNullOrEmpty(path))
        {
            // The dialog opens in the folder of the current file, or with no folder for a new
            // drawing, and suggests the current drawing name as the file name.
            string directory = string.IsNullOrEmpty(path) ? "" : Path.GetDirectoryName(path);
            path = StandaloneFileBrowser.SaveFilePanel("Save Drawing", directory, GetDrawingName(), FileExtension);
            if (string.IsNullOrEmpty(path))
            {
                Debug.Log("[SaveManager] Save cancelled.");
                return;
            }
        }

        if (!path.EndsWith("." + FileExtension, StringComparison.OrdinalIgnoreCase))
        {
            path += "." + FileExtension;
        }

        // The drawing takes the name of its file, and is saved under it.
        string previousName = GetDrawingName();
        string drawingName = Path.GetFileNameWithoutExtension(path);
        // The name is set before BuildSaveJson because BuildDrawingInfo writes GetDrawingName into
        // the record; saving to "Site A.drainage" stores "Site A".
        SetDrawingName(drawingName);

        string json = BuildSaveJson();
        try
        {
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {
            Debug.LogError("[SaveManager] Could not save " + path + "\n" + e.Message);
            // The old name comes back, and currentFilePath and the unsaved flag are left
            // untouched, so the changes still count as unsaved after a failed write.
            SetDrawingName(previousName);
            SendPrompt("Could not save the drawing:\n" + path);
            return;
        }

        // Only after a successful write does the path become the target for later plain saves and
        // the drawing count as saved.
        currentFilePath = path;
        hasUnsavedChanges = false;
        ClearAutoSaveFlag();

        if (app != null && app.recentDrawingManager != null)
        {
            // UpdateList puts this path at the top of the recent list and rebuilds its entries.
            app.recentDrawingManager.UpdateList(path);
        }

        // The dedicated saved prompt is used when one is in the scene; otherwise the general
        // message prompt shows the confirmation.
        DrawingSavedPrompt savedPrompt = FindFirstObjectByType<DrawingSavedPrompt>();
        if (savedPrompt != null)
        {
            savedPrompt.InitPrompt(drawingName);
        }
        else
        {
            SendPrompt("'" + drawingName + "' Saved Successfully");
        }
    }

    /// <summary>
    /// Writes the drawing to path for the auto-save when it has changes the auto-save has not
    /// written yet. Returns true when a file was written.
    /// </summary>
    public bool WriteAutoSave(string path)
    {
        if (!autoSavePending)
        {
            return false;
        }

        string json = BuildSaveJson();
        // Cleared before the comparison and the write, so a skipped or failed write is not retried
        // until Update sets the flag again.
        autoSavePending = false;
        // The save time written alone is no change.
        string content = Regex.Replace(json, "\"lastSaved\":\\s*\"[^\"]*\"", "");
        if (content == lastAutoSaveJson)
        {
            return false;
        }

        try
        {
            // CreateDirectory makes any missing folders of the auto-save path and does nothing
            // when they already exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[SaveManager] Auto-save failed: " + e.Message);
            return false;
        }

        // Recorded only after the write succeeds, so after a failure the next attempt still
        // compares against the last file actually written.
        lastAutoSaveJson = content;
        return true;
    }

    /// <summary>
    /// The whole drawing as the Serializablelist record. Chambers are listed before runs, since
    /// lines bind to their chambers by code when loaded.
    /// </summary>
    public string BuildSaveJson()
    {
        // Looked up again when Awake found no SaveBuildManager on this object.
        if (sbm == null) sbm = GetComponent<SaveBuildManager>();

        Serializablelist data = new Serializablelist();
        data.saveVersion = CurrentSaveVersion;
        // The invariant culture keeps the timestamp in this one format whatever the machine's
        // locale.
        data.lastSaved = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        // Chambers
        data.Dots = new List<DotInfo>();
        if (DotParent != null)
        {
            foreach (Transform child in DotParent)
            {
                // Only direct children of DotParent that hold a ChamberProperties, inactive ones
                // included, count as chambers; any other child is skipped.
                if (child.GetComponentInChildren<ChamberProperties>(true) == null) continue;
                AddRecord(data.Dots, () => sbm.SaveDotToJson(child.gameObject));
            }
        }

        // Lines, and the run containers they sit in
        data.Lines = new List<LineInfo>();
        data.Runs = new List<RunInfo>();
        if (LineParent != null)
        {
            // Searching with inactive objects included also reaches lines nested inside run
            // containers, so every line is saved once in the flat Lines list, wherever it sits.
            foreach (lineController lc in LineParent.GetComponentsInChildren<lineController>(true))
            {
                AddRecord(data.Lines, () => sbm.SaveLineToJson(lc));
            }

            // A direct child with no lineController of its own is taken as a run container. Its
            // RunInfo keeps its name, position and the codes of the lines under it, and the loader
            // puts lines back by those codes.
            foreach (Transform run in LineParent)
            {
                if (run.GetComponent<lineController>() != null) continue;

                List<string> codes = new List<string>();
                foreach (lineController lc in run.GetComponentsInChildren<lineController>(true))
                {
                    codes.Add(lc.code);
                }
                data.Runs.Add(new RunInfo(run.name, run.localPosition, codes));
            }
        }

        // Environment
        List<DimensionInfo> dimensions = new List<DimensionInfo>();
        List<PlotInfo> plots = new List<PlotInfo>();
        List<ShapeInfo> squares = new List<ShapeInfo>();
        List<ShapeInfo> circles = new List<ShapeInfo>();
        List<LineShapeInfo> lineShapes = new List<LineShapeInfo>();
        List<TextBoxInfo> textBoxes = new List<TextBoxInfo>();
        List<AssetInfo> assets = new List<AssetInfo>();

        if (DimensionParent != null)
        {
            foreach (DimensionScript dim in DimensionParent.GetComponentsInChildren<DimensionScript>(true))
                AddRecord(dimensions, () => sbm.SaveDimensionToJson(dim));
        }

        if (PlotParent != null)
        {
            foreach (LineGenerator plot in PlotParent.GetComponentsInChildren<LineGenerator>(true))
                AddRecord(plots, () => sbm.SavePlotToJson(plot, plot.GetComponent<MeshClickHandler>()));
        }

        // Squares, circles and foliage may share a parent, so each shape is saved once and sorted
        // by its tag and identifier.
        HashSet<ShapeScript> shapes = new HashSet<ShapeScript>();
        // The same transform may be set as more than one of these parents; the HashSet keeps each
        // ShapeScript once, so no shape is written twice.
        foreach (Transform parent in new[] { SquareParent, CircleParent, FoliageParent })
        {
            if (parent == null) continue;
            foreach (ShapeScript shape in parent.GetComponentsInChildren<ShapeScript>(true))
                shapes.Add(shape);
        }
        foreach (ShapeScript shape in shapes)
        {
            // Asset-tagged shapes go with the assets. Shape-tagged ones are split by
            // shapeIdentifier: "circle" in any letter case goes to circles and anything else to
            // squares. Shapes with neither tag are not saved.
            if (shape.CompareTag("Asset"))
            {
                AddRecord(assets, () => sbm.SaveShapeToJson(shape));
            }
            else if (shape.CompareTag("Shape"))
            {
                ShapeInfo info = ParseRecord<ShapeInfo>(() => sbm.SaveShapeToJson(shape));
                if (info == null) continue;
                if (string.Equals(info.shapeIdentifier, "circle", StringComparison.OrdinalIgnoreCase))
                    circles.Add(info);
                else
                    squares.Add(info);
            }
        }

        if (RoadParent != null)
        {
            // Roads share the assets list with Asset-tagged shapes, and on load they are all
            // rebuilt through InstantiateAssetFromInfo.
            foreach (RoadScript road in RoadParent.GetComponentsInChildren<RoadScript>(true))
                AddRecord(assets, () => sbm.SaveRoadToJson(road));
        }

        if (LineShapeParent != null)
        {
            foreach (LineDrawController line in LineShapeParent.GetComponentsInChildren<LineDrawController>(true))
                AddRecord(lineShapes, () => sbm.SaveLineShapeToJson(line));
        }

        if (TextBoxParent != null)
        {
            foreach (TextBoxScript box in TextBoxParent.GetComponentsInChildren<TextBoxScript>(true))
                AddRecord(textBoxes, () => sbm.SaveTextBoxToJson(box));
        }

        // Written as a list with a single entry; BuildFromData loops over every entry it finds.
        data.Environment = new List<EnvironmentInfo>
        {
            new EnvironmentInfo(dimensions, plots, squares, circles, lineShapes, textBoxes, assets)
        };

        // Line labels travel with the drawing settings
        List<DefectInfo> defects = new List<DefectInfo>();
        if (DefectParent != null)
        {
            foreach (DefectScript defect in DefectParent.GetComponentsInChildren<DefectScript>(true))
                AddRecord(defects, () => sbm.SaveDefectToJson(defect));
        }

        DrawingInfo drawing = BuildDrawingInfo(defects);
        // The highest sorting order in use: objects added after a load go above it.
        foreach (PlotInfo p in plots) drawing.globalSortingValue = Mathf.Max(drawing.globalSortingValue, p.sortingOrder);
        // Each record's sortingOrder can only raise the value; plots at 3 and an asset at 7 give
        // 7. Dimensions, text boxes and line labels do not take part.
        foreach (ShapeInfo sq in squares) drawing.globalSortingValue = Mathf.Max(drawing.globalSortingValue, sq.sortingOrder);
        foreach (ShapeInfo ci in circles) drawing.globalSortingValue = Mathf.Max(drawing.globalSortingValue, ci.sortingOrder);
        foreach (LineShapeInfo ls in lineShapes) drawing.globalSortingValue = Mathf.Max(drawing.globalSortingValue, ls.sortingOrder);
        foreach (AssetInfo a in assets) drawing.globalSortingValue = Mathf.Max(drawing.globalSortingValue, a.sortingOrder);
        // A list with one entry; the loader reads only its first entry.
        data.Drawinging = new List<DrawingInfo> { drawing };
        // Either a base64 PNG of the reference picture or an empty string when there is none.
        data.OverlayIMG_String = GetOverlayImageString();

        // Starts as an empty list, so the file still has the section when there is no title block
        // script.
        data.TitleBlocks = new List<BlockData>();
        if (app != null && app.titleBlockScript != null)
        {
            data.TitleBlocks = app.titleBlockScript.GetBlockData();
        }

        if (app != null && app.legendScript != null)
        {
            data.Legend = app.legendScript.GetSaveData();
        }

        // Pretty-printed, so the file is indented and readable.
        return JsonUtility.ToJson(data, true);
    }

    /// <summary>
    /// Adds the record that save returns to list. An object whose kind cannot be saved is left
    /// out with a warning rather than stopping the whole save.
    /// </summary>
    private void AddRecord<T>(List<T> list, Func<string> save) where T : class
    {
        // The JSON from SaveBuildManager is parsed into the typed record so it nests in
        // Serializablelist as an object rather than as a string.
        T info = ParseRecord<T>(save);
        if (info != null)
        {
            list.Add(info);
        }
    }

    private T ParseRecord<T>(Func<string> save) where T : class
    {
        try
        {
            string json = save();
            // A null or empty string from save gives null, and the object is left out without a
            // warning.
            return string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<T>(json);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[SaveManager] Skipped a " + typeof(T).Name + ": " + e.Message);
            return null;
        }
    }

    private DrawingInfo BuildDrawingInfo(List<DefectInfo> defects)
    {
        // These defaults are written when a manager is missing; gridSnap is always written as
        // "True", since nothing here reads the snap setting.
        float gridSize = 0f, gridOpacity = 0.95f, zoom = 0f;
        string gridType = "", gridToggle = "True", gridSnap = "True", gridGuide = "True";
        Vector3 drawingPos = Vector3.zero;

        if (app != null && app.gridManager != null)
        {
            gridSize = app.gridManager.SquareSize;
            // isSqaure false is saved as "Dot"; ApplyDrawingInfo treats any value other than "Dot"
            // as a square grid.
            gridType = app.gridManager.isSqaure ? "Square" : "Dot";
            gridToggle = app.gridManager.GridState.ToString();
            gridGuide = app.gridManager.GridGuide.ToString();
        }
        if (app != null && app.overlayManager != null && app.overlayManager.GridSlider != null)
        {
            gridOpacity = app.overlayManager.GridSlider.value;
        }
        if (app != null && app.panScript != null)
        {
            zoom = app.panScript.CurrentZoom;
            // The pan object's world position, which ApplyDrawingInfo restores together with the
            // zoom.
            drawingPos = app.panScript.transform.position;
        }

        // The reference picture under the plan
        float imageOpacity = 1f;
        Vector3 imagePos = Vector3.zero, imageScale = Vector3.one, imageRotation = Vector3.zero;
        Vector4 rectSize = Vector4.zero;
        Vector2 uvXY = Vector2.zero, uvWH = Vector2.one;
        // Without an overlay the identity defaults below are saved: full opacity, unit scale, no
        // turn and the whole UV rect.
        RawImage overlay = app != null && app.drawingManager != null ? app.drawingManager.overlayImage : null;
        if (overlay != null)
        {
            RectTransform rt = overlay.rectTransform;
            imageOpacity = overlay.color.a;
            imagePos = rt.localPosition;
            imageScale = rt.localScale;
            imageRotation = rt.localEulerAngles;
            // Anchored position goes into x,y and size into z,w; ApplyOverlayImage unpacks the
            // same layout.
            rectSize = new Vector4(rt.anchoredPosition.x, rt.anchoredPosition.y, rt.sizeDelta.x, rt.sizeDelta.y);
            uvXY = new Vector2(overlay.uvRect.x, overlay.uvRect.y);
            uvWH = new Vector2(overlay.uvRect.width, overlay.uvRect.height);
        }

        // The map background
        bool mapEnabled = app != null && app.overlayManager != null && app.overlayManager.IsGeoMap;
        float lat = 0f, lon = 0f, mapOpacity = 1f;
        // Zoom 17 and a road map are what is written when there is no map script.
        int mapZoom = 17;
        string mapType = GoogleMapsScript.MapType.Roadmap.ToString();
        Vector2 mapSize = Vector2.zero;
        GoogleMapsScript map = app != null ? app.googleMapScript : null;
        if (map != null)
        {
            lat = map.lat;
            lon = map.lon;
            mapZoom = map.zoom;
            mapType = map.mapType.ToString();
            if (map.Display != null)
            {
                mapOpacity = map.Display.color.a;
                mapSize = map.Display.rectTransform.sizeDelta;
            }
        }

        return new DrawingInfo(GetDrawingName(), gridSize, gridOpacity, gridType, gridToggle, gridSnap, gridGuide, imageOpacity,
            imagePos, imageScale, imageRotation, rectSize, uvXY, uvWH, drawingPos, zoom,
            mapEnabled, lat, lon, mapZoom, mapType, mapOpacity, mapSize, defects, 0);
    }

    private string GetOverlayImageString()
    {
        RawImage overlay = app != null && app.drawingManager != null ? app.drawingManager.overlayImage : null;
        // Only a Texture2D overlay is saved; any other kind of texture gives an empty string.
        Texture2D texture = overlay != null ? overlay.texture as Texture2D : null;
        if (texture == null)
        {
            return "";
        }

        try
        {
            // If encoding fails, the drawing still saves, only without the picture.
            return Convert.ToBase64String(texture.EncodeToPNG());
        }
        catch (Exception e)
        {
            Debug.LogWarning("[SaveManager] Reference image not saved: " + e.Message);
            return "";
        }
    }

    // ── Load ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Rebuilds every object of the file on this (new, blank) canvas. A missing or unreadable file
    /// leaves the canvas as it is and tells the user.
    /// </summary>
    public void LoadDrawing(string path, bool addToRecent)
    {
        // Nothing is cleared here; the objects are added to whatever the canvas already holds.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            Debug.LogWarning("[SaveManager] File not found: " + path);
            SendPrompt("Could not find the file:\n" + path);
            return;
        }

        Serializablelist data = null;
        try
        {
            string json = File.ReadAllText(path);
            // A blank or whitespace-only file leaves data null and gets the same "not a readable
            // drawing" message.
            if (!string.IsNullOrWhiteSpace(json))
            {
                data = JsonUtility.FromJson<Serializablelist>(json);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[SaveManager] Could not read " + path + "\n" + e.Message);
            data = null;
        }

        // A file that holds none of the drawing's sections is not a drawing.
        if (data == null || (data.Dots == null && data.Lines == null && data.Environment == null && data.Drawinging == null))
        {
            // Only the file name is shown here, not the full path.
            SendPrompt("Could not open the file:\n" + Path.GetFileName(path) + "\nIt is not a readable drawing.");
            return;
        }

        if (sbm == null) sbm = GetComponent<SaveBuildManager>();
        // A file with no saveVersion is recorded as "", which counts as a legacy file.
        loadedFileVersion = data.saveVersion ?? "";
        // Set before building, so the file stays the target of the next Save even when some
        // objects fail to rebuild.
        currentFilePath = path;
        SetDrawingName(Path.GetFileNameWithoutExtension(path));

        BuildFromData(data);

        if (addToRecent && app != null && app.recentDrawingManager != null)
        {
            app.recentDrawingManager.UpdateList(path);
        }

        // FinishLoad clears the unsaved and auto-save flags once the rebuilt objects have settled.
        StartCoroutine(FinishLoad());
    }

    private void BuildFromData(Serializablelist data)
    {
        // Chambers before lines: a line binds to its chambers by code.
        if (data.Dots != null)
        {
            foreach (DotInfo dot in data.Dots)
                Build("chamber", () => sbm.InstantiateDotFromInfo(dot, false, false));
        }

        Dictionary<string, GameObject> lines = new Dictionary<string, GameObject>();
        if (data.Lines != null)
        {
            // Lines are built between BeginBatchLoad and FinaliseBatchLoad, and they are moved
            // into their runs before the finalising coroutine starts.
            sbm.BeginBatchLoad();
            foreach (LineInfo line in data.Lines)
            {
                GameObject lineObj = Build("line", () => sbm.InstantiateLineFromInfo(line, false, true, false));
                if (lineObj != null && !string.IsNullOrEmpty(line.code))
                {
                    // A later line with the same code replaces the earlier entry. Lines with an
                    // empty code are never moved into a run.
                    lines[line.code] = lineObj;
                }
            }

            // Lines go back into their run containers, at their saved position in the run.
            if (data.Runs != null)
            {
                foreach (RunInfo run in data.Runs)
                {
                    // A container is made for every saved run, even when none of its lines is
                    // found, so an empty run comes back as an empty object.
                    GameObject runObj = new GameObject(run.runName);
                    runObj.transform.SetParent(LineParent, false);
                    runObj.transform.localPosition = run.runLocalPosition;
                    if (run.lineCodes == null) continue;

                    foreach (string code in run.lineCodes)
                    {
                        if (code == null || !lines.TryGetValue(code, out GameObject lineObj)) continue;
                        LineInfo info = data.Lines.Find(l => l.code == code);
                        lineObj.transform.SetParent(runObj.transform, false);
                        // The position inside the run comes from the line's saved lineobjpos,
                        // since SetParent with false keeps the line's old local values.
                        lineObj.transform.localPosition = info.lineobjpos;
                    }
                }
            }

            StartCoroutine(sbm.FinaliseBatchLoad());
        }

        if (data.Environment != null)
        {
            foreach (EnvironmentInfo env in data.Environment)
            {
                if (env == null) continue;
                // Within each entry the kinds are built in this order, plots first and dimensions
                // last.
                BuildAll(env.plots, "plot", info => sbm.InstantiatePlotFromInfo(info));
                BuildAll(env.squares, "square", info => sbm.InstantiateShapeFromInfo(info, "square"));
                BuildAll(env.circles, "circle", info => sbm.InstantiateShapeFromInfo(info, "circle"));
                BuildAll(env.lines, "line shape", info => sbm.InstantiateLineShapeFromInfo(info));
                BuildAll(env.textboxes, "text box", info => sbm.InstantiateTextBoxFromInfo(info));
                BuildAll(env.assets, "asset", info => sbm.InstantiateAssetFromInfo(info));
                BuildAll(env.dimensions, "dimension", info => sbm.InstantiateDimensionFromInfo(info));
            }
        }

        // Only the first DrawingInfo is used, matching what BuildSaveJson writes.
        DrawingInfo drawing = data.Drawinging != null && data.Drawinging.Count > 0 ? data.Drawinging[0] : null;
        if (drawing != null)
        {
            // Line labels are built after the lines and the environment, and before the view and
            // grid settings are applied.
            BuildAll(drawing.defects, "line label", info => sbm.InstantiateDefectFromInfo(info));
            ApplyDrawingInfo(drawing);
        }

        // Runs even without a DrawingInfo; the picture is then loaded but keeps its current
        // placement, size and opacity.
        ApplyOverlayImage(data.OverlayIMG_String, drawing);

        if (app != null && app.titleBlockScript != null && data.TitleBlocks != null && data.TitleBlocks.Count > 0)
        {
            // Only a non-empty title block list replaces what the script already holds.
            app.titleBlockScript.SetBlockData(data.TitleBlocks);
        }

        if (app != null && app.legendScript != null)
        {
            // Called even when the file has no legend, which gives the same empty legend a new
            // canvas starts with.
            app.legendScript.LoadSaveData(data.Legend);
        }
    }

    private void BuildAll<T>(List<T> infos, string kind, Func<T, GameObject> build)
    {
        if (infos == null) return;
        foreach (T info in infos)
        {
            if (info == null) continue;
            Build(kind, () => build(info));
        }
    }

    /// <summary>
    /// One object that cannot be rebuilt is skipped with a warning; the rest of the file still
    /// loads.
    /// </summary>
    private GameObject Build(string kind, Func<GameObject> build)
    {
        try
        {
            // A build that returns null, like the view and map steps, counts as success.
            return build();
        }
        catch (Exception e)
        {
            Debug.LogWarning("[SaveManager] Could not rebuild a " + kind + ": " + e.Message);
            return null;
        }
    }

    private void ApplyDrawingInfo(DrawingInfo drawing)
    {
        if (app == null) return;

        if (app.gridManager != null)
        {
            if (!string.IsNullOrEmpty(drawing.gridType))
            {
                // Any type other than "Dot" makes a square grid; an empty type leaves the grid
                // type unchanged.
                app.gridManager.isSqaure = drawing.gridType != "Dot";
                app.gridManager.isDot = drawing.gridType == "Dot";
            }
            // bool.TryParse accepts "True" or "False" in any case; any other text leaves that
            // setting unchanged.
            if (bool.TryParse(drawing.gridToggle, out bool gridOn)) app.gridManager.GridState = gridOn;
            if (bool.TryParse(drawing.gridGuide, out bool guideOn)) app.gridManager.GridGuide = guideOn;
        }

        // A zoom of 0 or less, which is what is written when there was no pan script, leaves the
        // current view as it is.
        if (app.panScript != null && drawing.drawingZoom > 0f)
        {
            Build("view", () =>
            {
                app.panScript.SetZoom(drawing.drawingZoom);
                app.panScript.transform.position = drawing.drawingpos;
                return null;
            });
        }

        GoogleMapsScript map = app.googleMapScript;
        if (map != null)
        {
            map.lat = drawing.lat;
            map.lon = drawing.lon;
            // A map zoom of 0 keeps the current zoom, and a map type name that is not in the enum
            // keeps the current type.
            if (drawing.GmapZoom > 0) map.zoom = drawing.GmapZoom;
            if (Enum.TryParse(drawing.maptype, out GoogleMapsScript.MapType mapType)) map.mapType = mapType;

            if (drawing.isGmapenabled && app.mapManager != null)
            {
                // ToggleMap flips the map, so it is called only when the file had the map on; the
                // map then ends on only if it started off.
                Build("map", () => { app.mapManager.ToggleMap(); return null; });
            }
        }
    }

    private void ApplyOverlayImage(string base64, DrawingInfo drawing)
    {
        RawImage overlay = app != null && app.drawingManager != null ? app.drawingManager.overlayImage : null;
        if (overlay == null || string.IsNullOrEmpty(base64))
        {
            return;
        }

        try
        {
            // The 2×2 texture is a starting size that LoadImage replaces with the decoded image's
            // size; bad base64 throws and is caught below.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(Convert.FromBase64String(base64));
            overlay.texture = texture;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[SaveManager] Reference image not loaded: " + e.Message);
            return;
        }

        if (drawing != null)
        {
            RectTransform rt = overlay.rectTransform;
            rt.anchoredPosition = new Vector2(drawing.RectSize.x, drawing.RectSize.y);
            rt.sizeDelta = new Vector2(drawing.RectSize.z, drawing.RectSize.w);
            rt.localScale = drawing.ImageScale;
            rt.localEulerAngles = drawing.ImageRotation;
            overlay.uvRect = new Rect(drawing.UV_XY.x, drawing.UV_XY.y, drawing.UV_WH.x, drawing.UV_WH.y);
            Color c = overlay.color;
            c.a = drawing.imageopacity;
            overlay.color = c;
        }

        // The overlay is switched on only after a picture has loaded.
        overlay.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilding sets the unsaved flag in many places (labels, references); once the restored
    /// objects have settled, the loaded drawing counts as saved.
    /// </summary>
    private IEnumerator FinishLoad()
    {
        yield return null;
        yield return null;
        // Anything that sets the flags during these two frames and 0.6 seconds, a user edit
        // included, is cleared along with the rebuild's own changes.
        yield return new WaitForSeconds(0.6f);

        hasUnsavedChanges = false;
        ClearAutoSaveFlag();
    }

    // ── Helpers ───────────────────────────────────────────────────────────

    private string GetDrawingName()
    {
        MenuManager menu = app != null ? app.menuManager : null;
        if (menu == null) menu = FindFirstObjectByType<MenuManager>();
        // "Untitled" is used when there is no MenuManager at all.
        return menu != null ? menu.GetEffectiveDrawingName() : "Untitled";
    }

    private void SetDrawingName(string drawingName)
    {
        MenuManager menu = app != null ? app.menuManager : null;
        if (menu == null) menu = FindFirstObjectByType<MenuManager>();
        if (menu == null) return;

        if (menu.Drawingnametext != null) menu.Drawingnametext.text = drawingName;
        // Both the visible name text and the current drawing object's name are set, each only when
        // present.
        if (menu.CurrentDrawing != null) menu.CurrentDrawing.name = drawingName;
    }

    private void SendPrompt(string message)
    {
        // The hub's prompt is preferred, with the static instance as a fallback; with neither, the
        // message is dropped and only the log lines elsewhere remain.
        MessagePromptScript prompt = app != null && app.prompt != null ? app.prompt : MessagePromptScript.Instance;
        if (prompt != null)
        {
            prompt.SendPrompt(message, true, true);
        }
    }
}
