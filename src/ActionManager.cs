/*
 * Keeps two lists of ActionRecord and replays editor changes backwards or forwards from the JSON
 * each record carries. AddAction appends to undoList and empties redoList. Undo and Redo move the
 * last record to the other list, then pass it by objectTag to a handler that switches on
 * actionType. Handlers deserialize Info snapshots or small payloads, rebuild or destroy scene
 * objects through SaveBuildManager, and find live objects by their code under SaveManager's parent
 * transforms. Some handlers overwrite the moved record's jsonData with a fresher snapshot. Undo
 * and Redo do nothing while the edit-mode UI is shown.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using SaveBuildManagerNamespace;
using DataModels;

/// <summary>
/// Central authority for all undoable/redoable actions in the sewer plan editor.
///
/// Architecture
/// ────────────
/// Instead of a single oversized undo() / redo() switch we use two
/// Dictionary-based strategies:
///
///   Pattern 1 – Create / Delete  →  JSON snapshot (Remove / ApplyJson)
///     For "simple" objects whose full state fits easily into their existing
///     DotInfo / LineInfo / ShapeInfo / LineShapeInfo / PlotInfo / TextBoxInfo / AssetInfo model.
///     Undoing a Create = remove the snapshot.
///     Undoing a Delete = restore the snapshot that was captured BEFORE deletion.
///
///   Pattern 2 – Connect                                  →  DotInfo extension
///     Connecting creates a new line between two chambers. Undoing removes
///     the reference between both chambers. Redoing recreates his connection.
///
///   Pattern 3 – Move / Reference & Rotate / TextEdit     →  Payload class
///     When only one scalar property changes, storing the whole object would be
///     wasteful. A small payload records prev/new values and calls a targeted
///     setter method on the live object.
///
/// Usage
/// ─────
/// Call  ActionManager.Instance.AddAction(name, ActionType, data, objectTag)
/// every time the user finishes an atomic operation. The manager handles the rest.
/// </summary>
public class ActionManager : MonoBehaviour
{
    // ═══════════════════════════════════════════════════════════════════════
    //  ENUMS & DATA STRUCTURES
    // ═══════════════════════════════════════════════════════════════════════

    /// <summary>Discriminates the kind of mutation so the right handler runs.</summary>
    [Serializable]
    public enum ActionType
    {
        Create,    // new object added to the scene
        Delete,    // object removed from the scene
        Connect,   // two objects connected via a line
        /// <summary>
        /// Move records are handled for the Chamber, ChamberNode, ChamberRef and LineRef tags. Each
        /// tag reads its own payload shape out of jsonData, so the same enum value can carry quite
        /// different JSON.
        /// </summary>
        Move,      // single or multi-point translation
        Rotate,    // rotation change (lines attached to chamber uses this on prev/new transform)
        Edit,      // scrap method for approved/draft
        Reference, // user input changes to the reference num
    }

    // Record a single undoable action
    [Serializable]
    public class ActionRecord
    {
        public string     actionName;   // good title name for debug
        public ActionType actionType;   // branch routing table key
        /// <summary>
        /// This value is not fixed after AddAction. RemoveDotFromJson and UndoAttachToChamber write
        /// a refreshed snapshot into the record that has just been moved between the lists, so a
        /// later redo or undo reads the newer JSON.
        /// </summary>
        public string     jsonData;     // Pattern-1 snapshot (create/delete target) OR split payload for move/rotation/text vals
        /// <summary>
        /// This is the key into undoHandlers and redoHandlers. A null or unknown tag still moves
        /// the record between the lists, but no scene change is made.
        /// </summary>
        public string     objectTag;    // dictionary lookup
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  ACTION STACKS  (shared, general pattern)
    // ═══════════════════════════════════════════════════════════════════

    [Tooltip("Stack of actions available to undo")]
    public List<ActionRecord> undoList = new List<ActionRecord>();

    /// <summary>
    /// Only Undo adds to this list. Every AddAction empties it, so once a new action is recorded
    /// the undone actions can no longer be redone.
    /// </summary>
    [Tooltip("Stack of actions available to redo")]
    public List<ActionRecord> redoList = new List<ActionRecord>();

    // ═══════════════════════════════════════════════════════════════════════
    //  CUSTOM EVENT  (Fire on quick actions like splice, delete, create)
    // ═══════════════════════════════════════════════════════════════════════

    public event Action OnHistoryChanged;
    
    // ═══════════════════════════════════════════════════════════════════════
    //  REFERENCES  (assigned via Inspector or auto-found)
    // ═══════════════════════════════════════════════════════════════════════

    [Tooltip("Reference to SaveManager for instantiation/deletion")]
    public SaveManager     saveManager;
    /// <summary>
    /// Start overwrites this field unconditionally with FindFirstObjectByType, so a value set in
    /// the Inspector is replaced, by null if no InterfaceManager exists in the scene.
    /// </summary>
    public InterfaceManager interfaceManager;
    
    /// <summary>
    /// This is found in Start and may stay null. The text box handlers use ?. or an explicit null
    /// check before they close the editor or send it a field.
    /// </summary>
    private TextEditor          textEditor;
    private UndoRedoButtonScript undoRedoHandler;

    // ═══════════════════════════════════════════════════════════════════════
    //  DICTIONARY-BASED HANDLER TABLES
    // ═══════════════════════════════════════════════════════════════════════

    private delegate void UndoHandler(ActionRecord record);
    /// <summary>
    /// Both delegate types have the same signature. Keeping them separate keeps the undo table and
    /// the redo table apart, and each must be filled for a tag to work in both directions.
    /// </summary>
    private delegate void RedoHandler(ActionRecord record);

    /// <summary>
    /// The key is the record's objectTag, matched exactly with the default string comparer, so the
    /// match is case-sensitive.
    /// </summary>
    private Dictionary<string, UndoHandler> undoHandlers;
    private Dictionary<string, RedoHandler> redoHandlers;

    // ═══════════════════════════════════════════════════════════════════════
    //  SINGLETON
    // ═══════════════════════════════════════════════════════════════════════

    public static ActionManager Instance { get; private set; }
    public static bool suppressDeleteRecording = false;

    // ═══════════════════════════════════════════════════════════════════════
    //  PAYLOAD CLASSES  (Pattern 3 — granular per-attribute snapshots)
    //  Each payload is serialized to jsonData and deserialized in the handler.
    // ═══════════════════════════════════════════════════════════════════════

    // ── Move / Reference ────────────────────────────────────────────────────

    [Serializable]
    public class MovePayload
    {
        public string  objectCode;     // code of target (e.g. chamber or line)
        public string  referenceName;  // only used for line references
        public Vector3 prevPosition;
        public Vector3 newPosition;
    }

    /// <summary>
    /// The values are stored as strings and are written straight back into ReferenceScript Size,
    /// Material and Length by the line reference coroutines. referenceName must equal the reference
    /// GameObject's name for the lookup to succeed.
    /// </summary>
    [Serializable]
    public class lineReferencePayload
    {
        public string objectCode;       // Line's unique code
        public string referenceName;    // Name of the reference
        public string prevSize;         // ClusterSize before edit
        public string prevMaterial;     // Material before edit
        public string prevLength;       // Length before edit
        public string newSize;          // ClusterSize after edit
        public string newMaterial;      // Material after edit
        public string newLength;        // Length after edit
    }

    /// <summary>
    /// The angles are passed unchanged to ChamberProperties.SetRotationPreserveReference. No
    /// conversion or wrapping is done here.
    /// </summary>
    [Serializable]
    public class RotatePayload
    {
        public string objectCode;
        public float  prevRotation;
        public float  newRotation;
    }

    /// <summary>
    /// For chambers, fieldType selects the "Reference" or the "IL" input field. The text box
    /// handlers ignore fieldType and only use objectCode, prevText and newText.
    /// </summary>
    [Serializable]
    public class TextPayload
    {
        public string objectCode;
        public string prevText;
        public string newText;
        public string fieldType;
    }

    /// <summary>
    /// The line reference style handlers match referenceName against the BindedRef name and apply
    /// the highlight enabled flag. The chamber style handlers ignore both and use fieldType to pick
    /// the input field.
    /// </summary>
    [Serializable]
    public class TextStylePayload
    {
        public string objectCode;
        public string referenceName;

        public string fieldType;  // "Reference" or "IL"

        public FontStyles prevFontStyles;
        public FontStyles newFontStyles;

        public float prevFontSize;
        public float newFontSize;

        public Color prevFontColor;
        public Color newFontColor;

        public Color prevHighlightColor;
        public Color newHighlightColor;

        public bool prevHighlightEnabled;
        public bool newHighlightEnabled;
    }

    // ── Bulk Edit ───────────────────────────────────────────────────────────
    // Purpose: attempt to recreate the actual object rather than snapshot

    [Serializable]
    public class EditPayload
    {
        /// <summary>
        /// Each side holds the complete Info JSON of one version. The handlers destroy the live
        /// object by code and instantiate the other version, so both snapshots must carry the same
        /// code.
        /// </summary>
        public string oldData;
        public string newData;
    }
    
    // ─────────────────────────────────────────────────────────────
    // Helper
    // ─────────────────────────────────────────────────────────────

    [Serializable]
    public class LineAttachPayload
    {
        /// <summary>
        /// insertIndex is clamped on redo into the range 0 to the current dot count.
        /// restoredLineJson stays empty unless undoing the attach left the line with fewer than two
        /// dots.
        /// </summary>
        public string attachLineCode;
        public string dotCode;
        public int insertIndex;
        
        // Needed only for the case where ATTACH fully deletes the old line.
        // On Undo, the old line gets recreated from here.
        public string restoredLineJson;
    }

    /// <summary>
    /// lineJsons, lineRunNames and lineRunTypes are parallel lists: CreateDotFromJson reads entry i
    /// of all three together, so they must keep equal lengths. runContainerLocalPosition holds a
    /// single position, taken from the first captured run, and is used for every run container that
    /// must be recreated.
    /// </summary>
    [Serializable]
    public class RunAwareDotPayload
    {
        public string dotJson;                 // Chamber to restore
        public Vector3 runContainerLocalPosition; // The lineobjpos for the run
        public List<string> lineJsons = new List<string>();
        public List<string> lineRunNames = new List<string>();      // run container per captured line
        public List<DrainPlan.SewerType> lineRunTypes = new List<DrainPlan.SewerType>(); // sewerType per run
    }
    
    /// <summary>
    /// The lists are parallel in the same way as in RunAwareDotPayload. The Edit handlers pick this
    /// format when the raw JSON text contains the key "oldDotJson"; otherwise they read it as an
    /// EditPayload.
    /// </summary>
    [Serializable]
    public class RunAwareEditPayload
    {
        public string oldDotJson;
        public string newDotJson;
        public Vector3 runContainerLocalPosition; // The runs position

        public List<string> lineJsons = new List<string>();
        public List<string> lineRunNames = new List<string>();
        public List<DrainPlan.SewerType> lineRunTypes = new List<DrainPlan.SewerType>();
    }

    /// <summary>
    /// Wraps a chamber snapshot together with any number of line snapshots, exposing them both as a
    /// list and, through lineJson, as a single line.
    /// </summary>
    [Serializable]
    public class DotWithLinePayload
    {
        public string dotJson;
        public List<string> _lineJsons;
        /// <summary>
        /// The list is created on first access, so a payload deserialized without that field still
        /// yields an empty list instead of null.
        /// </summary>
        public List<string> lineJsons => _lineJsons ??= new List<string>();
        /// <summary>
        /// The getter returns the first line snapshot, or "" when there are none. The setter
        /// replaces the whole list with at most one entry; a null or empty value leaves the list
        /// empty.
        /// </summary>
        public string lineJson
            {
                get => lineJsons.Count > 0 ? lineJsons[0] : "";
                set
                {
                    _lineJsons ??= new List<string>();
                    _lineJsons.Clear();
                    if (!string.IsNullOrEmpty(value))
                        _lineJsons.Add(value);
                }
            }
    }
    
    /// <summary>
    /// The handlers move min(objectCodes.Count, positions.Count) chambers. For example, three codes
    /// and two previous positions restore only the first two chambers.
    /// </summary>
    [Serializable]
    public class MultiMovePayload
    {
        public List<string> objectCodes = new List<string>();
        public List<Vector3> prevPositions = new List<Vector3>();
        public List<Vector3> newPositions = new List<Vector3>();
    }

    /// <summary>
    /// dotCodes and dotWasMain are read with the same index while rebinding, so dotWasMain must be
    /// at least as long as dotCodes.
    /// </summary>
    [Serializable]
    public class LineDeletePayload
    {
        /// <summary>
        /// This LineInfo is used both to rebuild the line on restore and, through its code, to find
        /// the live line to remove.
        /// </summary>
        public string lineJson;  // full LineInfo JSON of the deleted segment
        public string runContainerName;        // needed for direct undo without import
        public Vector3 runContainerLocalPosition;
        public DrainPlan.SewerType runType;
        
        public List<string> dotCodes  = new List<string>();  // code of each dot in the segment
        public List<bool>   dotWasMain = new List<bool>();   // was this the dot's main line?
    }

    /// <summary>
    /// Describes one line being split around an inserted chamber: the original line before the
    /// edit, the left and right lines after it, and the run container they live in. Undo and redo
    /// need all four snapshots to deserialize.
    /// </summary>
    [Serializable]
    public class InsertNodeSplitPayload
    {
        public string insertedDotJson;
        public string originalLineBeforeJson;
        public string leftLineAfterJson;
        public string rightLineAfterJson;
        public string runContainerName;
        public DrainPlan.SewerType runType;
        public Vector3 runContainerLocalPosition;
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  LIFECYCLE
    // ═══════════════════════════════════════════════════════════════════════

    void Awake()
    {
        // The assignment is unconditional, so with more than one ActionManager the last one to
        // wake becomes Instance. It is set in Awake so other components can call AddAction from
        // their Start.
        Instance = this;

        // ── Pattern 1 handlers ( Create / Delete / Connect ) ───────────
        undoHandlers = new Dictionary<string, UndoHandler>
        {
            { "Chamber",      HandleChamberUndo      },
            { "ChamberNode",  HandleNodeUndo         },
            { "Aco",          HandleChamberUndo      },
            { "Line",         HandleLineUndo         },
            { "LineRef",      HandleLineRefUndo      },
            { "ChamberRef",   HandleChamberRefUndo   },
            { "Plot",         HandlePlotUndo         },
            { "LineShape",    HandleLineShapeUndo    },
            { "Shape",        HandleShapeUndo        },
            { "TextBox",      HandleTextBoxUndo      },
            { "Asset",        HandleAssetUndo        },
            { "Road",         HandleRoadUndo         },
            { "LineLabel",    HandleLineLabelUndo    },
            { "Dimension",    HandleDimensionUndo    },
        };

        // This table must hold the same keys as undoHandlers. A tag missing here would make undo
        // work while redo silently does nothing. "Aco" uses the chamber handlers in both tables,
        // so an Aco record is treated exactly like a Chamber record.
        redoHandlers = new Dictionary<string, RedoHandler>
        {
            { "Chamber",      HandleChamberRedo      },
            { "ChamberNode",  HandleNodeRedo         },
            { "Aco",          HandleChamberRedo      },
            { "Line",         HandleLineRedo         },
            { "LineRef",      HandleLineRefRedo      },
            { "ChamberRef",   HandleChamberRefRedo   },
            { "Plot",         HandlePlotRedo         },
            { "LineShape",    HandleLineShapeRedo    },
            { "Shape",        HandleShapeRedo        },
            { "TextBox",      HandleTextBoxRedo      },
            { "Asset",        HandleAssetRedo        },
            { "Road",         HandleRoadRedo         },
            { "LineLabel",    HandleLineLabelRedo    },
            { "Dimension",    HandleDimensionRedo    },
        };
    }

    void Start()
    {
        // These lookups run in Start, after every Awake, so ActionManager.Instance already exists
        // when the button script binds. The binding is attempted only if such a script is in the
        // scene.
        interfaceManager    = FindFirstObjectByType<InterfaceManager>();
        textEditor = FindFirstObjectByType<TextEditor>();
        undoRedoHandler  = FindFirstObjectByType<UndoRedoButtonScript>();
        if (undoRedoHandler != null)
        {
            undoRedoHandler.TryBind();
        }
    }

    /// <summary>
    /// Ctrl+Z / Ctrl+Y shortcuts are suppressed while in edit mode
    /// but retained for 'Draft' permissions.
    /// </summary>
    void Update()
    {
        // The shortcuts work only while the edit-mode UI is inactive. A null interfaceManager
        // turns the shortcuts off entirely, although Undo and Redo called directly still run in
        // that case.
        if (interfaceManager != null && !interfaceManager.editModeUI.gameObject.activeSelf)
        {
            // On macOS, in the editor or the player, the Command keys act as the modifier; on
            // other platforms Control does. GetKeyDown is true only in the frame the key goes
            // down, so holding Z undoes once.
            bool ctrlHeld = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer
                ? Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)
                : Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

            if (ctrlHeld && Input.GetKeyDown(KeyCode.Z) && CanUndo) Undo();
            if (ctrlHeld && Input.GetKeyDown(KeyCode.Y) && CanRedo) Redo();
        }
    }

    /// <summary>
    /// Deselects any selected GameObject and resets cursor / pan state.
    /// Called after every undo/redo so the viewport returns to a clean state.
    /// </summary>
    public static void Reset()
    {
        // The method is static and searches the scene for PanScript and CursorManager on every
        // call. Either one may be absent, and the matching reset is then skipped.
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(null);

        PanScript pan = FindFirstObjectByType<PanScript>();
        if (pan != null)
        {
            pan.isDragging        = false;
            pan.isObjectDragging  = false;
            pan.isPanning         = false;
            pan.InteractingObj    = null;
        }

        CursorManager cursor = FindFirstObjectByType<CursorManager>();
        if (cursor != null)
            cursor.Default();
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  PUBLIC API
    // ═══════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Pushes a new action onto undoList, clears redoList (new branch of history),
    /// and notifies any listeners (e.g. UndoRedoButtonScript refreshes greyscale).
    /// </summary>
    public void AddAction(string name, ActionType type, string data = null, string objectTag = null)
    {
        // A chamber Move whose data contains the key "dotJson" is logged as an error but is still
        // recorded unchanged. HandleChamberUndo checks for the same shape when it is undone.
        if (objectTag == "Chamber" &&
            type == ActionType.Move &&
            !string.IsNullOrWhiteSpace(data) &&
            data.Contains("\"dotJson\""))
        {
            Debug.LogError($"[AddAction BUG] Delete-style payload recorded as Move. Name: {name} | Data: {data}");
        }
        undoList.Add(new ActionRecord { actionName = name, actionType = type, jsonData = data, objectTag = objectTag });
        // Recording a new action starts a new branch of history, so whatever was undone before it
        // is discarded.
        redoList.Clear();
        // Listeners are called only after both lists have changed, so CanUndo and CanRedo already
        // reflect the new state.
        OnHistoryChanged?.Invoke();
    }

    public bool CanUndo => undoList.Count > 0;
    public bool CanRedo => redoList.Count > 0;

    public void Undo()
    {
        if (!CanUndo) return;
        if (interfaceManager != null && interfaceManager.editModeUI.gameObject.activeSelf) return; // undo/redo only runs in draft

        // The record is moved to redoList before its handler runs. Handlers that write to
        // redoList[redoList.Count - 1] therefore update this same record.
        ActionRecord record = undoList[^1];
        undoList.RemoveAt(undoList.Count - 1);
        redoList.Add(record);
        ExecuteUndo(record);
        OnHistoryChanged?.Invoke();
        // Reset runs after the listeners, so every completed undo leaves nothing selected and the
        // pan and cursor state cleared.
        Reset();
    }

    public void Redo()
    {
        if (!CanRedo) return;
        if (interfaceManager != null && interfaceManager.editModeUI.gameObject.activeSelf) return;

        // This mirrors Undo: the record goes to undoList before the handler runs, so undoList's
        // last entry is this record while RemoveDotFromJson runs with updateRedoRecord false.
        ActionRecord record = redoList[^1];
        redoList.RemoveAt(redoList.Count - 1);
        undoList.Add(record);
        ExecuteRedo(record);
        OnHistoryChanged?.Invoke();
        Reset();
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  DISPATCH
    // ═══════════════════════════════════════════════════════════════════════

    private void ExecuteUndo(ActionRecord r)
    {
        // A record without a tag is still moved between the lists by Undo or Redo; only the scene
        // change is skipped.
        if (r.objectTag == null) return;
        if (undoHandlers.TryGetValue(r.objectTag, out UndoHandler handler))
            handler(r);
    }

    private void ExecuteRedo(ActionRecord r)
    {
        if (r.objectTag == null) return;
        if (redoHandlers.TryGetValue(r.objectTag, out RedoHandler handler))
            handler(r);
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS  (Create / Delete / Connect)
    //  Undo: Create  → remove;  Delete  → restore from JSON snapshot
    //  Redo: Create  → restore; Delete  → remove
    // ═══════════════════════════════════════════════════════════════════════

    // ── Chamber ───────────────────────────────────────────────────────────

    private void HandleChamberUndo(ActionRecord r)
    {
    // A Move record whose JSON holds both "dotJson" and "lineJsons" is read as a chamber delete
    // snapshot and recreated. Only the undo side checks for this; HandleChamberRedo routes by
    // actionType alone.
    if (r.actionType == ActionType.Move
        && !string.IsNullOrWhiteSpace(r.jsonData)
        && r.jsonData.Contains("\"dotJson\"")
        && r.jsonData.Contains("\"lineJsons\""))
    {
        Debug.LogWarning("[Undo][Chamber] Move action contained delete payload. Routing as Delete undo instead.");
        CreateDotFromJson(r.jsonData);
        return;
    }
    
    switch (r.actionType)
    {   
        // Undoing a create deletes the chamber. Because updateRedoRecord is true, the chamber and
        // its lines are snapshotted first and stored in the redo record, so redo recreates the
        // latest state.
        case ActionType.Create:   RemoveDotFromJson(r.jsonData, updateRedoRecord: true);  break;
        case ActionType.Delete:   CreateDotFromJson(r.jsonData);  break;
        // A Connect record holds a LineAttachPayload. Undoing it detaches the chamber from the
        // line instead of deleting anything.
        case ActionType.Connect:  UndoAttachToChamber(r.jsonData); break;
        case ActionType.Move:    UndoChamberMove(r.jsonData); break;
        case ActionType.Rotate:  UndoRotateChamber(r.jsonData); break;
        case ActionType.Reference: UndoChamberReference(r.jsonData); break;
        case ActionType.Edit:    UndoChamberEdit(r.jsonData); break;
    }
    }
    
    private void HandleChamberRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:   CreateDotFromJson(r.jsonData);  break;
            // Redoing a delete removes the chamber again and writes the fresh snapshot into the
            // undo record, which is now last in undoList, so the next undo restores it with its
            // lines.
            case ActionType.Delete:   RemoveDotFromJson(r.jsonData, updateRedoRecord: false);  break;
            case ActionType.Connect:  RedoAttachToChamber(r.jsonData); break;
            case ActionType.Move:    RedoChamberMove(r.jsonData); break;
            case ActionType.Rotate:  RedoRotateChamber(r.jsonData); break;
            case ActionType.Reference: RedoChamberReference(r.jsonData); break;
            case ActionType.Edit:    RedoChamberEdit(r.jsonData); break;
        }
    }

    // ── Chamber Reference ─────────────────────────────────────────────────

    private void HandleChamberRefUndo(ActionRecord r)
    {
        // Only Move and Edit are handled for chamber references. Any other action type moves
        // through the lists without a scene change.
        switch (r.actionType)
        {
            case ActionType.Move:   UndoChamberRefMove(r.jsonData); break;
            case ActionType.Edit:   UndoChamberRefStyle(r.jsonData); break;
        }
    }

    private void HandleChamberRefRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Move:   RedoChamberRefMove(r.jsonData); break;
            case ActionType.Edit:   RedoChamberRefStyle(r.jsonData); break;
        }
    }

    // ── ChamberNode ───────────────────────────────────────────────────────

    private void HandleNodeUndo(ActionRecord r)
    {
        // Nodes record only moves. Create and Delete records with this tag are ignored by both
        // tables.
        if (r.actionType == ActionType.Move) UndoNodeMove(r.jsonData);
    }

    private void HandleNodeRedo(ActionRecord r)
    {
        if (r.actionType == ActionType.Move) RedoNodeMove(r.jsonData);
    }

    // ── Helpers

    private void RemoveDotFromJson(string wrapperJson, bool updateRedoRecord)
    {
        // The snapshot is taken again from the live chamber, not from the recorded JSON, so
        // repeated undo/redo cycles always carry the chamber's current state and lines. Only
        // info.code is used from the recorded dotJson.
        var payload = JsonUtility.FromJson<RunAwareDotPayload>(wrapperJson);
        DotInfo info = JsonUtility.FromJson<DotInfo>(payload.dotJson);
        ChamberProperties chamber = FindChamberByCode(info.code);
        if (chamber == null) return;

        payload.dotJson = SaveBuildManager.Instance.SaveDotToJson(chamber.gameObject, false);

        payload.lineJsons.Clear();
        payload.lineRunNames.Clear();
        payload.lineRunTypes.Clear();
        // A line is captured when its dots include the chamber, or when it has at most two dots.
        // Iteration is over a copied list of the chamber's line controllers.
        foreach (lineController line in chamber.LineControllers.ToList())
        {
            if (line == null) continue;
            if (line.dots.Contains(chamber) || line.dots.Count <= 2)
                AddLineSnapshotUnique(payload, line, chamber.sewerType);
        }

        // Only the first captured run's position is kept. For example, lines in runs "R1" and "R2"
        // both store the position of R1, and any container recreated later is placed there.
        if (payload.lineRunNames.Count > 0)
        {
            GameObject capturedRunGO = GameObject.Find(payload.lineRunNames[0]);
            if (capturedRunGO != null)
                payload.runContainerLocalPosition = capturedRunGO.transform.localPosition;
        }

        // The payload is serialized before deleting, because DeleteChamber and Destroy remove the
        // objects the snapshot was read from.
        wrapperJson = JsonUtility.ToJson(payload);

        chamber.DeleteChamber(false);
        GameObject chamberRoot = GetChamberRoot(chamber);
        if (chamberRoot != null) Destroy(chamberRoot);
        // With updateRedoRecord true (undo of a create), the record being run is now last in
        // redoList. With false (redo of a delete), it is last in undoList. In both cases the new
        // snapshot replaces that record's jsonData.
        if (updateRedoRecord)
        {
            if (redoList.Count > 0) 
            {
                redoList[redoList.Count - 1].jsonData = wrapperJson; 
            }
        } 
        else 
        { 
            if (undoList.Count > 0) 
            {
                undoList[undoList.Count - 1].jsonData = wrapperJson; 
            }
        }
    }

    private void AddLineSnapshotUnique(RunAwareDotPayload payload, lineController line, DrainPlan.SewerType sewerTypeForRun)
    {
        // Lines without a code are never captured, since restores and lookups rely on the code.
        if (line == null) return;

        string code = line.code;
        if (string.IsNullOrEmpty(code)) return;

        // Skip lines that were already captured
        foreach (string capturedJson in payload.lineJsons)
        {
            LineInfo captured = JsonUtility.FromJson<LineInfo>(capturedJson);
            if (captured != null && captured.code == code) return;
        }

        payload.lineJsons.Add(SaveBuildManager.Instance.SaveLineToJson(line));
        Transform run = line.transform.parent;
        // A line with no parent stores an empty run name so that the three lists stay aligned.
        payload.lineRunNames.Add(run != null ? run.name : string.Empty);
        // Every line captured for this chamber gets the chamber's sewerType, whatever run it sits
        // in.
        payload.lineRunTypes.Add(sewerTypeForRun);
    }

    private void CreateDotFromJson(string wrapperJson)
    {
        // The chamber is instantiated before any line, so RepairLineDotBindings can find it by
        // code when it binds the lines.
        var payload = JsonUtility.FromJson<RunAwareDotPayload>(wrapperJson);

        DotInfo dotInfo = JsonUtility.FromJson<DotInfo>(payload.dotJson);
        SaveBuildManager.Instance.InstantiateDotFromInfo(dotInfo, false, true);

        // Restore every captured line / run segment
        for (int i = 0; i < payload.lineJsons.Count; i++)
        {
            string lineJson = payload.lineJsons[i];
            if (string.IsNullOrEmpty(lineJson)) continue;

            LineInfo lineInfo = JsonUtility.FromJson<LineInfo>(lineJson);
            if (lineInfo == null || string.IsNullOrEmpty(lineInfo.code)) continue;

            // Remove stale hidden version first so codes stay unique
            lineController existing = FindLineByCode(lineInfo.code);
            // Unity's Destroy takes effect at the end of the frame, so the old object can still be
            // found by code during the rest of this frame. ResolvePrimaryLinesNextFrame waits one
            // frame for this reason.
            if (existing != null) Destroy(existing.gameObject);

            // Create hidden first
            GameObject newLineGO = SaveBuildManager.Instance.InstantiateLineFromInfo(lineInfo, true, true, true);
            lineController lc = newLineGO.GetComponent<lineController>();

            // The line's dot list and the chambers' LineControllers are rebuilt from the
            // snapshot's dotCodes.
            RepairLineDotBindings(lc, lineInfo);

            // Entry i of every list belongs to the same line. Lists of unequal length make this
            // index go out of range.
            string runName = payload.lineRunNames[i];
            DrainPlan.SewerType runType = payload.lineRunTypes[i];

            // GameObject.Find searches active objects by name across the whole scene, and the
            // first match wins. A container is made only when no active object has that name.
            GameObject runGO = GameObject.Find(runName);
            if (runGO == null)
                runGO = CreateRunContainer(runName, runType, payload.runContainerLocalPosition);

            // With worldPositionStays false the line is parented without keeping its world
            // position, so the saved lineobjpos becomes its local position inside the run.
            newLineGO.transform.SetParent(runGO.transform, false);
            newLineGO.transform.localPosition = lineInfo.lineobjpos;
        }

        StartCoroutine(ResolvePrimaryLinesNextFrame());
    }

    private IEnumerator ResolvePrimaryLinesNextFrame()
    {
        yield return null; // lets Awake() / Start() / overlay creation settle
        
        // Every chamber under DotParent is processed, not only those just restored, so all primary
        // line bindings are refreshed after a restore.
        foreach (ChamberProperties cp in saveManager.DotParent.GetComponentsInChildren<ChamberProperties>())
        {
            if (cp == null) continue;
            // Chambers flagged ChamberBlind are bound by their stored codes: linecode sets
            // cp.line, and blindlinecode only adds a LineControllers entry. Duplicates are not
            // added, and SetPrimaryLine is skipped for these chambers.
            if (cp.ChamberBlind)
            {
                if (!string.IsNullOrEmpty(cp.linecode))
                {
                    lineController target = FindLineByCode(cp.linecode);
                    if (target != null)
                    {
                        cp.line = target;
                        if (!cp.LineControllers.Contains(target))
                            cp.LineControllers.Add(target);
                    }
                }

                if (!string.IsNullOrEmpty(cp.blindlinecode))
                {
                    lineController blindTarget = FindLineByCode(cp.blindlinecode);
                    if (blindTarget != null && !cp.LineControllers.Contains(blindTarget))
                        cp.LineControllers.Add(blindTarget);
                }
                continue;
            }

            // For run chambers, this rebinds cp.line to the correct eligible line.
            cp.SetPrimaryLine();
        }
    }

    private GameObject CreateRunContainer(string name, DrainPlan.SewerType type, Vector3 localPosition)
    {
        // Builds an empty container under LineParent with the given name and local position. The
        // sewer type passed in is not applied to the object here.
        GameObject go = new GameObject(name);
        go.transform.SetParent(saveManager.LineParent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    private GameObject GetChamberRoot(ChamberProperties cp)
    {
        if (cp == null) return null;

        // GetComponentInParent checks the chamber itself, then its ancestors. A chamber inside an
        // AcoScript object is therefore removed and moved together with the whole Aco object.
        AcoScript aco = cp.GetComponentInParent<AcoScript>();
        if (aco != null)
            return aco.gameObject;

        return cp.gameObject;
    }

    private void RepairLineDotBindings(lineController lc, LineInfo info)
    {
        if (lc == null || info == null) return;

        // The dots are rebuilt in the order of info.dotCodes, and chambers that cannot be found
        // are skipped. For example, codes [C1, C2, C3] with C2 missing give dots [C1, C3] and
        // positionCount 2.
        lc.dots.Clear();

        foreach (string code in info.dotCodes)
        {
            ChamberProperties cp = FindChamberByCode(code);
            if (cp == null)
            {
                Debug.LogWarning($"[Undo/Redo] Missing chamber '{code}' for line '{lc.code}'");
                continue;
            }

            lc.dots.Add(cp);

            if (!cp.LineControllers.Contains(lc))
                cp.LineControllers.Add(lc);

            // If this is already the chamber's designated main line,
            // keep that relationship intact.
            if (cp.linecode == lc.code)
                cp.line = lc;
        }

        // The renderer's point count must match the rebuilt dot list before the overlays are
        // rebuilt from it.
        lc.lineRenderer.positionCount = lc.dots.Count;
        lc.RebuildOverlays();
    }

    // ── Chamber Attach ──────────────────────────────────────────────

    private void UndoAttachToChamber(string json)
    {
        // The payload comes from the record moved by Undo, so its restoredLineJson can be filled
        // in and written back to that record further down.
        LineAttachPayload payload = JsonUtility.FromJson<LineAttachPayload>(json);

        lineController lc = FindLineByCode(payload.attachLineCode);
        ChamberProperties cp = FindChamberByCode(payload.dotCode);

        if (lc == null || cp == null)
        {
            Debug.LogWarning($"[Undo][Attach] Could not find line '{payload.attachLineCode}' or chamber '{payload.dotCode}'");
            return;
        }

        // Remove this chamber from the line
        if (lc.dots.Contains(cp))
        {
            lc.dots.Remove(cp);
            cp.LineControllers.Remove(lc);

            lc.lineRenderer.positionCount = lc.dots.Count;
            lc.RebuildOverlays();
        }

        // If the line is now too small to exist, ATTACH is the only one that should delete it.
        if (lc.dots.Count < 2)
        {
            // Save the line BEFORE destroying it so redo can reconstruct it.
            payload.restoredLineJson = SaveBuildManager.Instance.SaveLineToJson(lc);

            // DestroyLineCleanly also clears each remaining chamber's main-line binding and
            // linecode before the object goes.
            DestroyLineCleanly(lc);

            // Overwrite the redo record with the updated payload that carries the snapshot.
            if (redoList.Count > 0)
                redoList[redoList.Count - 1].jsonData = JsonUtility.ToJson(payload);
        }
    }

    private void RedoAttachToChamber(string json)
    {
        LineAttachPayload payload = JsonUtility.FromJson<LineAttachPayload>(json);

        lineController lc = FindLineByCode(payload.attachLineCode);
        ChamberProperties cp = FindChamberByCode(payload.dotCode);

        // The line is rebuilt from the snapshot only when no line with that code exists. Its saved
        // dots are restored, and the detached chamber is inserted next.
        if (lc == null && !string.IsNullOrEmpty(payload.restoredLineJson))
        {
            LineInfo info = JsonUtility.FromJson<LineInfo>(payload.restoredLineJson);
            lc = SaveBuildManager.Instance.InstantiateLineFromInfo(info, false, false, true).GetComponent<lineController>();
        }

        if (lc == null || cp == null)
        {
            Debug.LogWarning($"[Redo][Attach] Could not find line '{payload.attachLineCode}' or chamber '{payload.dotCode}'");
            return;
        }

        // Re-attach this chamber to the line at the same position
        InsertDotIntoLine(lc, cp, payload.insertIndex);
    }

    // Helper to for attach ↔ chamber placement
    private void InsertDotIntoLine(lineController lc, ChamberProperties cp, int indexOnLine)
    {
        if (lc.dots.Contains(cp))
        {
            Debug.LogWarning($"[Helper] Chamber {cp.code} is already in line {lc.code}, skipping insert.");
            return;
        }

        // For example, index 5 on a line with 3 dots becomes 3, which appends the chamber, and -1
        // becomes 0.
        indexOnLine = Mathf.Clamp(indexOnLine, 0, lc.dots.Count);

        lc.dots.Insert(indexOnLine, cp);
        
        // The line becomes the chamber's main line only when the chamber's stored linecode already
        // names it.
        if (cp.linecode == lc.code)
            cp.line = lc;

        if (!cp.LineControllers.Contains(lc))
            cp.LineControllers.Add(lc);

        lc.lineRenderer.positionCount = lc.dots.Count;
        lc.RebuildOverlays();
    }

    // ── Lookup helpers ────────────────────────────────────────────────────

    public ChamberProperties FindChamberByCode(string code)
    {
        // Each call walks every active ChamberProperties under DotParent and returns the first
        // with an equal code, or null. A null code matches a chamber whose code is also null.
        return saveManager.DotParent
            .GetComponentsInChildren<ChamberProperties>()
            .FirstOrDefault(c => c.code == code);
    }

    public lineController FindLineByCode(string code)
    {
        // Empty codes return null at once, and a missing saveManager is logged and returns null.
        if (string.IsNullOrEmpty(code))
            return null;

        if(saveManager == null)
        {
            Debug.LogWarning("Save Manager is null!");
            return null;
        }
        foreach (Transform child in saveManager.LineParent.transform)
        {
            // child.Equals(null) catches Unity objects that are destroyed but still referenced,
            // which a plain reference check would not catch.
            if (child == null || child.gameObject == null || child.Equals(null)) continue;

            // search recursively so child-run containers are found
            lineController lc = child.GetComponentsInChildren<lineController>(true)
                .FirstOrDefault(l => l.code == code);

            if (lc != null)
                return lc;
        }

        return null;
    }

    private void UndoNodeMove(string json)
    {
        // A missing or codeless payload is ignored. The node, not the chamber root, gets back its
        // previous local position.
        MovePayload movePayload = JsonUtility.FromJson<MovePayload>(json);
        if (movePayload == null || string.IsNullOrEmpty(movePayload.objectCode)) return;

        ChamberProperties cp = FindChamberByCode(movePayload.objectCode);
        if (cp == null)
        {
            Debug.LogWarning($"[Undo][NodeMove] Chamber '{movePayload.objectCode}' not found.");
            return;
        }

        Transform node = cp.node.GetComponent<Transform>();
        if (node == null)
        {
            Debug.LogWarning($"[Undo][NodeMove] Node transform not found for chamber '{movePayload.objectCode}'.");
            return;
        }

        node.localPosition = movePayload.prevPosition;
        // The overlays are repopulated by the chamber's coroutine, started on this manager, after
        // the move.
        StartCoroutine(cp.populateOverlaysAfterFrame());
    }

    private void RedoNodeMove(string json)
    {
        // The same as UndoNodeMove, but applies newPosition.
        MovePayload movePayload = JsonUtility.FromJson<MovePayload>(json);
        if (movePayload == null || string.IsNullOrEmpty(movePayload.objectCode)) return;

        ChamberProperties cp = FindChamberByCode(movePayload.objectCode);
        if (cp == null)
        {
            Debug.LogWarning($"[Redo][NodeMove] Chamber '{movePayload.objectCode}' not found.");
            return;
        }

        Transform node = cp.node.GetComponent<Transform>();    
        if (node == null)
        {
            Debug.LogWarning($"[Undo][NodeMove] Node transform not found for chamber '{movePayload.objectCode}'.");
            return;
        }

        node.localPosition = movePayload.newPosition;
        StartCoroutine(cp.populateOverlaysAfterFrame());
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued  —  OverLineScript
    // ═══════════════════════════════════════════════════════════════════════

    private void HandleLineUndo(ActionRecord r)
    {
        // Create and Delete share the LineDeletePayload methods in mirrored roles: undoing a
        // create deletes the line, and undoing a delete restores it. Edit here means an
        // insert-node split.
        switch (r.actionType)
        {
            case ActionType.Create:     RedoDeleteLineSegment(r.jsonData); break;
            case ActionType.Delete:     UndoDeleteLineSegment(r.jsonData); break;
            case ActionType.Reference:  UndoLineReference(r.jsonData); break;
            case ActionType.Edit:       UndoInsertNodeSplit(r.jsonData); break;
        }
    }

    private void HandleLineRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:     UndoDeleteLineSegment(r.jsonData); break;
            case ActionType.Delete:     RedoDeleteLineSegment(r.jsonData); break;
            case ActionType.Reference:  RedoLineReference(r.jsonData);     break;
            case ActionType.Edit:       RedoInsertNodeSplit(r.jsonData);    break;
        }
    }

    // ── Line Reference ────────────────────────────────────────────────────

    private void HandleLineRefUndo(ActionRecord r)
    {
        // Line references handle only Move (position of the reference box) and Edit (text style).
        switch (r.actionType)
        {
            case ActionType.Move:   UndoLineRefMove(r.jsonData);  break;
            case ActionType.Edit:   UndoLineRefStyle(r.jsonData); break;
        }
    }

    private void HandleLineRefRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Move:   RedoLineRefMove(r.jsonData);  break;
            case ActionType.Edit:   RedoLineRefStyle(r.jsonData); break;
        }
    }

    // ── Chamber Edit / Entire Chamber ─────────────────────────────────────

    private void UndoChamberEdit(string json)
{
    // The format is chosen by whether the raw JSON text contains the key "oldDotJson". The
    // RunAwareEditPayload path also restores the chamber's lines; the EditPayload path replaces
    // only the chamber.
    if (string.IsNullOrEmpty(json))
        return;

    if (json.Contains("\"oldDotJson\""))
    {
        RunAwareEditPayload payload = JsonUtility.FromJson<RunAwareEditPayload>(json);
        if (payload == null)
            return;

        // The run-aware restore runs as a coroutine, so the rebuild happens one frame after the
        // removal.
        StartCoroutine(RestoreRunAwareEditNextFrame(payload, useOld: true));
        return;
    }

    // Old snapshot-only format
    EditPayload editPayload = JsonUtility.FromJson<EditPayload>(json);
    DotInfo oldData = JsonUtility.FromJson<DotInfo>(editPayload.oldData);
    if (oldData == null)
        return;

    // The live chamber is removed by the snapshot's code before re-instantiating, so the old and
    // new versions must share that code.
    RemoveExistingChamberByCodeImmediate(oldData.code);
    SaveBuildManager.Instance.InstantiateDotFromInfo(oldData, true, true);
}


    /// <summary>
    /// This mirrors UndoChamberEdit, applying newDotJson or newData instead of the old versions.
    /// </summary>
    private void RedoChamberEdit(string json)
{
    if (string.IsNullOrEmpty(json))
        return;

    if (json.Contains("\"oldDotJson\""))
    {
        RunAwareEditPayload payload = JsonUtility.FromJson<RunAwareEditPayload>(json);
        if (payload == null)
            return;

        StartCoroutine(RestoreRunAwareEditNextFrame(payload, useOld: false));
        return;
    }

    // Old snapshot-only format
    EditPayload editPayload = JsonUtility.FromJson<EditPayload>(json);
    DotInfo newData = JsonUtility.FromJson<DotInfo>(editPayload.newData);
    if (newData == null)
        return;

    RemoveExistingChamberByCodeImmediate(newData.code);
    SaveBuildManager.Instance.InstantiateDotFromInfo(newData, true, true);
}
    
    /// <summary>
    /// Detaching the root from its parent and deactivating it takes it out of the DotParent
    /// hierarchy at once, so FindChamberByCode stops returning it even though Destroy completes
    /// only at the end of the frame.
    /// </summary>
    private void RemoveExistingChamberByCodeImmediate(string code)
{
    if (string.IsNullOrEmpty(code))
        return;

    // Find first, because FindChamberByCode returns ChamberProperties.
    ChamberProperties cp = FindChamberByCode(code);
    if (cp == null)
        return;

    // Reuse the existing deletion path first so overlays/assets/links are cleaned.
    cp.DeleteChamber(false);

    // Then make sure the root no longer exists in the scene.
    GameObject root = GetChamberRoot(cp);
    if (root != null)
    {
        root.transform.SetParent(null, false);
        root.SetActive(false);
        Destroy(root);
    }
}
    
    private IEnumerator RestoreRunAwareEditNextFrame(RunAwareEditPayload payload, bool useOld)
    {
        // Remove current target first
        DotInfo targetInfo = JsonUtility.FromJson<DotInfo>(useOld ? payload.newDotJson : payload.oldDotJson);
        if (targetInfo != null)
            RemoveExistingChamberByCodeImmediate(targetInfo.code);

        // Remove ALL captured lines immediately
        for (int i = 0; i < payload.lineJsons.Count; i++)
        {
            // Captured lines are detached and deactivated before Destroy, so the recreation pass,
            // which also searches inactive lines, no longer finds them under LineParent.
            LineInfo info = JsonUtility.FromJson<LineInfo>(payload.lineJsons[i]);
            if (info == null || string.IsNullOrEmpty(info.code)) continue;

            lineController existing = FindLineByCode(info.code);
            if (existing != null)
            {
                existing.transform.SetParent(null, false);
                existing.gameObject.SetActive(false);
                Destroy(existing.gameObject);
            }
        }

        yield return null; // let Destroy(root) happen before recreation

        RestoreRunAwareEdit(payload, useOld);
    }

    private void RestoreRunAwareEdit(RunAwareEditPayload payload, bool useOld)
    {
        // The version to restore is the opposite of the one removed in the coroutine: old on undo,
        // new on redo.
        DotInfo dotInfo = JsonUtility.FromJson<DotInfo>(useOld ? payload.oldDotJson : payload.newDotJson);
        SaveBuildManager.Instance.InstantiateDotFromInfo(dotInfo, true, true);

        // Now recreate ALL lines
        for (int i = 0; i < payload.lineJsons.Count; i++)
        {
            LineInfo info = JsonUtility.FromJson<LineInfo>(payload.lineJsons[i]);
            if (info == null || string.IsNullOrEmpty(info.code)) continue;

            // Safety: remove any stale version
            lineController existing = FindLineByCode(info.code);
            if (existing != null)
                Destroy(existing.gameObject);

            // Create hidden first, repair, then unhide
            GameObject newLineGO = SaveBuildManager.Instance.InstantiateLineFromInfo(info, true, false, true);
            lineController lc = newLineGO.GetComponent<lineController>();
            RepairLineDotBindings(lc, info);
            // The run name and type come from the same index as the line snapshot, so the parallel
            // lists must match in length.
            string runName = payload.lineRunNames[i];
            DrainPlan.SewerType runType = payload.lineRunTypes[i];

            GameObject runGO = GameObject.Find(runName);
            if (runGO == null)
                runGO = CreateRunContainer(runName, runType, payload.runContainerLocalPosition);

            newLineGO.transform.SetParent(runGO.transform, false);
            newLineGO.transform.localPosition = info.lineobjpos;
        }
        // Primary lines are resolved a frame later, after the new chamber and lines have
        // initialised.
        StartCoroutine(ResolvePrimaryLinesNextFrame());
    }

    // ── Bulk: Delete Lines / path delete style ──────────────────────────────────────────

    private void UndoDeleteLineSegment(string json)
    {
        // Used both to undo a line delete and to redo a line create.
        LineDeletePayload payload = JsonUtility.FromJson<LineDeletePayload>(json);
        LineInfo info = JsonUtility.FromJson<LineInfo>(payload.lineJson);

        // Recreate the run container if it was removed when last line was deleted
        GameObject runGO = null;
        // A container is looked up or made only when a run name was recorded; without one, the
        // line keeps the parent that InstantiateLineFromInfo gave it.
        if (!string.IsNullOrEmpty(payload.runContainerName))
        {
            runGO = GameObject.Find(payload.runContainerName);
            if (runGO == null)
                runGO = CreateRunContainer(payload.runContainerName, payload.runType, payload.runContainerLocalPosition);
        }

        GameObject lineGO = SaveBuildManager.Instance.InstantiateLineFromInfo(info, false, true, true);
        lineController lc = lineGO.GetComponent<lineController>();

        if (runGO != null)
        {
            lineGO.transform.SetParent(runGO.transform, false);
            lineGO.transform.localPosition = info.lineobjpos;
        }

        // The dots are rebuilt from payload.dotCodes, not from the LineInfo, and chambers not
        // found are skipped. dotWasMain makes the line the chamber's main line; for example,
        // [true, false] binds only the first chamber.
        lc.dots.Clear();

        for (int i = 0; i < payload.dotCodes.Count; i++)
        {
            ChamberProperties cp = FindChamberByCode(payload.dotCodes[i]);
            if (cp == null) continue;

            lc.dots.Add(cp);
            if (!cp.LineControllers.Contains(lc))
                cp.LineControllers.Add(lc);
            if (payload.dotWasMain[i]) cp.line = lc;
        }
        
        lc.lineRenderer.positionCount = lc.dots.Count;
        lc.RebuildOverlays();
        
        // SetPrimaryLine runs straight away for every bound chamber and may choose a different
        // primary line than the one dotWasMain set.
        foreach (ChamberProperties cp in lc.dots)
        {
            cp.SetPrimaryLine();
        }
    }

    private void RedoDeleteLineSegment(string json)
    {
        // Used both to redo a line delete and to undo a line create. Nothing happens when no line
        // has the code.
        LineDeletePayload payload = JsonUtility.FromJson<LineDeletePayload>(json);
        LineInfo info = JsonUtility.FromJson<LineInfo>(payload.lineJson);
        lineController lc = FindLineByCode(info.code);
        if (lc == null) return;

        // Each chamber drops the line from its LineControllers, and cp.line is cleared only where
        // it pointed at this line; linecode is left as is.
        foreach (ChamberProperties cp in lc.dots)
        {
            cp.LineControllers.Remove(lc);
            if (cp.line == lc) cp.line = null;
        }
        
        Destroy(lc.gameObject);
    }

    // ── Bulk: Insert Node / Node Splice  ────────────────────────────────────────────

    private void UndoInsertNodeSplit(string json)
    {
        // The order is: destroy the two split lines, remove the inserted chamber, rebuild the
        // original line, rebind its dots. If any of the four snapshots fails to deserialize,
        // nothing changes.
        InsertNodeSplitPayload payload = JsonUtility.FromJson<InsertNodeSplitPayload>(json);
        if (payload == null) return;

        LineInfo originalInfo = JsonUtility.FromJson<LineInfo>(payload.originalLineBeforeJson);
        LineInfo leftInfo     = JsonUtility.FromJson<LineInfo>(payload.leftLineAfterJson);
        LineInfo rightInfo    = JsonUtility.FromJson<LineInfo>(payload.rightLineAfterJson);
        DotInfo insertedDotInfo = JsonUtility.FromJson<DotInfo>(payload.insertedDotJson);

        if (originalInfo == null || leftInfo == null || rightInfo == null || insertedDotInfo == null)
            return;
        
        // Destroy the two post-edit split lines currently in the scene
        lineController leftLine  = FindLineByCode(leftInfo.code);
        lineController rightLine = FindLineByCode(rightInfo.code);

        if (leftLine  != null) DestroyLineCleanly(leftLine);
        if (rightLine != null) DestroyLineCleanly(rightLine);
        
        // The chamber is deleted through DeleteChamber, then its root (the Aco object, if any) is
        // destroyed.
        ChamberProperties insertedChamber = FindChamberByCode(insertedDotInfo.code);
        if (insertedChamber != null)
        {
            insertedChamber.DeleteChamber(false);
            GameObject chamberRoot = GetChamberRoot(insertedChamber);
            if (chamberRoot != null) Destroy(chamberRoot);
        }
        
        // Recreate the original pre-edit line from its snapshot
        GameObject runGO = GameObject.Find(payload.runContainerName);
        // If the run container is gone, it is rebuilt at the stored local position before the
        // original line is put into it.
        if (runGO == null)
            runGO = CreateRunContainer(payload.runContainerName, payload.runType, payload.runContainerLocalPosition);

        GameObject lineGO = SaveBuildManager.Instance.InstantiateLineFromInfo(originalInfo, true, true, true);
        lineGO.transform.SetParent(runGO.transform, false);
        lineGO.transform.localPosition = originalInfo.lineobjpos;

        lineController restoredLine = lineGO.GetComponent<lineController>();
        // The original line is bound to the chambers listed in its own snapshot.
        RepairLineDotBindings(restoredLine, originalInfo);

        StartCoroutine(ResolvePrimaryLinesNextFrame());
    }

    private void RedoInsertNodeSplit(string json)
    {
        InsertNodeSplitPayload payload = JsonUtility.FromJson<InsertNodeSplitPayload>(json);
        if (payload == null) return;

        LineInfo originalInfo = JsonUtility.FromJson<LineInfo>(payload.originalLineBeforeJson);
        LineInfo leftInfo     = JsonUtility.FromJson<LineInfo>(payload.leftLineAfterJson);
        LineInfo rightInfo    = JsonUtility.FromJson<LineInfo>(payload.rightLineAfterJson);
        DotInfo insertedDotInfo = JsonUtility.FromJson<DotInfo>(payload.insertedDotJson);

        if (originalInfo == null || leftInfo == null || rightInfo == null || insertedDotInfo == null)
            return;

        // Destroy the original pre-edit line currently in the scene
        lineController originalLine = FindLineByCode(originalInfo.code);
        if (originalLine != null) DestroyLineCleanly(originalLine);

        GameObject runGO = GameObject.Find(payload.runContainerName);
        if (runGO == null)
            runGO = CreateRunContainer(payload.runContainerName, payload.runType, payload.runContainerLocalPosition);

        // Recreate the inserted chamber first so line repair can bind to it
        if (FindChamberByCode(insertedDotInfo.code) == null)
            SaveBuildManager.Instance.InstantiateDotFromInfo(insertedDotInfo, true, true);

        RecreateSplitLine(leftInfo, runGO);
        RecreateSplitLine(rightInfo, runGO);

        StartCoroutine(ResolvePrimaryLinesNextFrame());
    }

    private void RecreateSplitLine(LineInfo lineInfo, GameObject runGO)
    {
        // Does nothing when either the snapshot or the container is null.
        if (lineInfo == null || runGO == null) return;

        // Defensive cleanup in case a stale copy still exists
        lineController existing = FindLineByCode(lineInfo.code);
        if (existing != null)
            DestroyLineCleanly(existing);

        // The line is created, parented with its saved local position, and then bound to chambers
        // by RepairLineDotBindings.
        GameObject lineGO = SaveBuildManager.Instance.InstantiateLineFromInfo(lineInfo, true, true, true);
        lineGO.transform.SetParent(runGO.transform, false);
        lineGO.transform.localPosition = lineInfo.lineobjpos;

        lineController lc = lineGO.GetComponent<lineController>();
        RepairLineDotBindings(lc, lineInfo);
    }

    private void DestroyLineCleanly(lineController line)
    {
        if (line == null) return;

        if (line.dots != null)
        {
            // Iterates over a copy of the dot list. Each chamber loses the line from its
            // LineControllers, and if it was the main line its linecode is also cleared, so the
            // blind-chamber pass in ResolvePrimaryLinesNextFrame cannot rebind a later line with
            // the same code.
            foreach (ChamberProperties cp in line.dots.ToList())
            {
                if (cp == null) continue;

                cp.LineControllers.Remove(line);

                if (cp.line == line)
                {
                    cp.line = null;
                    cp.linecode = string.Empty;
                }
            }
        }

        Destroy(line.gameObject);
    }
    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — Plot
    // ═══════════════════════════════════════════════════════════════════════

    private void HandlePlotUndo(ActionRecord r)
    {
        // Create and Delete share two methods in mirrored roles, and both read a PlotInfo from
        // jsonData. Edit reads an EditPayload whose sides are PlotInfo JSON.
        switch (r.actionType)
        {
            case ActionType.Create:  UndoCreatePlot(r.jsonData);  break;
            case ActionType.Delete:  RedoCreatePlot(r.jsonData);  break;
            case ActionType.Edit:    UndoPlotEdit(r.jsonData);    break;
        }
    }
    private void HandlePlotRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  RedoCreatePlot(r.jsonData);  break;
            case ActionType.Delete:  UndoCreatePlot(r.jsonData);  break;
            case ActionType.Edit:    RedoPlotEdit(r.jsonData);    break;
        }
    }

    private void UndoCreatePlot(string json)
    {
        // The plot is found by code among the LineGenerator components under PlotParent, and its
        // GameObject is destroyed; nothing happens if none matches.
        PlotInfo payload = JsonUtility.FromJson<PlotInfo>(json);
        GameObject obj = FindHelper.Find<LineGenerator>(
            saveManager.PlotParent,
            ctrl => ctrl.code == payload.code);
        if (obj != null) Destroy(obj);
    }

    private void RedoCreatePlot(string json)
    {
        PlotInfo info = JsonUtility.FromJson<PlotInfo>(json);
        // After re-creating the plot, its point images are shown for half a second by
        // FlashAllPoints.
        GameObject obj = SaveBuildManager.Instance.InstantiatePlotFromInfo(info);

        if (obj != null)
        {
            LineGenerator gen = obj.gameObject.GetComponent<LineGenerator>();
            if (gen != null)
            {
                StartCoroutine(FlashAllPoints(obj, gen.Points, 0.5f));
            }
        }
    }

    private void UndoPlotEdit(string json)
    {
        // The edited plot is destroyed and the previous snapshot instantiated. Since Destroy is
        // deferred, both copies exist until the end of the frame.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        PlotInfo prevData = JsonUtility.FromJson<PlotInfo>(payload.oldData);

        GameObject existing = FindHelper.Find<LineGenerator>(saveManager.PlotParent, ctrl => ctrl.code == prevData.code);
        if (existing != null) Destroy(existing);

        GameObject restored = SaveBuildManager.Instance.InstantiatePlotFromInfo(prevData);
        if (restored != null)
        {
            LineGenerator gen = restored.gameObject.GetComponent<LineGenerator>();
            if (gen != null)
            {
                StartCoroutine(FlashAllPoints(restored, gen.Points, 0.5f));
            }
        }
    }

    private void RedoPlotEdit(string json)
{
    // The same as UndoPlotEdit, applying newData.
    EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
    PlotInfo newData = JsonUtility.FromJson<PlotInfo>(payload.newData);

    GameObject existing = FindHelper.Find<LineGenerator>(saveManager.PlotParent, ctrl => ctrl.code == newData.code);
    if (existing != null) Destroy(existing);

    GameObject restored = SaveBuildManager.Instance.InstantiatePlotFromInfo(newData);
    if (restored != null)
    {
        LineGenerator gen = restored.gameObject.GetComponent<LineGenerator>();
        if (gen != null)
        {
            StartCoroutine(FlashAllPoints(restored, gen.Points, 0.5f));
        }
    }
}

    private IEnumerator FlashAllPoints(GameObject plotObj, List<GameObject> points, float duration)
    {
        // The point list is copied, so later changes to the generator's list do not affect this
        // loop. Null entries are skipped both when showing and when hiding.
        var pts = new List<GameObject>(points);

        // Enable all point images
        foreach (var p in pts)
        {
            if (p == null) continue;
            var img = p.GetComponent<UnityEngine.UI.Image>();
            if (img != null) img.enabled = true;
        }

        // Wait while plot is still alive
        float elapsed = 0f;
        // Time is summed from deltaTime each frame. For example, 0.5 seconds at 60 frames per
        // second is about 30 frames.
        while (elapsed < duration)
        {
            // If the plot is destroyed while waiting, the coroutine ends at once and the images
            // are not turned off again.
            if (plotObj == null) yield break;
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Restore
        foreach (var p in pts)
        {
            if (p == null) continue;
            var img = p.GetComponent<UnityEngine.UI.Image>();
            if (img != null) img.enabled = false;
        }
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — LineShape
    // ═══════════════════════════════════════════════════════════════════════

    private void HandleLineShapeUndo(ActionRecord r)
    {
        // Follows the plot pattern: Create and Delete share two methods with LineShapeInfo JSON,
        // and Edit swaps whole snapshots.
        switch (r.actionType)
        {
            case ActionType.Create:  UndoCreateLineShape(r.jsonData);  break;
            case ActionType.Delete:  RedoCreateLineShape(r.jsonData);  break;
            case ActionType.Edit: UndoLineShapeEdit(r.jsonData); break;
        }
    }
    private void HandleLineShapeRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  RedoCreateLineShape(r.jsonData);  break;
            case ActionType.Delete:  UndoCreateLineShape(r.jsonData);  break;
            case ActionType.Edit: RedoLineShapeEdit(r.jsonData); break;
        }
    }

    private void UndoCreateLineShape(string json)
    {
        // The line shape is found by code among LineDrawController components under
        // LineShapeParent.
        LineShapeInfo payload = JsonUtility.FromJson<LineShapeInfo>(json);
        GameObject obj = FindHelper.Find<LineDrawController>(
            saveManager.LineShapeParent,
            ctrl => ctrl.code == payload.code);
        if(obj != null) Destroy(obj);
    }

    private void RedoCreateLineShape(string json)
    {
        LineShapeInfo info = JsonUtility.FromJson<LineShapeInfo>(json);
        // After re-creating the line shape, its points are shown for half a second.
        GameObject obj = SaveBuildManager.Instance.InstantiateLineShapeFromInfo(info);

        if (obj != null)
        {
            LineDrawController draw = obj.GetComponent<LineDrawController>();
            if (draw != null)
            {
                StartCoroutine(FlashAllPoints(obj, draw.Points, 0.5f));
            }
        }
    }

    private void UndoLineShapeEdit(string json)
    {
        // The live line shape is destroyed by the old snapshot's code, so the code must not change
        // between versions.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        LineShapeInfo oldInfo = JsonUtility.FromJson<LineShapeInfo>(payload.oldData);

        // Find the current (edited) line shape by code and destroy it
        GameObject existing = FindHelper.Find<LineDrawController>(
            saveManager.LineShapeParent,
            ctrl => ctrl.code == oldInfo.code);

        if (existing != null)
            Destroy(existing);

        // Restore the old version from its snapshot
        GameObject restored = SaveBuildManager.Instance.InstantiateLineShapeFromInfo(oldInfo);

        if (restored != null)
        {
            LineDrawController draw = restored.GetComponent<LineDrawController>();
            if (draw != null)
            {
                StartCoroutine(FlashAllPoints(restored, draw.Points, 0.5f));
            }
        }
    }

    private void RedoLineShapeEdit(string json)
    {
        // The same as UndoLineShapeEdit, but destroys by the new code and instantiates newData.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        LineShapeInfo newInfo = JsonUtility.FromJson<LineShapeInfo>(payload.newData);

        GameObject existing = FindHelper.Find<LineDrawController>(
            saveManager.LineShapeParent,
            ctrl => ctrl.code == newInfo.code);

        if (existing != null)
            Destroy(existing);

        GameObject restored = SaveBuildManager.Instance.InstantiateLineShapeFromInfo(newInfo);

        if (restored != null)
        {
            LineDrawController draw = restored.GetComponent<LineDrawController>();
            if (draw != null)
            {
                StartCoroutine(FlashAllPoints(restored, draw.Points, 0.5f));
            }
        }
    }
    
    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — Shape
    // ═══════════════════════════════════════════════════════════════════════

    private void HandleShapeUndo(ActionRecord r)
    {
        // Create and Delete share two methods that read ShapeInfo JSON; Edit swaps whole ShapeInfo
        // snapshots.
        switch (r.actionType)
        {
            case ActionType.Create:  UndoCreateShape(r.jsonData);  break;
            case ActionType.Delete:  RedoCreateShape(r.jsonData);  break;
            case ActionType.Edit: UndoShapeEdit(r.jsonData); break;
        }
    }
    private void HandleShapeRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  RedoCreateShape(r.jsonData);  break;
            case ActionType.Delete:  UndoCreateShape(r.jsonData);  break;
            case ActionType.Edit: RedoShapeEdit(r.jsonData); break;
        }
    }

    private void UndoCreateShape(string json)
    {
        ShapeInfo payload = JsonUtility.FromJson<ShapeInfo>(json);
        Transform parent = null;

        // Only the identifiers "square" and "circle" map to a parent; any other value leaves
        // parent null and logs a warning.
        if(payload.shapeIdentifier == "square")
        {
            parent = saveManager.SquareParent;
        }
        else if (payload.shapeIdentifier == "circle")
        {
            parent = saveManager.CircleParent;
        }

        if(parent == null)
        {
            Debug.LogWarning("Parent Null!");
        }

        GameObject obj = FindHelper.Find<ShapeScript>(
            parent,
            ctrl => ctrl.code == payload.code);

        if (obj != null) 
            Destroy(obj);
    }

    private void RedoCreateShape(string json)
    {
        // Re-creation goes through SaveBuildManager, which receives the whole ShapeInfo snapshot.
        ShapeInfo info = JsonUtility.FromJson<ShapeInfo>(json);
        SaveBuildManager.Instance.InstantiateShapeFromInfo(info);
    }

    private void UndoShapeEdit(string json)
    {
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        // The parent is chosen from the old snapshot's identifier, and the live shape is found
        // there by the old code.
        ShapeInfo oldInfo = JsonUtility.FromJson<ShapeInfo>(payload.oldData);

        Transform parent = null;

        if (oldInfo.shapeIdentifier == "square")
        {
            parent = saveManager.SquareParent;
        }
        else if (oldInfo.shapeIdentifier == "circle")
        {
            parent = saveManager.CircleParent;
        }

        if (parent == null)
        {
            Debug.LogWarning("Parent Null!");
        }

        GameObject existing = FindHelper.Find<ShapeScript>(
            parent,
            ctrl => ctrl.code == oldInfo.code);

        if (existing != null)
            Destroy(existing);

        SaveBuildManager.Instance.InstantiateShapeFromInfo(oldInfo);
    }

    private void RedoShapeEdit(string json)
    {
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        // The same as UndoShapeEdit, using the new snapshot's identifier, code and data.
        ShapeInfo newInfo = JsonUtility.FromJson<ShapeInfo>(payload.newData);

        Transform parent = null;

        if (newInfo.shapeIdentifier == "square")
        {
            parent = saveManager.SquareParent;
        }
        else if (newInfo.shapeIdentifier == "circle")
        {
            parent = saveManager.CircleParent;
        }

        if (parent == null)
        {
            Debug.LogWarning("Parent Null!");
        }

        GameObject existing = FindHelper.Find<ShapeScript>(
            parent,
            ctrl => ctrl.code == newInfo.code);

        if (existing != null)
            Destroy(existing);

        SaveBuildManager.Instance.InstantiateShapeFromInfo(newInfo);
    }
    
    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — TextBox
    // ═══════════════════════════════════════════════════════════════════════

    private void HandleTextBoxUndo(ActionRecord r)
    {
        switch (r.actionType)
        {
            // Create and Delete use TextBoxInfo JSON, Edit uses an EditPayload, and Reference uses
            // a TextPayload that changes only the text.
            case ActionType.Create:
                UndoCreateTextBox(r.jsonData); 
                break;
                
            case ActionType.Delete:  
                RedoCreateTextBox(r.jsonData);  
                break;
            
            case ActionType.Edit: 
                UndoTextBoxEdit(r.jsonData); 
                break;
            
            case ActionType.Reference: 
                UndoTextBoxReference(r.jsonData); 
                break;
        }
    }
    private void HandleTextBoxRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  
                RedoCreateTextBox(r.jsonData);  
                break;
            
            case ActionType.Delete:  
                UndoCreateTextBox(r.jsonData);  
                break;
            
            case ActionType.Edit: 
                RedoTextBoxEdit(r.jsonData); 
                break;
            
            case ActionType.Reference: 
                RedoTextBoxReference(r.jsonData); 
                break;
        }
    }

    private void UndoCreateTextBox(string json)
    {
        // The box is found by code among TextBoxScript components under TextBoxParent. The text
        // editor is closed whether or not a box was found.
        TextBoxInfo payload = JsonUtility.FromJson<TextBoxInfo>(json);
        GameObject obj = FindHelper.Find<TextBoxScript>(
            saveManager.TextBoxParent,
            ctrl => ctrl.code == payload.code);

        textEditor?.CloseEditor();
        if (obj != null) Destroy(obj);
    }

    private void RedoCreateTextBox(string json)
    {
        // The editor is closed after instantiation, so the restored box is not left open for
        // editing.
        TextBoxInfo info = JsonUtility.FromJson<TextBoxInfo>(json);
        SaveBuildManager.Instance.InstantiateTextBoxFromInfo(info);
        textEditor?.CloseEditor();
    }

    private void UndoTextBoxReference(string json)
    {
        // The text is changed in place, without re-creating the box. previousText is set to the
        // same value, so the box's stored previous text matches what is shown.
        TextPayload payload = JsonUtility.FromJson<TextPayload>(json);
        GameObject obj = FindHelper.Find<TextBoxScript>(
            saveManager.TextBoxParent,
            ctrl => ctrl.code == payload.objectCode);

        if (obj != null)
        {
            TextBoxScript tb = obj.GetComponent<TextBoxScript>();
            if (tb != null)
            {
                tb.TextBoxField.text  = payload.prevText;
                tb.previousText       = payload.prevText;
                // The box size is recomputed after the text change.
                tb.UpdateSize();
            }
        }
    }

    private void RedoTextBoxReference(string json)
    {
        // The same as UndoTextBoxReference, applying newText.
        TextPayload payload = JsonUtility.FromJson<TextPayload>(json);
        GameObject obj = FindHelper.Find<TextBoxScript>(
            saveManager.TextBoxParent,
            ctrl => ctrl.code == payload.objectCode);

        if (obj != null)
        {
            TextBoxScript tb = obj.GetComponent<TextBoxScript>();
            if (tb != null)
            {
                tb.TextBoxField.text = payload.newText;
                tb.previousText      = payload.newText;
                tb.UpdateSize();
            }
        }
    }

    private void UndoTextBoxEdit(string json)
    {
        // The live box is destroyed by the old snapshot's code and the old version instantiated.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);

        TextBoxInfo oldInfo = JsonUtility.FromJson<TextBoxInfo>(payload.oldData);

        GameObject existing = FindHelper.Find<TextBoxScript>(
            saveManager.TextBoxParent,
            ctrl => ctrl.code == oldInfo.code);
        if (existing != null)
            Destroy(existing);

        GameObject restored = SaveBuildManager.Instance.InstantiateTextBoxFromInfo(oldInfo);

        if(restored != null)
        {
            TextBoxScript tbs = restored.GetComponent<TextBoxScript>();
            if(restored == null) { return; }
            if(textEditor == null) { return; }
            if (textEditor != null){

                // The restored box's input field and its RectTransform are handed to the text
                // editor.
                textEditor.SendInputField(tbs.TextBoxField, tbs.TextBoxField.gameObject.GetComponent<RectTransform>());
            }
        }
        
    }

    private void RedoTextBoxEdit(string json)
    {
        // The same as UndoTextBoxEdit, instantiating newData.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);

        TextBoxInfo newInfo = JsonUtility.FromJson<TextBoxInfo>(payload.newData);

        GameObject existing = FindHelper.Find<TextBoxScript>(
            saveManager.TextBoxParent,
            ctrl => ctrl.code == newInfo.code);
        if (existing != null)
            Destroy(existing);

        GameObject restored = SaveBuildManager.Instance.InstantiateTextBoxFromInfo(newInfo);

        if (restored != null)
        {
            TextBoxScript tbs = restored.GetComponent<TextBoxScript>();
            if (restored == null) { return; }
            if (textEditor == null) { return; }
            if (textEditor != null)
            {

                textEditor.SendInputField(tbs.TextBoxField, tbs.TextBoxField.gameObject.GetComponent<RectTransform>());
            }
        }
    }
    
    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — Asset
    // ═══════════════════════════════════════════════════════════════════════

    private void HandleAssetUndo(ActionRecord r)
    {
        // Create and Delete share two methods that read AssetInfo; Edit swaps whole AssetInfo
        // snapshots.
        switch (r.actionType)
        {
            case ActionType.Create:  UndoCreateAsset(r.jsonData);  break;
            case ActionType.Delete:  RedoCreateAsset(r.jsonData);  break;
            case ActionType.Edit: UndoAssetEdit(r.jsonData); break;
        }
    }
    private void HandleAssetRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  RedoCreateAsset(r.jsonData);  break;
            case ActionType.Delete:  UndoCreateAsset(r.jsonData);  break;
            case ActionType.Edit: RedoAssetEdit(r.jsonData); break;
        }
    }

    private void UndoCreateAsset(string json)
    {
        // Assets are found by code among ShapeScript components under FoliageParent.
        AssetInfo payload = JsonUtility.FromJson<AssetInfo>(json);
        GameObject obj = FindHelper.Find<ShapeScript>(
            saveManager.FoliageParent,
            ctrl => ctrl.code == payload.code);

        if (obj != null) Destroy(obj);
    }

    private void RedoCreateAsset(string json)
    {
        AssetInfo info = JsonUtility.FromJson<AssetInfo>(json);
        SaveBuildManager.Instance.InstantiateAssetFromInfo(info);
    }
    
    private void UndoAssetEdit(string json)
    {
        // The live asset is found by the old snapshot's code, so the code must stay the same
        // across the edit.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        AssetInfo oldInfo = JsonUtility.FromJson<AssetInfo>(payload.oldData);

        GameObject existing = FindHelper.Find<ShapeScript>(
            saveManager.FoliageParent,
            ctrl => ctrl.code == oldInfo.code);

        if (existing != null)
            Destroy(existing);

        SaveBuildManager.Instance.InstantiateAssetFromInfo(oldInfo);
    }
    
    private void RedoAssetEdit(string json)
    {
        // The same as UndoAssetEdit, instantiating newData.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        AssetInfo newInfo = JsonUtility.FromJson<AssetInfo>(payload.newData);

        GameObject existing = FindHelper.Find<ShapeScript>(
            saveManager.FoliageParent,
            ctrl => ctrl.code == newInfo.code);

        if (existing != null)
            Destroy(existing);

        SaveBuildManager.Instance.InstantiateAssetFromInfo(newInfo);
    }
    
    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — Road
    // ═══════════════════════════════════════════════════════════════════════
    private void HandleRoadUndo(ActionRecord r)
    {
        // Roads are stored as AssetInfo and re-created through InstantiateAssetFromInfo, the same
        // path as assets, but are found under RoadParent.
        switch (r.actionType)
        {
            case ActionType.Create:  UndoCreateRoad(r.jsonData);  break;
            case ActionType.Delete:  RedoCreateRoad(r.jsonData);  break;
            case ActionType.Edit: UndoRoadEdit(r.jsonData); break;
        }
    }
    private void HandleRoadRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  RedoCreateRoad(r.jsonData);  break;
            case ActionType.Delete:  UndoCreateRoad(r.jsonData);  break;
            case ActionType.Edit: RedoRoadEdit(r.jsonData); break;
        }
    }

    private void UndoCreateRoad(string json)
    {
        // The road is found by code among RoadScript components under RoadParent.
        AssetInfo info = JsonUtility.FromJson<AssetInfo>(json);
        GameObject obj = FindHelper.Find<RoadScript>(
            saveManager.RoadParent,
            ctrl => ctrl.code == info.code);

        if (obj != null) Destroy(obj.gameObject);
    }

    private void RedoCreateRoad(string json)
    {
        AssetInfo info = JsonUtility.FromJson<AssetInfo>(json);
        SaveBuildManager.Instance.InstantiateAssetFromInfo(info);
    }

    private void UndoRoadEdit(string json)
    {
        // The live road is removed by the code in newData, then the old snapshot is instantiated.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        AssetInfo oldInfo = JsonUtility.FromJson<AssetInfo>(payload.oldData);

        UndoCreateRoad(payload.newData);
        
        SaveBuildManager.Instance.InstantiateAssetFromInfo(oldInfo);
    }
    
    private void RedoRoadEdit(string json)
    {
        // This mirrors UndoRoadEdit: the road is removed by the code in oldData, then the new
        // version is instantiated.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        AssetInfo newInfo = JsonUtility.FromJson<AssetInfo>(payload.newData);

        UndoCreateRoad(payload.oldData);

        SaveBuildManager.Instance.InstantiateAssetFromInfo(newInfo);
    }
    
    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — DefectScript
    // ═══════════════════════════════════════════════════════════════════════
    private void HandleLineLabelUndo(ActionRecord r)
    {
        // Line labels are DefectInfo records. Create and Delete share two methods, and Edit swaps
        // whole DefectInfo snapshots.
        switch (r.actionType)
        {
            case ActionType.Create:  UndoLineLabel(r.jsonData);  break;
            case ActionType.Delete:  RedoLineLabel(r.jsonData);  break;
            case ActionType.Edit: UndoLineLabelEdit(r.jsonData); break;
        }
    }
    private void HandleLineLabelRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  RedoLineLabel(r.jsonData);  break;
            case ActionType.Delete:  UndoLineLabel(r.jsonData);  break;
            case ActionType.Edit: RedoLineLabelEdit(r.jsonData); break;
        }
    }

    private void UndoLineLabel(string json)
    {
        // Two codes are used: labelCode finds the defect under DefectParent, and lineCode finds
        // the line that lists it.
        DefectInfo info = JsonUtility.FromJson<DefectInfo>(json);
        if (info == null) return;

        GameObject obj = FindHelper.Find<DefectScript>(
            saveManager.DefectParent,
            ctrl => ctrl.code == info.labelCode);

        if (obj == null) return;

        DefectScript defect = obj.GetComponent<DefectScript>();
        if (defect == null) return;

        // Remove it from its parent line if it exists
        GameObject lineObj = FindHelper.Find<lineController>(
            saveManager.LineParent,
            ctrl => ctrl.code == info.lineCode);

        if (lineObj != null)
        {
            lineController lc = lineObj.GetComponent<lineController>();
            if (lc != null && lc.defects != null)
            {
                lc.defects.Remove(defect);
            }
        }

        // Delete the runtime defect object
        Destroy(defect.gameObject);
    }

    private void RedoLineLabel(string json)
    {
        DefectInfo info = JsonUtility.FromJson<DefectInfo>(json);
        SaveBuildManager.Instance.InstantiateDefectFromInfo(info);
    }

    private void UndoLineLabelEdit(string json)
    {
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        // Removal reads the code from newData, so the live edited label is the one destroyed
        // before the old snapshot is instantiated.
        DefectInfo oldInfo = JsonUtility.FromJson<DefectInfo>(payload.oldData);

        // Remove current edited version
        UndoLineLabel(payload.newData);

        // Restore old version
        SaveBuildManager.Instance.InstantiateDefectFromInfo(oldInfo);
    }

    private void RedoLineLabelEdit(string json)
    {
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        // The same as UndoLineLabelEdit, removing by oldData and instantiating newData.
        DefectInfo newInfo = JsonUtility.FromJson<DefectInfo>(payload.newData);

        // Remove old version
        UndoLineLabel(payload.oldData);

        // Restore edited version
        SaveBuildManager.Instance.InstantiateDefectFromInfo(newInfo);
    }
    
    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 1 HANDLERS continued — DimensionScript
    // ═══════════════════════════════════════════════════════════════════════
    private void HandleDimensionUndo(ActionRecord r)
    {
        // Create and Delete share two methods that read DimensionInfo; Edit swaps whole snapshots.
        switch (r.actionType)
        {
            case ActionType.Create:  UndoDimension(r.jsonData);  break;
            case ActionType.Delete:  RedoDimension(r.jsonData);  break;
            case ActionType.Edit:    UndoDimensionEdit(r.jsonData); break;
        }
    }

    private void HandleDimensionRedo(ActionRecord r)
    {
        switch (r.actionType)
        {
            case ActionType.Create:  RedoDimension(r.jsonData);  break;
            case ActionType.Delete:  UndoDimension(r.jsonData);  break;
            case ActionType.Edit:    RedoDimensionEdit(r.jsonData); break;
        }
    }

    private void UndoDimension(string json)
    {
        // The dimension is found by code under DimensionParent. A null snapshot or no match
        // changes nothing.
        DimensionInfo info = JsonUtility.FromJson<DimensionInfo>(json);
        if (info == null) return;

        GameObject obj = FindHelper.Find<DimensionScript>(
            saveManager.DimensionParent,
            ctrl => ctrl.code == info.code);

        if (obj == null) return;

        DimensionScript dim = obj.GetComponent<DimensionScript>();
        if (dim == null) return;

        Destroy(dim.gameObject);
    }

    private void RedoDimension(string json)
    {
        DimensionInfo info = JsonUtility.FromJson<DimensionInfo>(json);
        SaveBuildManager.Instance.InstantiateDimensionFromInfo(info);
    }

    private void UndoDimensionEdit(string json)
    {
        // The live dimension is removed by the code in newData, and then the old snapshot is
        // instantiated.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        DimensionInfo oldInfo = JsonUtility.FromJson<DimensionInfo>(payload.oldData);

        UndoDimension(payload.newData);
        SaveBuildManager.Instance.InstantiateDimensionFromInfo(oldInfo);
    }

    private void RedoDimensionEdit(string json)
    {
        // The same as UndoDimensionEdit, removing by oldData and instantiating newData.
        EditPayload payload = JsonUtility.FromJson<EditPayload>(json);
        DimensionInfo newInfo = JsonUtility.FromJson<DimensionInfo>(payload.newData);

        UndoDimension(payload.oldData);
        SaveBuildManager.Instance.InstantiateDimensionFromInfo(newInfo);
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  PATTERN 3 HANDLERS  (Move / Rotate / Text)
    // ═══════════════════════════════════════════════════════════════════════

    // ── Chamber Move ──────────────────────────────────────────────────────

    private void UndoChamberMove(string json)
    {
        // An empty payload is logged and ignored, without failing the undo.
        if (string.IsNullOrWhiteSpace(json))
        {
            Debug.LogWarning("[Undo][Move] Empty move payload. Skipping.");
            return;
        }

        // New multi-move format
        if (json.Contains("\"objectCodes\""))
        {
            MultiMovePayload payload = JsonUtility.FromJson<MultiMovePayload>(json);

            if (payload == null || payload.objectCodes == null || payload.prevPositions == null)
            {
                Debug.LogWarning("[Undo][Move] Invalid multi-move payload. Skipping.");
                return;
            }

            // For example, with codes [A, B, C] and only two previous positions, A and B are
            // restored and C is left where it is.
            int count = Mathf.Min(payload.objectCodes.Count, payload.prevPositions.Count);

            for (int i = 0; i < count; i++)
            {
                string code = payload.objectCodes[i];

                if (string.IsNullOrWhiteSpace(code))
                {
                    Debug.LogWarning("[Undo][Move] Skipped empty chamber code in multi-move payload.");
                    continue;
                }

                ChamberProperties cp = FindChamberByCode(code);
                if (cp == null)
                {
                    Debug.LogWarning($"[Undo][Move] Chamber '{code}' not found.");
                    continue;
                }

                // After each chamber moves, every line attached to it has its overlays rebuilt.
                cp.transform.localPosition = payload.prevPositions[i];
                RebuildMoveOverlays(cp);
            }

            return;
        }

        // Legacy single-chamber move format
        MovePayload singlePayload = JsonUtility.FromJson<MovePayload>(json);

        // A single payload without a code is logged together with its JSON and ignored.
        if (singlePayload == null || string.IsNullOrWhiteSpace(singlePayload.objectCode))
        {
            Debug.LogWarning($"[Undo][Move] Invalid legacy move payload. Json: {json}");
            return;
        }

        ChamberProperties singleCp = FindChamberByCode(singlePayload.objectCode);
        if (singleCp == null)
        {
            Debug.LogWarning($"[Undo][Move] Chamber '{singlePayload.objectCode}' not found.");
            return;
        }

        Transform t = ResolveMoveTransform(singleCp);
        if (t == null) return;

        t.localPosition = singlePayload.prevPosition;
        RebuildMoveOverlays(singleCp);
    }

    private void RedoChamberMove(string json)
    {
        // This mirrors UndoChamberMove, applying newPositions or newPosition.
        if (string.IsNullOrWhiteSpace(json))
        {
            Debug.LogWarning("[Redo][Move] Empty move payload. Skipping.");
            return;
        }

        // New multi-move format
        if (json.Contains("\"objectCodes\""))
        {
            MultiMovePayload payload = JsonUtility.FromJson<MultiMovePayload>(json);

            if (payload == null || payload.objectCodes == null || payload.newPositions == null)
            {
                Debug.LogWarning("[Redo][Move] Invalid multi-move payload. Skipping.");
                return;
            }

            int count = Mathf.Min(payload.objectCodes.Count, payload.newPositions.Count);

            for (int i = 0; i < count; i++)
            {
                string code = payload.objectCodes[i];

                if (string.IsNullOrWhiteSpace(code))
                {
                    Debug.LogWarning("[Redo][Move] Skipped empty chamber code in multi-move payload.");
                    continue;
                }

                ChamberProperties cp = FindChamberByCode(code);
                if (cp == null)
                {
                    Debug.LogWarning($"[Redo][Move] Chamber '{code}' not found.");
                    continue;
                }

                cp.transform.localPosition = payload.newPositions[i];
                RebuildMoveOverlays(cp);
            }

            return;
        }

        // Legacy single-chamber move format
        MovePayload singlePayload = JsonUtility.FromJson<MovePayload>(json);

        if (singlePayload == null || string.IsNullOrWhiteSpace(singlePayload.objectCode))
        {
            Debug.LogWarning($"[Redo][Move] Invalid legacy move payload. Json: {json}");
            return;
        }

        ChamberProperties singleCp = FindChamberByCode(singlePayload.objectCode);
        if (singleCp == null)
        {
            Debug.LogWarning($"[Redo][Move] Chamber '{singlePayload.objectCode}' not found.");
            return;
        }

        Transform t = ResolveMoveTransform(singleCp);
        if (t == null) return;

        t.localPosition = singlePayload.newPosition;
        RebuildMoveOverlays(singleCp);
    }
    
    private void RebuildMoveOverlays(ChamberProperties chamber)
    {
        // Rebuilds the overlays of every non-null line in the chamber's LineControllers, not only
        // its main line.
        if (chamber == null || chamber.LineControllers == null)
            return;

        foreach (lineController lc in chamber.LineControllers)
        {
            if (lc == null)
                continue;

            lc.RebuildOverlays();
        }
    }

    private Transform ResolveMoveTransform(ChamberProperties chamber)
    {
        if (chamber == null)
            return null;

        // Chambers inside an Aco object are moved through the Aco transform, so the whole group
        // moves together.
        AcoScript aco = chamber.GetComponentInParent<AcoScript>();
        if (aco != null)
            return aco.transform;

        return chamber.transform;
    }

    // ── Chamber Reference (SocketScript) ──────────────────────────────────

    private void UndoChamberRefMove(string json)
    {
        // Only the chamber's ReferenceText object moves. A missing chamber or missing text is
        // logged and nothing changes.
        MovePayload payload = JsonUtility.FromJson<MovePayload>(json);
        ChamberProperties cp = FindChamberByCode(payload.objectCode);
        if (cp != null && cp.ReferenceText != null)
            cp.ReferenceText.transform.localPosition = payload.prevPosition;
        else
            Debug.LogWarning($"[Undo][ChamberRef] Missing chamber or ReferenceText for '{payload.objectCode}'");
    }

    private void RedoChamberRefMove(string json)
    {
        // The same as UndoChamberRefMove, applying newPosition.
        MovePayload payload = JsonUtility.FromJson<MovePayload>(json);
        ChamberProperties cp = FindChamberByCode(payload.objectCode);
        if (cp != null && cp.ReferenceText != null)
            cp.ReferenceText.transform.localPosition = payload.newPosition;
        else
            Debug.LogWarning($"[Redo][ChamberRef] Missing chamber or ReferenceText for '{payload.objectCode}'");
    }

    // ── Line Reference (OverLineScript) ───────────────────────────────────

    private void UndoLineRefMove(string jsonData)
    {
        // Only the first active OverlayLine under the line is checked. If its BindedRef is not
        // named referenceName, nothing moves and no warning is logged.
        MovePayload payload = JsonUtility.FromJson<MovePayload>(jsonData);
        lineController lc = FindLineByCode(payload.objectCode);

        if (lc != null)
        {
            GameObject refObj = null;

            OverlayLine overlayLine = lc.GetComponentInChildren<OverlayLine>();
            if (overlayLine != null &&
                overlayLine.BindedRef != null &&
                overlayLine.BindedRef.name == payload.referenceName)
            {
                refObj = overlayLine.BindedRef;
            }

            if (refObj != null)
            {
                // The position is applied to the ReferenceBox of the ReferenceScript on the bound
                // reference object.
                ReferenceScript refScript = refObj.GetComponent<ReferenceScript>();
                if (refScript != null)
                    refScript.ReferenceBox.transform.localPosition = payload.prevPosition;
                else
                    Debug.LogWarning("Unable to find Reference Script!");
            }
        }
        else
        {
            Debug.LogWarning($"[Undo][LineRef] Line '{payload.objectCode}' not found.");
        }
    }
    
    private void RedoLineRefMove(string jsonData)
    {
        // The same as UndoLineRefMove, applying newPosition.
        MovePayload payload = JsonUtility.FromJson<MovePayload>(jsonData);
        lineController lc = FindLineByCode(payload.objectCode);

        if (lc != null)
        {
            GameObject refObj = null;

            OverlayLine overlayLine = lc.GetComponentInChildren<OverlayLine>();
            if (overlayLine != null &&
                overlayLine.BindedRef != null &&
                overlayLine.BindedRef.name == payload.referenceName)
            {
                refObj = overlayLine.BindedRef;
            }

            if (refObj != null)
            {
                ReferenceScript refScript = refObj.GetComponent<ReferenceScript>();
                if (refScript != null)
                    refScript.ReferenceBox.transform.localPosition = payload.newPosition;
                else
                    Debug.LogWarning("Unable to find Reference Script!");
            }
        }
        else
        {
            Debug.LogWarning($"[Redo][LineRef] Line '{payload.objectCode}' not found.");
        }
    }

    // ── Chamber Rotate ────────────────────────────────────────────────────

    private void UndoRotateChamber(string json)
    {
        // The rotation goes through SetRotationPreserveReference, and only the chamber's main line
        // has its overlays rebuilt; other attached lines are not rebuilt here.
        RotatePayload payload = JsonUtility.FromJson<RotatePayload>(json);
        ChamberProperties cp = FindChamberByCode(payload.objectCode);

        if (cp != null)
        {
            cp.SetRotationPreserveReference(payload.prevRotation);
            cp.line?.RebuildOverlays();
        }
        else
        {
            Debug.LogWarning($"[Undo][Rotate] Chamber '{payload.objectCode}' not found.");
        }
    }

    private void RedoRotateChamber(string json)
    {
        // The same as UndoRotateChamber, applying newRotation.
        RotatePayload payload = JsonUtility.FromJson<RotatePayload>(json);
        ChamberProperties cp = FindChamberByCode(payload.objectCode);

        if (cp != null)
        {
            cp.SetRotationPreserveReference(payload.newRotation);
            cp.line?.RebuildOverlays();
        }
        else
        {
            Debug.LogWarning($"[Redo][Rotate] Chamber '{payload.objectCode}' not found.");
        }
    }

    // ── Chamber Text Reference (Reference / IL fields) ────────────────

    private void UndoChamberReference(string json)
    {
        // fieldType "Reference" or "IL" selects the input field, and its stored previous value is
        // set to the same text. Any other value, or a null field, is logged and no text changes.
        TextPayload payload = JsonUtility.FromJson<TextPayload>(json);
        ChamberProperties cp = FindChamberByCode(payload.objectCode);

        if (cp != null)
        {
            if (payload.fieldType == "Reference" && cp.ReferenceInputField != null)
            {
                cp.ReferenceInputField.text = payload.prevText;
                cp.textProperties.previousRef= payload.prevText;

                // The placeholder is hidden and ReferenceText shown only when the restored text is
                // not empty. previousRef is always updated.
                if (payload.prevText != string.Empty)
                {
                    cp.ReferenceInputField.placeholder.gameObject.SetActive(false);
                    cp.ReferenceText.SetActive(true);
                }
            }
            else if (payload.fieldType == "IL" && cp.ILInputField != null) 
            {
                cp.ILInputField.text = payload.prevText;
                cp.textProperties.previousIL = payload.prevText;

                if (payload.prevText != string.Empty)
                {
                    cp.ILInputField.placeholder.gameObject.SetActive(false);
                    cp.ReferenceText.SetActive(true);
                }
            }
            else
            {
                Debug.LogWarning($"[Undo][Reference] Unknown fieldType '{payload.fieldType}' or field is null.");
            }

            // The chamber's Borders object, if set, is hidden after either branch.
            cp.Borders?.SetActive(false);
        }
        else
        {
            Debug.LogWarning($"[Undo][Reference] Chamber '{payload.objectCode}' not found.");
        }
    }

    private void RedoChamberReference(string json)
    {
        // This mirrors UndoChamberReference, writing newText into the selected field and its
        // stored previous value.
        TextPayload payload = JsonUtility.FromJson<TextPayload>(json);
        ChamberProperties cp = FindChamberByCode(payload.objectCode);

        if (cp != null)
        {
            if (payload.fieldType == "Reference" && cp.ReferenceInputField != null)
            {
                cp.ReferenceInputField.text = payload.newText;
                cp.textProperties.previousRef = payload.newText;

                // This branch checks prevText, not newText, to decide when the placeholder
                // changes. The previous value is always updated.
                if (payload.prevText == string.Empty)
                {
                    cp.ReferenceInputField.placeholder.gameObject.SetActive(false);
                    cp.ReferenceText.SetActive(true);
                }
            }
            else if (payload.fieldType == "IL" && cp.ILInputField != null)
            {
                cp.ILInputField.text = payload.newText;
                cp.textProperties.previousIL = payload.newText;

                if (payload.prevText == string.Empty)
                {
                    cp.ILInputField.placeholder.gameObject.SetActive(false);
                    cp.ReferenceText.SetActive(true);
                }
            }
            else
            {
                Debug.LogWarning($"[Redo][Reference] Unknown fieldType '{payload.fieldType}' or field is null.");
            }

            cp.Borders?.SetActive(false);
        }
        else
        {
            Debug.LogWarning($"[Redo][Reference] Chamber '{payload.objectCode}' not found.");
        }
    }

    // ── Line Reference Size / Material ───────
    // Helpers

    private void UndoLineReference(string jsonData)
    {
        // The work is done in a coroutine, so the lookup can wait for the scene to update.
        StartCoroutine(UndoLineReference_Coroutine(jsonData));
    }

    private IEnumerator UndoLineReference_Coroutine(string jsonData)
    {
        lineReferencePayload payload = JsonUtility.FromJson<lineReferencePayload>(jsonData);

        ReferenceScript refScript = null;
        int attempt = 0;

        // Give the scene a couple frames to settle after undo
        while (attempt < 3 && refScript == null)
        {
            yield return null;
            refScript = FindReferenceScript(payload.objectCode, payload.referenceName);
            attempt++;
        }

        if (refScript == null)
        {
            Debug.LogWarning($"[Undo][Reference] Unable to find Reference '{payload.referenceName}' after retries.");
            yield break;
        }

        // The three values are set before UpdateReferences, and the script's prev fields are then
        // set to the same values, so the next edit starts from the restored state.
        refScript.Size = payload.prevSize;
        refScript.Material = payload.prevMaterial;
        refScript.Length = payload.prevLength;

        refScript.UpdateReferences(false);

        refScript.prevSize = payload.prevSize;
        refScript.prevMaterial = payload.prevMaterial;
        refScript.prevLength = payload.prevLength;

        // The line properties panel, if one exists, is closed after the values are restored.
        LinePropertiesManager lpm = UnityEngine.Object.FindFirstObjectByType<LinePropertiesManager>();
        lpm?.CloseLineProperties();
    }
    
    private void RedoLineReference(string jsonData)
    {
        // The same flow as UndoLineReference, applying the new values.
        StartCoroutine(RedoLineReference_Coroutine(jsonData));
    }

    private IEnumerator RedoLineReference_Coroutine(string jsonData)
    {
        lineReferencePayload payload = JsonUtility.FromJson<lineReferencePayload>(jsonData);

        ReferenceScript refScript = null;
        int attempt = 0;

        while (attempt < 3 && refScript == null)
        {
            yield return null;
            refScript = FindReferenceScript(payload.objectCode, payload.referenceName);
            attempt++;
        }

        if (refScript == null)
        {
            Debug.LogWarning($"[Redo][Reference] Unable to find Reference '{payload.referenceName}' after retries.");
            yield break;
        }

        refScript.Size = payload.newSize;
        refScript.Material = payload.newMaterial;
        refScript.Length = payload.newLength;

        refScript.UpdateReferences(false);

        refScript.prevSize = payload.newSize;
        refScript.prevMaterial = payload.newMaterial;
        refScript.prevLength = payload.newLength;

        LinePropertiesManager lpm = UnityEngine.Object.FindFirstObjectByType<LinePropertiesManager>();
        lpm?.CloseLineProperties();
    }
    
    private ReferenceScript FindReferenceScript(string lineCode, string referenceName)
    {
        lineController lc = FindLineByCode(lineCode);
        if (lc == null) 
            return null;

        // Inactive overlays are searched too. Each overlay contributes only its first
        // ReferenceScript, which must have a GameObject named referenceName.
        OverlayLine[] allOverlays = lc.GetComponentsInChildren<OverlayLine>(true);
        foreach (OverlayLine overlay in allOverlays)
        {
            ReferenceScript refScript = overlay.GetComponentInChildren<ReferenceScript>(true);
            if (refScript != null && refScript.gameObject.name == referenceName)
                return refScript;
        }
        return null;
    }

    // ── Line Reference Style ─────

    private void UndoLineRefStyle(string jsonData)
    {
        // The reference is found through the first active overlay's BindedRef and matched by name.
        // Unlike FindReferenceScript, overlays after the first are not searched.
        TextStylePayload payload = JsonUtility.FromJson<TextStylePayload>(jsonData);

        lineController lc = FindLineByCode(payload.objectCode);
        if (lc == null)
        {
            Debug.LogWarning($"[Undo][LineRef][Style] Line '{payload.objectCode}' not found.");
            return;
        }

        OverlayLine overlayLine = lc.GetComponentInChildren<OverlayLine>();
        GameObject refObj = overlayLine != null ? overlayLine.BindedRef : null;

        if (refObj != null && refObj.name != payload.referenceName)
            refObj = null;

        if (refObj == null)
        {
            Debug.LogWarning($"[Undo][LineRef][Style] Reference segment '{payload.referenceName}' not found.");
            return;
        }

        ReferenceScript refScript = refObj.GetComponent<ReferenceScript>();
        if (refScript == null)
        {
            Debug.LogWarning("Unable to find ReferenceScript on segment!");
            return;
        }

        // The text component and the highlight Image both come from the reference's PipeReference
        // input field.
        TMP_Text text = refScript.PipeReference.textComponent;
        Image highlight = refScript.PipeReference.GetComponent<Image>();

        // Apply snapshot
        text.fontStyle = payload.prevFontStyles;
        text.fontSize = payload.prevFontSize;
        text.color = payload.prevFontColor;

        highlight.enabled = payload.prevHighlightEnabled;
        highlight.color = payload.prevHighlightColor;

        // Keep script state in sync
        refScript.prevFontStyles = payload.prevFontStyles;
        refScript.prevFontSize = payload.prevFontSize;
        refScript.prevFontColor = payload.prevFontColor;
        refScript.prevHighlightActive = payload.prevHighlightEnabled;
        refScript.prevHighlightColor = payload.prevHighlightColor;

        // The rect is resized after the font style and size have been applied.
        refScript.ResizeRectTransform();
    }
    
    private void RedoLineRefStyle(string jsonData)
    {
        // The same as UndoLineRefStyle, applying the new style values.
        TextStylePayload payload = JsonUtility.FromJson<TextStylePayload>(jsonData);

        lineController lc = FindLineByCode(payload.objectCode);
        if (lc == null)
        {
            Debug.LogWarning($"[Redo][LineRef][Style] Line '{payload.objectCode}' not found.");
            return;
        }

        OverlayLine overlayLine = lc.GetComponentInChildren<OverlayLine>();
        GameObject refObj = overlayLine != null ? overlayLine.BindedRef : null;

        if (refObj != null && refObj.name != payload.referenceName)
            refObj = null;

        if (refObj == null)
        {
            Debug.LogWarning($"[Redo][LineRef][Style] Reference segment '{payload.referenceName}' not found.");
            return;
        }

        ReferenceScript refScript = refObj.GetComponent<ReferenceScript>();
        if (refScript == null)
        {
            Debug.LogWarning("Unable to find ReferenceScript on segment!");
            return;
        }

        TMP_Text text = refScript.PipeReference.textComponent;
        Image highlight = refScript.PipeReference.GetComponent<Image>();

        text.fontStyle = payload.newFontStyles;
        text.fontSize = payload.newFontSize;
        text.color = payload.newFontColor;

        highlight.enabled = payload.newHighlightEnabled;
        highlight.color = payload.newHighlightColor;

        refScript.prevFontStyles = payload.newFontStyles;
        refScript.prevFontSize = payload.newFontSize;
        refScript.prevFontColor = payload.newFontColor;
        refScript.prevHighlightActive = payload.newHighlightEnabled;
        refScript.prevHighlightColor = payload.newHighlightColor;

        refScript.ResizeRectTransform();
    }

    // ── Chamber Reference Style ───

    private void UndoChamberRefStyle(string jsonData)
    {
        TextStylePayload payload = JsonUtility.FromJson<TextStylePayload>(jsonData);

        ChamberProperties cp = FindChamberByCode(payload.objectCode);
        if (cp == null)
        {
            Debug.LogWarning($"[Undo][Chamber][Style] Chamber '{payload.objectCode}' not found.");
            return;
        }

        // Any fieldType other than "Reference", including unknown values, selects the IL field.
        TMP_InputField field = payload.fieldType == "Reference"
            ? cp.ReferenceInputField
            : cp.ILInputField;

        if (field == null)
        {
            Debug.LogWarning($"[Undo][Chamber][Style] Field '{payload.fieldType}' on '{payload.objectCode}' is null.");
            return;
        }

        TMP_Text text = field.textComponent;
        // The highlight Image is the chamber's shared Selected object, used by both fields; only
        // its color is restored, and the highlight enabled flag is not applied.
        Image highlight = cp.textProperties.Selected.GetComponent<Image>();

        text.fontStyle = payload.prevFontStyles;
        text.fontSize = payload.prevFontSize;
        text.color = payload.prevFontColor;

        highlight.color = payload.prevHighlightColor;

        // The PropertiesScript is looked up two levels above the field. Its prev fields for the
        // chosen field type and its shared highlight color are set before the rect is resized.
        PropertiesScript props = field.transform.parent.parent.GetComponent<PropertiesScript>();
        if (props != null)
        {
            if (payload.fieldType == "Reference")
            {
                props.prevRefFontStyles = payload.prevFontStyles;
                props.prevRefFontSize = payload.prevFontSize;
                props.prevRefFontColor = payload.prevFontColor;
            }
            else
            {
                props.prevILFontStyles = payload.prevFontStyles;
                props.prevILFontSize = payload.prevFontSize;
                props.prevILFontColor = payload.prevFontColor;
            }

            props.prevHighlightColor = payload.prevHighlightColor;
            props.ResizeRectTransform(false);
        }
    }
    
    private void RedoChamberRefStyle(string jsonData)
    {
        // This mirrors UndoChamberRefStyle, applying the new style values.
        TextStylePayload payload = JsonUtility.FromJson<TextStylePayload>(jsonData);

        ChamberProperties cp = FindChamberByCode(payload.objectCode);
        if (cp == null)
        {
            Debug.LogWarning($"[Redo][Chamber][Style] Chamber '{payload.objectCode}' not found.");
            return;
        }

        TMP_InputField field = payload.fieldType == "Reference"
            ? cp.ReferenceInputField
            : cp.ILInputField;

        if (field == null)
        {
            Debug.LogWarning($"[Redo][Chamber][Style] Field '{payload.fieldType}' on '{payload.objectCode}' is null.");
            return;
        }

        TMP_Text text = field.textComponent;
        Image highlight = cp.textProperties.Selected.GetComponent<Image>();

        text.fontStyle = payload.newFontStyles;
        text.fontSize = payload.newFontSize;
        text.color = payload.newFontColor;

        highlight.color = payload.newHighlightColor;

        PropertiesScript props = field.transform.parent.parent.GetComponent<PropertiesScript>();
        if (props != null)
        {
            if (payload.fieldType == "Reference")
            {
                props.prevRefFontStyles = payload.newFontStyles;
                props.prevRefFontSize = payload.newFontSize;
                props.prevRefFontColor = payload.newFontColor;
            }
            else
            {
                props.prevILFontStyles = payload.newFontStyles;
                props.prevILFontSize = payload.newFontSize;
                props.prevILFontColor = payload.newFontColor;
            }

            props.prevHighlightColor = payload.newHighlightColor;
            props.ResizeRectTransform(false);
        }
    }

    // ═══════════════════════════════════════════════════════════════════════
    //  UTILITY: Find GameObject by JSON-sampled code inside all parents
    // ═══════════════════════════════════════════════════════════════════════

    public static class FindHelper
    {
        /// <summary>
        /// Searches the parent and its active descendants for the first component of type T
        /// matching the predicate, and returns that component's GameObject, or null if none
        /// matches.
        /// </summary>
        public static GameObject Find<T>(Transform parent, Func<T, bool> predicate) where T : Component
        {
            var comp = parent
                .GetComponentsInChildren<T>()
                .FirstOrDefault(predicate);

            return comp != null ? comp.gameObject : null;
        }
    }
}
