/*
 * Draws a measurement between two anchor transforms. Each LateUpdate it lays out two bracket
 * images, a stretched line, a label and an area rectangle in this object's local X/Y plane, and
 * unless free text is on it writes the length in meters into the label. setAnchorPointsAndSave
 * links anchors: the static providers turn each transform into a tag, owner code and point index,
 * stored as JSON in anchorPointsData. RestoreAnchorsFromData and the recovery coroutine go the
 * other way through the per-instance resolvers. Selection, hover highlighting, Delete-key and
 * double-Backspace deletion, and undo snapshots through ActionManager make up the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using SaveBuildManagerNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that owns one dimension's visuals, anchor links and undo snapshots; app must be found
/// in Awake before any resolver, LateUpdate or delete path touches it.
/// </summary>
public class DimensionScript : MonoBehaviour
{
    /// <summary>
    /// Identifier of this dimension; Start fills it with a random "Dimension-" code when it is
    /// empty.
    /// </summary>
    [Header("Idenitification")]
    public string code;

    [Header("Linked Points")]
    public Transform AnchorA;
    public Transform AnchorB;

    /// <summary>
    /// JSON form of anchorData, written by setAnchorPointsAndSave and read back by the recovery
    /// path; while anchors are missing and this is empty, no recovery is attempted.
    /// </summary>
    [Header("AnchorPointData")]
    [TextArea]
    public string anchorPointsData = null;

    [Header("")]
    //Display Elements
    public GameObject B1, B2, Line, Text, Area;


    [Header("")]
    public bool isSelected = false;

    // Cached previous positions
    private Vector3 _lastA, _lastB;

    // Constants for offsets
    private const float BracketOffset = 15f;
    /// <summary>
    /// Both offsets are in this object's local units, pushed along the left-hand normal of the
    /// A-to-B direction; brackets sit 15 units off the anchors, label and area a further 10 units
    /// out.
    /// </summary>
    private const float TextOffset = 10f;
    //Track the value of the text that the user edits him or herself
    public string previousText;

    // Previous/Current Snapshot Variables
    [SerializeField] public string prevData;

    // App Reference
    private UIServiceHub app;

    /// <summary>
    /// Starts true so the first LateUpdate with both anchors present draws at once instead of
    /// waiting for the anchors to move.
    /// </summary>
    private bool _needsFullRefresh = true;

    // Anchor Recovery
    private bool _isRecoveringAnchors = false;
    /// <summary>
    /// Counts frames tried in the current recovery round; reset to zero at the start of each
    /// coroutine run.
    /// </summary>
    private int _anchorRecoveryAttempts = 0;
    private const int MaxAnchorRecoveryAttempts = 5;

    /// <summary>
    /// Local units per meter for the label: a bracket span of 144 units gives 144 / 14.4 = 10.00 m.
    /// </summary>
    [SerializeField] private float unitsPerMeter = 14.4f;

    /// <summary>
    /// Builds the tag-to-resolver table here rather than statically because every resolver reads
    /// app, which is looked up just above; keys compare case-insensitively, so "shape" and "Shape"
    /// hit the same entry.
    /// </summary>
    void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();

        // References to app's managed scripts
        _resolvers = new Dictionary<string, Func<string, int, Transform>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Shape", (objectCode, idx) =>
                {
                    // Every resolver throws when the save manager is absent;
                    // RestoreAnchorsFromData catches those exceptions, so a resolver failure just
                    // leaves that anchor unchanged.
                    if (app.saveManager == null)
                        throw new Exception("SaveManager not found");

                    // Squares and circles are collected into one list, including inactive
                    // children, and the first shape whose code matches is taken.
                    var all = new List<ShapeScript>();
                    if (app.saveManager.SquareParent != null)
                        all.AddRange(app.saveManager.SquareParent.GetComponentsInChildren<ShapeScript>(true));
                    if (app.saveManager.CircleParent != null)
                        all.AddRange(app.saveManager.CircleParent.GetComponentsInChildren<ShapeScript>(true));

                    var shape = all.Find(s => s.code == objectCode);
                    if (shape == null)
                        throw new WarningException($"Shape with code '{objectCode}' not found");

                    if (shape.TransformBox == null)
                        throw new WarningException($"TransformBox missing on shape: {objectCode}");

                    // Shape anchors are the children of the transform box's scale-points parent,
                    // addressed by child index, mirroring how the Shape provider computes the
                    // index.
                    var box = shape.TransformBox.scalePointsParent;
                    if (box == null)
                        throw new WarningException($"ScalePointsParent missing on shape: {objectCode}");

                    // Clamp instead of throw
                    if (idx < 0 || idx >= box.childCount)
                    {
                        // An index beyond the child count is pulled into range rather than
                        // rejected, so a saved index of 7 on a box with 4 points resolves to point
                        // 3.
                        Debug.LogWarning($"Anchor index {idx} out of range for shape {objectCode}. " +
                                        $"Clamping to valid range.");
                        idx = Mathf.Clamp(idx, 0, box.childCount - 1);
                    }

                    return box.GetChild(idx);
                }
            },

            { "Plot", (objectCode, idx) =>
                {
                    if (app.saveManager == null)
                        throw new Exception("app.saveManager not found in scene");
                        
                    var all = new List<LineGenerator>();
                        if (app.saveManager.PlotParent != null)
                            all.AddRange(app.saveManager.PlotParent.GetComponentsInChildren<LineGenerator>(true));

                    var plot = all.Find(s => s.code == objectCode);
                    if (plot == null)
                        throw new WarningException($"Plot with code '{objectCode}' not found");
                        
                    // Plot’s child list
                    var points = plot.Points;
                    // Only empty lists and negative indices are rejected here; the index is then
                    // used directly on the plot's Points list.
                    if (points.Count <= 0 || idx < 0)
                        throw new WarningException($"Invalid Plot anchor index {idx}");

                    return points[idx].gameObject.transform;
                }
            },

            { "Chamber", (objectCode, idx) =>
                {
                    if (app.saveManager == null)
                        throw new Exception("app.saveManager not found in scene");

                    var all = new List<ChamberProperties>();
                    if (app.saveManager.DotParent != null)
                    {
                        // Called without includeInactive, so only active chambers under DotParent
                        // are candidates.
                        all.AddRange(app.saveManager.DotParent.GetComponentsInChildren<ChamberProperties>());
                        Debug.Log("Found Chambers => " + all.Count);
                    }

                    var shape = all.Find(s => s.code == objectCode);

                    if (shape == null)
                        throw new WarningException($"ChamberProperties with code '{objectCode}' not found");

                    // Chambers are a single point: the index is ignored and the chamber's own
                    // transform becomes the anchor, matching the Chamber provider's fixed index 0.
                    return shape.transform;
                }
            },

            { "LineShape", (objectCode, idx) =>
                {
                    if (app.saveManager == null)
                        throw new Exception("app.saveManager not found in scene");
                        
                    var all = new List<LineDrawController>();
                        if (app.saveManager.LineShapeParent != null)
                            all.AddRange(app.saveManager.LineShapeParent.GetComponentsInChildren<LineDrawController>(true));

                    var shape = all.Find(s => s.code == objectCode);
                    if (shape == null)
                        throw new WarningException($"Plot with code '{objectCode}' not found");
                        
                    // Plot’s child list
                    var points = shape.Points;
                    if (points.Count <= 0 || idx < 0)
                        throw new WarningException($"Invalid Plot anchor index {idx}");

                    return points[idx].gameObject.transform;
                }
            }
        };
    }

    /// <summary>
    /// Looks up app again, then gives the dimension a code if none was assigned, so saved and
    /// loaded instances keep theirs.
    /// </summary>
    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();

        if (string.IsNullOrEmpty(code))
        {
            code = GenerateRandomCode("Dimension");
        }

        // Initialize previousText when dimension is created
        if (Text != null)
        {
            TMP_InputField inputField = Text.GetComponent<TMP_InputField>();
            // Seeds previousText only from a non-empty field, so DeleteDimension has something to
            // restore; an empty label leaves previousText unset.
            if (inputField != null && !string.IsNullOrEmpty(inputField.text))
            {
                previousText = inputField.text;
            }
        }
    }

    /// <summary>
    /// The Delete key wins over Backspace handling: when the dimension is selected it is destroyed
    /// and the method returns before the Backspace check runs.
    /// </summary>
    void Update()
    {
        TMP_InputField inputField = Text != null ? Text.GetComponent<TMP_InputField>() : null;

        if (Input.GetKeyDown(KeyCode.Delete) && isSelected)
        {
            DeleteDimension();
            return;
        }

        HandleEmptyInputBackspaceDelete(inputField);
    }

    /// <summary>
    /// Drives all redrawing; order matters: missing anchors trigger recovery, panning just caches
    /// positions, a pending full refresh redraws unconditionally, and otherwise a redraw happens
    /// only when an anchor moved.
    /// </summary>
    private void LateUpdate()
    {
        // 1) Skip if anchors are missing
        if (AnchorA == null || AnchorB == null)
        {
            // Redraws wait while recovery runs; the coroutine later sets _needsFullRefresh so the
            // first frame with both anchors redraws.
            TryRecoverAnchors();
            return;
        }

        // Don't Refresh during pan, BUT allow refresh if we just recovered anchors
        if ((app.panScript.isDragging || app.panScript.isPanning) && !_needsFullRefresh)
        {
            // Caching positions while panning or dragging means that once the pan ends, the change
            // check below no longer sees the pan's motion as an anchor move.
            _lastA = AnchorA.transform.position;
            _lastB = AnchorB.transform.position;
            return;  // ← Skip only if NOT in recovery mode
        }

        // 2) Only refresh if Anchors actually changed.
        if (_needsFullRefresh)
        {
            ForceRefresh();
            return;
        }

        // Exact Vector3 comparison uses Unity's approximate equality operator, so sub-epsilon
        // jitter does not cause a redraw.
        if (AnchorA.position != _lastA || AnchorB.position != _lastB)
        {
            Refresh();
        }
    }

    // Deletes the dimension after two Backspace presses on an empty, focused input field
    private void HandleEmptyInputBackspaceDelete(TMP_InputField inputField)
    {
        // Any frame where the field is missing, unfocused or holds text clears the count, so both
        // presses must happen on one continuously empty, focused field.
        if (inputField == null || !inputField.isFocused || !string.IsNullOrEmpty(inputField.text))
        {
            ResetEmptyBackspaceDelete();
            return;
        }

        if (!Input.GetKeyDown(KeyCode.Backspace))
            return;

        // Start counting again if the previous press is too old
        if (lastEmptyBackspaceTime < 0f || Time.unscaledTime - lastEmptyBackspaceTime > emptyBackspaceDeleteWindow)
        {
            emptyBackspacePressCount = 0;
        }

        emptyBackspacePressCount++;
        // Unscaled time keeps the window working when Time.timeScale is changed.
        lastEmptyBackspaceTime = Time.unscaledTime;

        if (emptyBackspacePressCount < 2)
        {
            app.prompt?.SendPrompt("Press Backspace again to delete the dimension.", true, true);
            return;
        }

        DeleteDimension();
    }

    private void ResetEmptyBackspaceDelete()
    {
        emptyBackspacePressCount = 0;
        lastEmptyBackspaceTime = -1f;
    }

    /// <summary>
    /// Removes the dimension and records an undo action; the label is restored to previousText
    /// first, which runs before SaveDimensionToJson, so the delete snapshot is taken after the
    /// restore.
    /// </summary>
    public void DeleteDimension(bool resetText = true)
    {
        TMP_InputField inputField = Text != null ? Text.GetComponent<TMP_InputField>() : null;
        if (inputField != null & resetText && !string.IsNullOrEmpty(previousText))
        {
            inputField.text = previousText;
        }
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
        
        // --- disable plot‐interact for next frame ---
        var pt = FindFirstObjectByType<PlotTool>();
        if (pt != null)
            pt.PlotInteractOverride = false;

        // Record Action
        if (ActionManager.Instance != null)
        {
            // The delete action stores a full JSON snapshot plus this object's tag, taken before
            // Destroy, which only takes effect at the end of the frame.
            ActionManager.Instance.AddAction("[Dimension] Delete", ActionManager.ActionType.Delete, SaveBuildManager.Instance.SaveDimensionToJson(this), this.gameObject.tag);
        }

        ResetEmptyBackspaceDelete();
        isSelected = false;
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Tries to re-link anchors from anchorPointsData for up to five frames, waiting one frame
    /// before each try so objects created the same frame can initialize.
    /// </summary>
    private IEnumerator RecoverAnchorsRoutine()
    {
        _anchorRecoveryAttempts = 0;

        while (_anchorRecoveryAttempts < MaxAnchorRecoveryAttempts)
        {
            _anchorRecoveryAttempts++;

            // Wait one frame for objects to initialize
            yield return null;

            // Try restoring
            RestoreAnchorsFromData(anchorPointsData);

            // Check success
            if (AnchorA != null && AnchorB != null)
            {
                // Force immediate refresh to snap to correct position
                _needsFullRefresh = true;
                // Stops as soon as both anchors resolve; RestoreAnchorsFromData has already set
                // _needsFullRefresh, and it is set again here.
                break;
            }
        }

        if (AnchorA == null || AnchorB == null)
        {
            Debug.LogWarning($"[Dimension] Failed to recover anchors after {_anchorRecoveryAttempts} attempts. Code: {code}");
        }
        // Clearing the flag lets the next LateUpdate that still finds an anchor missing start a
        // fresh round of five attempts.
        _isRecoveringAnchors = false;
    }

    /// <summary>
    /// Redraws without regard to movement; the negative-infinity sentinels matter when Refresh
    /// returns early, such as for joined anchors, because they make the next LateUpdate's change
    /// check pass and try again.
    /// </summary>
    private void ForceRefresh()
    {
        _lastA = Vector3.negativeInfinity; // Force check to pass
        _lastB = Vector3.negativeInfinity;
        Refresh();
        _needsFullRefresh = false;
    }

    /// <summary>
    /// Lays out every visual from the two anchor positions, converted into this object's local
    /// space with z dropped so everything stays in the X/Y plane.
    /// </summary>
    private void Refresh()
    {
        if (AnchorA == null || AnchorB == null)
            return;

        // Get anchors in a local space, but discard their z so you only move in X/Y
        Vector3 a = transform.InverseTransformPoint(AnchorA.position);
        Vector3 b = transform.InverseTransformPoint(AnchorB.position);
        a.z = 0f;
        b.z = 0f;

        Vector3 dir = b - a;
        // Anchors closer than 0.01 units are treated as joined; nothing moves and the cached
        // positions are left as they were.
        if (dir.sqrMagnitude < 0.0001f)
            return;  // pins joined—nothing to draw

        // 1) Angle straight from the two anchors
        float finalAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        // 2) Compute offset normal from that angle
        Vector3 offset = new Vector3(-dir.y, dir.x, 0f).normalized;

        // 3) Position your two “B1/B2” brackets
        Vector3 b1Pos = a + offset * BracketOffset;
        Vector3 b2Pos = b + offset * BracketOffset;
        if (B1 != null)
        {
            B1.transform.localPosition = b1Pos;
            B1.transform.localRotation = Quaternion.Euler(0f, 0f, finalAngle);
        }
        if (B2 != null)
        {
            B2.transform.localPosition = b2Pos;
            B2.transform.localRotation = Quaternion.Euler(0f, 0f, finalAngle);
        }

        // 4) Resize & position the main “Line”
        float B1B2Dist = Vector3.Distance(b1Pos, b2Pos);
        Vector3 midPoint = (b1Pos + b2Pos) * 0.5f;
        if (Line != null)
        {
            var lr = Line.GetComponent<RectTransform>();
            Line.transform.localPosition = midPoint;
            Line.transform.localRotation = Quaternion.Euler(0f, 0f, finalAngle);
            if (lr != null)
                lr.sizeDelta = new Vector2(B1B2Dist, lr.sizeDelta.y);
        }

        // 5) Ge the angle for the text 
        float textAngle = UprightAngle(finalAngle);

        // Position & rotate your TextLabel
        if (Text != null)
        {
            Text.transform.localPosition = midPoint + offset * TextOffset;
            Text.transform.localRotation = Quaternion.Euler(0f, 0f, textAngle);

            TMP_InputField tmpInput = Text.GetComponent<TMP_InputField>();
            
            // only auto-write when NOT in free mode
            if (tmpInput != null && useAutoCalculatedText)
            {
                // convert world units → your “meters” (px ÷ unitsPerMeter)
                float meters = B1B2Dist / unitsPerMeter;
                // round to 2 decimals
                meters = Mathf.Round(meters * 100f) / 100f;
                tmpInput.text = meters.ToString("F2") + " m";
            }
        }

        // resize & position your “Area”
        if (Area != null)
        {
            var arRT = Area.GetComponent<RectTransform>();
            // The area rectangle shares the label's position and the line's width, but it is not
            // rotated here.
            Area.transform.localPosition = midPoint + offset * TextOffset;
            if (arRT != null)
                arRT.sizeDelta = new Vector2(B1B2Dist, arRT.sizeDelta.y);
        }

        // remember for next frame
        _lastA = AnchorA.position;
        _lastB = AnchorB.position;
    }


    /// <summary>
    /// Folds an angle into [-90, 90]: 135° normalizes to 135, exceeds 90, and becomes -45; -120°
    /// becomes 60; 180° normalizes to -180 and becomes 0.
    /// </summary>
    private float UprightAngle(float rawAngle)
    {
        // normalize to [–180,180]
        float a = Mathf.Repeat(rawAngle + 180f, 360f) - 180f;
        // if it’s pointing more backwards than forwards, flip 180°
        if (a > 90f) a -= 180f;
        if (a < -90f) a += 180f;
        return a;
    }

    /// <summary>
    /// Marks the dimension selected, so the Delete key in Update applies to it, shows full opacity
    /// and adds a Delete hint.
    /// </summary>
    public void Select()
    {
        isSelected = true;
        SetDimensionHighlight(true);
        if (app.helpText != null)
        {
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "Delete Dimension"));
        }
    }

    public void Deselect()
    {
        isSelected = false;
        SetDimensionHighlight(false);        
        app.helpText.ClearHelpTexts();
    }

    public void Hover()
    {
        SetDimensionHighlight(true);
        if (app.helpText != null)
        {
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select Dimension"));
        }
    }

    /// <summary>
    /// A selected dimension stays highlighted and keeps its help text when the pointer leaves; only
    /// unselected ones fade back.
    /// </summary>
    public void HoverExit()
    {
        if (!isSelected) // don't deselect when hovering out and is selected.
        {
            SetDimensionHighlight(false);
            if (app.helpText != null)
            {
                app.helpText.ClearHelpTexts();
            }
        }
    }

    

    /// <summary>
    /// Links the two anchors and stores their identity as JSON; each tag picks a provider
    /// case-insensitively, and an unknown tag or a provider failure throws before any field is
    /// changed.
    /// </summary>
    public void setAnchorPointsAndSave(Transform anchorA, string tagA, Transform anchorB, string tagB)
    {
        // look up tagA in the dictionary
        if (!_providers.TryGetValue(tagA, out var providerA_func))
            throw new WarningException($"No anchor‐info provider for tag '{tagA}'");

        if (!_providers.TryGetValue(tagB, out var providerB_func))
            throw new WarningException($"No anchor‐info provider for tag '{tagB}'");

        // ask that provider for (objectCode, index)
        var infoA = providerA_func(anchorA);
        var infoB = providerB_func(anchorB);

        var saveData = new anchorData
        {
            // A's key data
            tagA = infoA.tag,
            objectCodeA = infoA.objectCode,
            anchorAIndex = infoA.index,

            // B's key data
            tagB = infoB.tag,
            objectCodeB = infoB.objectCode,
            anchorBIndex = infoB.index,
        };

        anchorPointsData = JsonUtility.ToJson(saveData);
        // No full refresh is requested here; the new anchors are drawn once LateUpdate sees their
        // positions differ from the cached ones.
        AnchorA = anchorA;
        AnchorB = anchorB;
    }

    /// <summary>
    /// Only parses anchorPointsData and logs its six fields; no anchors are changed.
    /// </summary>
    public void GetAnchorsWithData()
    {
        if (string.IsNullOrEmpty(anchorPointsData))
            return;

        var data = JsonUtility.FromJson<anchorData>(anchorPointsData);
        Debug.Log("Recovered anchor data: " + data.tagA + " / " + data.objectCodeA + " @ " + data.anchorAIndex +
                  "  |  " + data.tagB + " / " + data.objectCodeB + " @ " + data.anchorBIndex);
    }

    /// <summary>
    /// Call this to (re)hook AnchorA/B from a transform-JSON payload.
    /// Returns silently if anything important is missing or invalid.
    /// </summary>

    private Dictionary<string, Func<string, int, Transform>> _resolvers;
    /// <summary>
    /// Each side is resolved independently, so one anchor can be restored while the other keeps its
    /// previous transform; the raw JSON is kept even when resolution fails, so later retries reuse
    /// it.
    /// </summary>
    public void RestoreAnchorsFromData(string anchorInfoRaw)
    {
        if (string.IsNullOrEmpty(anchorInfoRaw))
            return;

        anchorData parsed;
        try
        {
            // Malformed JSON makes this return quietly, leaving anchors, the stored data and the
            // refresh flag untouched.
            parsed = JsonUtility.FromJson<anchorData>(anchorInfoRaw);
        }
        catch
        {
            return;
        }

        // try A
        if (_resolvers.TryGetValue(parsed.tagA, out var funcA))
        {
            try
            {
                var t = funcA(parsed.objectCodeA, parsed.anchorAIndex);
                if (t != null)
                    AnchorA = t;
            }
            catch
            {
            }
        }

        // try B
        if (_resolvers.TryGetValue(parsed.tagB, out var funcB))
        {
            try
            {
                var t = funcB(parsed.objectCodeB, parsed.anchorBIndex);
                if (t != null)
                    AnchorB = t;
            }
            catch
            {
            }
        }
        anchorPointsData = anchorInfoRaw;
        // Requests an unconditional redraw so the dimension snaps to the restored anchors on the
        // next LateUpdate.
        _needsFullRefresh = true;
    }

    /// <summary>
    /// Starts at most one recovery coroutine at a time, and only when there is stored anchor data
    /// to recover from.
    /// </summary>
    private void TryRecoverAnchors()
    {
        if (_isRecoveringAnchors) return;
        if (string.IsNullOrEmpty(anchorPointsData)) return;

        _isRecoveringAnchors = true;

        // Start coroutine to retry recovery
        if (isActiveAndEnabled)
            StartCoroutine(RecoverAnchorsRoutine());
        else
            _isRecoveringAnchors = false;
    }

    /// <summary>
    /// Static inverse of the resolvers: each maps an anchor transform to its tag, owner code and
    /// point index, and throws WarningException when it cannot.
    /// </summary>
    static readonly Dictionary<string, Func<Transform, AnchorInfo>> _providers = new Dictionary<string, Func<Transform, AnchorInfo>> (StringComparer.OrdinalIgnoreCase)
    {
        { "Shape", t =>
        {
            var sc = t.GetComponentInParent<ShapeScript>();
            if (sc == null)
                throw new WarningException("No ShapeScript found for anchor transform: " + t.name);

            // figure out which point index this is:
            var box = sc.TransformBox;
            if (box == null)
                throw new WarningException("Shape TransformBox missing for: " + sc.code);
            
            var shapeGroup = box.scalePointsParent;
            if (shapeGroup == null)
                throw new WarningException("ScalePointsParent missing for shape: " + sc.code);

            int idx = -1;
            // Finds the scale-point child that is the anchor or contains it; an anchor nested
            // under child 2 gets index 2.
            for (int i = 0; i < shapeGroup.childCount; i++)
            {
                var child = shapeGroup.GetChild(i);
                if (t == child || t.IsChildOf(child))
                {
                    idx = i;
                    break;
                }
            }
            if (idx < 0)
                throw new WarningException("Could not resolve Shape anchor index for: " + t.name);

            return new AnchorInfo
            {
                tag = "Shape",
                objectCode = sc.code,
                index = idx
            };
        }},

        { "Plot", t =>
        {
            // find the plot script:
            var plot = t.GetComponentInParent<LineGenerator>();
            if (plot == null)
                throw new WarningException("No LineGenerator on parent of " + t.name);

            // get the plot’s own Code GUID
            string objectCode = plot.code;

            // find index within its Points list:
            int idx = plot.Points
                .FindIndex(go => go.transform == t);
            if (idx < 0)
                throw new WarningException("Point not found in LineGenerator.Points: " + t.name);

            return new AnchorInfo
            {
                tag = "Plot",
                objectCode = objectCode,
                index = idx
            };
        }},

        { "Chamber", t =>
        {
            // Checks the anchor transform itself, not its parents, for ChamberProperties.
            var pc = t.GetComponent<ChamberProperties>();
            if (pc == null)
                throw new WarningException("No ChamberProperties within " + t.name);

            return new AnchorInfo
            {
                tag        = "Chamber",
                objectCode = pc.code,
                index      = 0
            };
        }},

        { "LineShape", t =>
        {
            // find the line shape script:
            var plot = t.GetComponentInParent<LineDrawController>();
            if (plot == null)
                throw new WarningException("No LineDrawController on parent of " + t.name);

            // get the line shape’s own Code GUID
            string objectCode = plot.code;

            // find index within its Points list:
            int idx = plot.Points
                .FindIndex(go => go.transform == t);
            if (idx < 0)
                throw new WarningException("Point not found in LineGenerator.Points: " + t.name);

            return new AnchorInfo
            {
                tag = "LineShape",
                objectCode = objectCode,
                index = idx
            };
        }},
    };

    /// <summary>
    /// Locks the dimension to its highlight color.
    /// </summary>
    /// <param name="set"> If true, sets transparency to 1f, else sets to 0.5f </param>
    public void SetDimensionHighlight(bool set)
    {
        // Define the desired alpha and tinting.
        float targetAlpha = set ? 1.0f : 0.5f;

        // Update the bracket images.
        SetObjectTransparency(B1, targetAlpha);
        SetObjectTransparency(B2, targetAlpha);

        // Update the line image.
        SetObjectTransparency(Line, targetAlpha);
    }

    /// <summary>
    /// Changes only the alpha of the object's Image color and skips objects without one.
    /// </summary>
    private void SetObjectTransparency(GameObject obj, float amount)
    {
        if (obj == null)
        {
            return;
        }

        Image img = obj.GetComponent<Image>();
        if (img != null)
        {
            Color col = img.color; 
            col.a = amount;
            img.color = col;
        }
    }

    /// <summary>
    /// Builds the prefix, a hyphen and 15 characters drawn from 62 letters and digits, using a new
    /// System.Random on each call.
    /// </summary>
    public string GenerateRandomCode(string prefix, int length = 15)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        StringBuilder result = new StringBuilder(length);
        System.Random random = new System.Random();

        for (int i = 0; i < length; i++)
        {
            result.Append(chars[random.Next(chars.Length)]);
        }

        return $"{prefix}-{result.ToString()}";
    }

    /// <summary>
    /// Returns the save manager's JSON snapshot of this dimension, or null when app has no save
    /// manager.
    /// </summary>
    public string SaveDimension()
    {
        if (app.saveManager != null)
        {
            string data = SaveBuildManager.Instance.SaveDimensionToJson(this);
            return data;
        }

        return null;
    }

    /// <summary>
    /// Records an undo edit when the current snapshot differs from prevData; prevData must already
    /// hold a snapshot, because when it is empty this method returns without filling it.
    /// </summary>
    public void RecordEditAction(string _customLabel = null)
    {
        if (app.saveManager != null)
        {
            //Make sure its the to latest save
            string currentData = this.SaveDimension();

            //Get the Tag
            string tag = this.gameObject.tag;

            // Create a default label if no custom one is provided
            string actionLabel = $"[{tag}] Edit";
            if (!string.IsNullOrEmpty(_customLabel))
            {
                actionLabel = _customLabel;
            }

            // set the data to see if this data is even valid to create an action with
            if (string.IsNullOrEmpty(prevData))
            {
                Debug.Log("[Action Manager] Skipped Creating Action - No prev Data!");
                return;
            }

            // Record Action
            if (currentData != prevData)
            {
                
                if (ActionManager.Instance != null)
                {
                    // Make the payload with Building Data
                    ActionManager.EditPayload p = new ActionManager.EditPayload { oldData = prevData, newData = currentData };
                    // Old and new snapshots travel together as one JSON string so the action can
                    // move between both states.
                    string finalPayload = JsonUtility.ToJson(p);
                    ActionManager.Instance.AddAction(actionLabel, ActionManager.ActionType.Edit, finalPayload, tag);
                }

                // Set the new prevData.
                prevData = currentData;
            }
        }
    }

    [Header("Text Mode")]
    public bool useAutoCalculatedText = true;

    [Header("Delete Behaviour")]
    [SerializeField] private float emptyBackspaceDeleteWindow = 1.25f;

    private int emptyBackspacePressCount;
    private float lastEmptyBackspaceTime = -1f;

    public bool IsFreeDimension;

    /// <summary>
    /// For loaded dimensions whose layout is already correct: it caches the anchor positions and
    /// cancels the pending full refresh, so the first LateUpdate redraws only if an anchor moves;
    /// with an anchor missing it changes nothing.
    /// </summary>
    public void PostLoadInitialize()
    {
        // Skip if anchors don't exist yet
        if (AnchorA == null || AnchorB == null)
        {
            return;
        }

        _lastA = AnchorA.position;
        _lastB = AnchorB.position;
        _needsFullRefresh = false;
        
    }

    /// <summary>
    /// Field names become the JSON keys in anchorPointsData, so renaming one stops stored data from
    /// resolving that field.
    /// </summary>
    [Serializable]
    public class anchorData
    {
        public string tagA;
        public string objectCodeA;
        public int anchorAIndex;
        public string tagB;
        public string objectCodeB;
        public int anchorBIndex;
    }

    /// <summary>
    /// Value returned by the providers and copied into anchorData by setAnchorPointsAndSave.
    /// </summary>
    private struct AnchorInfo
    {
        public string tag;
        public string objectCode;
        public int index;
    }
}
