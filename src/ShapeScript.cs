/*
 * A canvas shape or asset that handles its own selection, dragging, hover help text, fill and
 * outline styling, sorting and undo recording. Start looks up the shared UIServiceHub, subscribes
 * Deselect to the pen canvas left click and applies sorting, and OnDestroy removes that
 * subscription. A drag starts in Drag, which saves the position and serialized shape data, claims
 * the pan script's InteractingObj and sets Dragging so that Update moves the transform by cursor
 * deltas. NoDrag ends the drag, records a move action if the position changed, and then calls
 * Select. Undo entries compare prevShapeData with fresh SaveShapeData output, so the baseline must
 * be captured before any change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using SaveBuildManagerNamespace;

public class ShapeScript : MonoBehaviour
{
    [Header("")]
    public string code;
    /// <summary>
    /// Set in Start; SaveShapeData also looks it up when it is still null, so serialization works
    /// even if it is called before Start.
    /// </summary>
    UIServiceHub app;
    private RotationScript rotateScript;

    [Header("")]
    public Image Infil;
    [Header("")]
    public TransformBoxHandler TransformBox;

    [Header("Outline")]
    public ShapeOutline outline;

    [Header("")]
    public bool selected;
    public bool Dragging;
    public bool isHovering;
    public bool PlotDrawMode;
    public bool isLocked;

    [Header("Sorting")]
    public int sortingOrder = 1;

    [Header("")]
    public Vector3 PreviousPosition;
    /// <summary>
    /// Cursor local position from the previous frame of a drag; Update moves the shape by the
    /// difference and then stores the new cursor position.
    /// </summary>
    Vector3 DragPoint;
    RectTransform recttransform;
    Vector2 OriginalPivot = new Vector2(0.5f, 0.5f);
    /// <summary>
    /// Mirrors outline visibility; SetOutLineColourFromHex does nothing while it is false.
    /// </summary>
    public bool isoutline = true;
    [SerializeField]
    public string prevShapeData = null;

    /// <summary>
    /// Requires a UIServiceHub in the scene, since app is used without a null check when Deselect
    /// is subscribed.
    /// </summary>
    public void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        rotateScript = GetComponent<RotationScript>();

        recttransform = this.gameObject.GetComponent<RectTransform>();
        app.penCanvas.OnPenCanvasLeftClickEvent += Deselect;

        PreviousPosition = transform.localPosition;

        if (code == string.Empty)
        {
            code = GenerateRandomCode(this.gameObject.tag, 15);
        }

        if (TransformBox != null)
        {
            TransformBox.gameObject.SetActive(false);
        }

        // Applies the serialized order so the fill also gets its own sorted canvas from the start.
        ApplySorting(sortingOrder);
    }
    public void Update()
    {
        // HandleDelete checks selected again, so this only removes the shape the user has
        // selected.
        if (Input.GetKeyDown(KeyCode.Delete) && selected)
        {
            HandleDelete();
        }
        //Dragging Code
        if (Dragging == true)
        {
            // Example: DragPoint (10,5,0) and cursor (12,5,0) give an offset of (2,0,0), so the
            // shape moves 2 units; DragPoint is then updated so the next frame adds only new
            // movement. Drag sets the cursor to snapped follow mode, so the shape moves in snapped
            // steps.
            Vector3 Snapped = app.cursor.worldCursor.transform.localPosition;
            Vector3 Offset = Snapped - DragPoint;
            this.transform.localPosition += Offset;
            DragPoint = Snapped;
        }

    }

    #region Mouse Input
    /// <summary>
    /// Acts only in the dimension tool; it tints the point's parent Button green at 0.8 alpha for
    /// every state, so the point stays marked, then passes the point and this tag to AddDimension.
    /// </summary>
    public void SelectPoint(GameObject point)
    {
        if (app.shapeTool.DrawMode)
        {
            return;
        }
        if (app.assetTool.isInCreateMode)
        {
            return;
        }
        if (app.dimTool.isDimensionTool)
        {
            Button indiator = point.GetComponentInParent<Button>();
            Color c = Color.green;
            c.a = 0.8f;
            ColorBlock col = indiator.colors;
            col.normalColor = c;
            col.selectedColor = c;
            col.pressedColor = c;
            col.highlightedColor = c;
            indiator.colors = col;
            app.dimTool.AddDimension(point, this.tag);
        }
    }
    public void pointHover(GameObject point)
    {
        if (app.shapeTool.DrawMode)
        {
            return;
        }
        if (app.assetTool.isInCreateMode)
        {
            return;
        }
        if(app.panScript.isPanning || app.panScript.InteractingObj != null)
        {
            return;
        }
        // Null or inactive points are ignored so the second bracket snaps only to visible points.
        if (point == null || !point.activeSelf)
        {
            return;
        }

        // Dimension second bracket snapping
        if (app.dimTool.isDimensionTool)
        {
            app.dimTool.SnapSecondBracket(point.transform.position);
        }
    }

    public void pointHoverExit()
    {
        if (app.dimTool.isDimensionTool)
        {
            app.dimTool.ClearSecondBracketSnap();
        }
    }
    /// <summary>
    /// Runs at the start of a press; it is blocked by lock state, an open edit prompt, panning, or
    /// another object holding InteractingObj.
    /// </summary>
    public void Drag()
    {
        if (app.shapeTool.DrawMode)
        {
            return;
        }
        if (app.assetTool.isInCreateMode)
        {
            return;
        }
        if (app.panScript.isPanning || app.panScript.InteractingObj != null)
        {
            return;
        }
        if (isLocked || app.tb.EditPrompt.gameObject.activeSelf)
        {
            return;
        }else
        {
            // Assets get cursor mode None while other shapes get Move; both follow the snapped
            // grid.
            if(this.gameObject.tag == "Asset")
            {
                app.cursor.SetGridCursor(CursorManager.Mode.None, 100, true, false, CursorManager.FollowMode.Snapped);

            }
            else
                app.cursor.SetGridCursor(CursorManager.Mode.Move, 100, true, false, CursorManager.FollowMode.Snapped);
            if (app.selectionManager.currentMode == SelectionManager.Mode.Select && app.shapeTool.DrawMode == false)
            {
                // Claiming InteractingObj makes pointHover and Drag on other shapes return early
                // until NoDrag releases it.
                app.panScript.InteractingObj = gameObject;
                PreviousPosition = transform.localPosition;
                // The pre-move snapshot becomes the old data that NoDrag's RecordShapeEditAction
                // compares with the moved state.
                prevShapeData = SaveShapeData();
                this.Dragging = true;
                DragPoint = app.cursor.worldCursor.transform.localPosition;
                this.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                // Rotation and the transform box are turned off for the drag; Select turns them
                // back on afterwards.
                rotateScript?.DisableRotate();
                if (TransformBox != null)
                {
                    TransformBox.gameObject.SetActive(false);
                }
                app.helpText.ClearHelpTexts(true); // [Cursor Help] Clear on move.
                app.ShapeEditor.HideShapeEditor();
            }

        }
    }
    /// <summary>
    /// Does not check Dragging, so it also runs after a press that Drag refused, and it always ends
    /// in Select. InteractingObj is released only if this object holds it.
    /// </summary>
    public void NoDrag()
    {
        if (app.shapeTool.DrawMode)
        {
            return;
        }
        if (app.assetTool.isInCreateMode)
        {
            return;
        }
        if (app.panScript.InteractingObj == gameObject)
        {
            app.panScript.InteractingObj = null;
        }
        Dragging = false;  
        this.recttransform.pivot = OriginalPivot;
        app.cursor.Default();
        
        if (TransformBox != null)
        {
            TransformBox.gameObject.SetActive(true);
        }

        // Unity compares Vector3 values approximately, so a very small drift does not create a
        // move entry.
        if (PreviousPosition != transform.localPosition)
        {
            RecordShapeEditAction("[Shape] Move");
        }
        Select();
    }
    /// <summary>
    /// After the guards, and only in Select mode, it closes menus, sets this object as the select
    /// target, shows the transform box and rotation, deselects other objects and adds
    /// Delete/Duplicate hints. Assets hide the shape editor instead of being sent to it.
    /// </summary>
    public void Select()
    {
        if (app.shapeTool.DrawMode)
        {
            return;
        }
        if (app.assetTool.isInCreateMode)
        {
            return;
        }
        if (app.tb.EditPrompt.gameObject.activeSelf)
        {
            return;
        }
        if (app.dimTool.isDimensionTool || app.shapeTool.DrawMode || app.drainageTool.placementType != DrainPlan.PlacementType.None)
        {
            return;
        }

        if (app.selectionManager != null && app.selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            app.interfaceManager.ExitMenu(false);
            this.selected = true;
            app.objectSelectManager.SetTarget(gameObject);
            if (TransformBox != null)
            {
                TransformBox.gameObject.SetActive(true);
            }

            if (rotateScript != null)
            {
                rotateScript.EnableRotate();
            }
            if (app.menuManager != null)
            {
                app.menuManager.DeselectObjectsExcept(gameObject);
            }
            if(app.helpText!= null)
            {
                app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "Delete"),
                        new KeyValuePair<Sprite, string>(app.helpText.Duplicate, "Duplicate"));
            }

            if (app.ShapeEditor != null)
            {
                if (this.transform.gameObject.tag != "Asset")
                {
                    app.ShapeEditor.SendShape(this.gameObject);
                }
                else
                    app.ShapeEditor.HideShapeEditor();

            }
        }
    }
    /// <summary>
    /// Also runs on every pen canvas left click and in OnDestroy; it does nothing unless selected
    /// is set.
    /// </summary>
    public void Deselect()
    {
        if (selected == true)
        {
            // The editor stays open while shapeTool.ishovering is set, which Hover sets whenever
            // the pointer is over a shape.
            if (app.ShapeEditor != null && !app.shapeTool.ishovering)
            {
                app.ShapeEditor.HideShapeEditor();
            }

            if (app.panScript.InteractingObj == gameObject)
            {
                app.panScript.InteractingObj = null;
            }
            if (TransformBox != null)
            {
                TransformBox.gameObject.SetActive(false);
            }

            if (rotateScript != null)
            {
                rotateScript.DisableRotate();
            }
            selected = false;
            if (app.helpText != null && !selected)
            {
                app.helpText.ClearHelpTexts(true);
            }
        }
    }
    /// <summary>
    /// Sets both this shape's flag and the shared shapeTool flag; the select/move hint is added
    /// only for an unselected shape outside draw mode.
    /// </summary>
    public void Hover()
    {
        if (app.dimTool.isDimensionTool)
        {
            return;
        }
        if (app.tb.EditPrompt.gameObject.activeSelf)
        {
            return;
        }
        isHovering = true;
        app.shapeTool.ishovering = true;
        if (app.selectionManager != null && app.selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            if (app.helpText != null && !selected && !selected && app.shapeTool.DrawMode == false)
            {
                app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select / [Hold] Move"));
            }

        }
    }
    public void HoverExit()
    {
        isHovering = false;
        app.shapeTool.ishovering = false;
        if (app.helpText != null && !selected && app.shapeTool.DrawMode == false)
        {
            // When the pointer has moved onto the pen canvas, its own hints replace the shape
            // hints instead of being cleared.
            if (!app.penCanvas.ishovering)
            {
                app.helpText.ClearHelpTexts(true); // [Cursor Help] Clear on HoverExit + No HoverShiftClick - Condition from drag, on deselect.
                // after click on shape - and at the same time, moving the mouse off the shape
            }
            else
                app.penCanvas.SetHelpTexts();
        }


    }
    #endregion

    #region Fill / Outline Setter Getter

    public Color GetOutLineColor()
    {
        // Returns black when there is no outline component.
        Color c = Color.black;

        if (outline != null)
        {
            c = outline.OutlineColor;
        }
        return c;
    }
    public void SetOutLineColour(Color col)
    {
        if (outline != null)
        {
            outline.OutlineColor = col;
        }
    }
    public void SetOutlineThickness(float thickness)
    {
        if (outline != null)
        {
            outline.OutlineThickness = thickness;
        }
    }
    public float GetOutlineThickness()
    {
        if (outline != null)
        {
            return outline.OutlineThickness;
        }
        return 0;
    }
    public Color GetInfilColour()
    {
        // Returns white when there is no fill image.
        Color c = Color.white;
        if (Infil != null)
        {
            c = Infil.color;
        }
        return c;
    }
    public void SetInfilColor(Color col)
    {
        if (Infil != null)
        {
            Infil.color = col;
        }
    }
    /// <summary>
    /// Also syncs isoutline with the outline's actual visibility as a side effect.
    /// </summary>
    public bool IsOutLine()
    {
        if (outline != null)
        {
            if (outline.OutlineVisible == true)
            {
                isoutline = true;
                return true;
            }
            else
            {
                isoutline = false;
                return false;
            }
        }
        else
            return false;
    }
    public string GetOutLineColourAsHex()
    {
        if (outline != null)
        {
            // Returns RRGGBB without a leading '#' and without alpha; it returns null when there
            // is no outline, whereas the fill version returns an empty string.
            return ColorUtility.ToHtmlStringRGB(outline.OutlineColor);
        }
        return null;
    }
    public string GetInfilColourAsHex()
    {
        Color colour = Color.white;
        string hexString = "";
        if (Infil != null)
        {
            hexString = ColorUtility.ToHtmlStringRGB(Infil.color);
        }

        return hexString;
    }
    /// <summary>
    /// Both branches change nothing, including isoutline, when no outline component is assigned.
    /// </summary>
    public void SetOutLine(bool _isoutline)
    {
        // Check if should add outline
        if (_isoutline)
        {// then show outline
            if (outline != null)
            {
                isoutline = true;
                outline.OutlineVisible = true;
            }
        }
        // Check if outline should be removed
        else
        {
            if (outline != null)
            {
                isoutline = false;
                outline.OutlineVisible = false;
            }
        }

    }
    /// <summary>
    /// Expects hex without '#': "FF0000" becomes "#FF0000" and sets red. Input that cannot be
    /// parsed is logged and leaves the colour as it was.
    /// </summary>
    public void SetOutLineColourFromHex(string hexcode)
    {
        if (isoutline)
        {
            string hexColorCode = "#" + hexcode;

            if (ColorUtility.TryParseHtmlString(hexColorCode, out Color c))
            {
                if (outline != null)
                {
                    outline.OutlineColor = c;
                }
            }
            else
            {
                Debug.LogError("Invalid HEX color code: " + hexColorCode);
            }
        }
    }

    public void SetInfilColourFromHex(string hexcode)
    {
        if (Infil != null)
        {
            string hexColorCode = "#" + hexcode;

            if (ColorUtility.TryParseHtmlString(hexColorCode, out Color c))
            {
                Infil.color = c;
            }
            else
            {
                Debug.LogError("Invalid HEX color code: " + hexColorCode);
            }
        }
    }

    #endregion

    public void LockShape()
    {
        isLocked = true;
    }
    public void UnlockShape()
    {
        isLocked = false;
    }

    /// <summary>
    /// Returns the fill opacity as a string (0.0 - 1.0)
    /// </summary>
    public string GetInfilOpacity()
    {
        if (Infil != null)
        {
            Color c = Infil.color;
            return c.a.ToString("0.##");
        }
        return "1";
    }
    /// <summary>
    /// Only alpha changes. Empty or unparsable text sets full opacity instead of keeping the old
    /// value, and parsed values are clamped, so "1.7" gives 1 and "-2" gives 0.
    /// </summary>
    public void SetInfilOpacity(string opacityString)
    {
        if (Infil != null)
        {
            float opacity = 1f;
            if (!string.IsNullOrWhiteSpace(opacityString) && float.TryParse(opacityString, out float parsed))
            {
                opacity = Mathf.Clamp01(parsed);
            }
            Color col = Infil.color;
            col.a = opacity;
            Infil.color = col;
        }
    }

    public string GetOutLineOpacity()
    {
        if (outline != null)
        {
            Color outCol = outline.OutlineColor;
            return outCol.a.ToString("0.##");
        }
        return "1";
    }
    /// <summary>
    /// Same parsing and clamping as the fill opacity, applied to the outline colour's alpha.
    /// </summary>
    public void SetOutLineOpacity(string opacityString)
    {
        if (outline != null)
        {
            float opacity = 1f;
            if (!string.IsNullOrWhiteSpace(opacityString) && float.TryParse(opacityString, out float parsed))
            {
                opacity = Mathf.Clamp01(parsed);
            }
            Color outCol = outline.OutlineColor;
            outCol.a = opacity;
            outline.OutlineColor = outCol;
        }
    }

    /// <summary>
    /// Handles the deletion of a shape and deselects the shape if not deleted from object manager.
    /// </summary>
    /// <param name="forceDelete"> If the object was deleted from the object manager list.</param>
    public void HandleDelete(bool forceDelete = false)
    {
        if (selected || forceDelete)
        {
            app.styleEditor.ExitStyleEditor();
            prevShapeData = SaveShapeData();
            string tag = this.gameObject.tag;
            // Record delete action for the shape or asset.
            if (ActionManager.Instance != null)
            {
                ActionManager.Instance.AddAction(("[" + tag + "] Delete Shape"), ActionManager.ActionType.Delete, SaveShapeData(), tag);
            }
            Destroy(this.gameObject);
        }


    }
    /// <summary>
    /// Draws length characters from 62 letters and digits, for example prefix "Asset" with length
    /// 15 gives "Asset-" followed by 15 characters.
    /// </summary>
    public string GenerateRandomCode(string prefix, int length = 15)
    {
        StringBuilder sb = new StringBuilder(length);
        string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        System.Random random = new System.Random();

        for (int i = 0; i < length; i++)
        {
            sb.Append(chars[random.Next(chars.Length)]);
        }

        return $"{prefix}-{sb.ToString()}";
    }
    /// <summary>
    /// Puts the shape canvas and the fill canvas on the "Shapes" sorting layer with override
    /// sorting and the same order. The fill gets a Canvas, plus a GraphicRaycaster so it still
    /// receives pointer events inside its own canvas.
    /// </summary>
    public void ApplySorting(int order)
    {
        sortingOrder = order;
        // Set sort on canvas
        Canvas c = GetComponent<Canvas>();
        if (c != null)
        {
            c.overrideSorting = true;
            c.sortingLayerName = "Shapes";
            c.sortingOrder = order;
        }
        // Set sort on infill canvas
        if (Infil != null)
        {
            Canvas infilcanvas = Infil.GetComponent<Canvas>();
            if (infilcanvas == null)
            {
                infilcanvas = Infil.gameObject.AddComponent<Canvas>();
            }
            if (Infil.GetComponent<GraphicRaycaster>() == null)
            {
                Infil.gameObject.AddComponent<GraphicRaycaster>();
            }
            infilcanvas.overrideSorting = true;
            infilcanvas.sortingLayerName = "Shapes";
            infilcanvas.sortingOrder = order;

        }
    }

    /// <summary>
    /// Decides the kind from the parent transform: "square" or "circle", and null for any other
    /// parent or when there is no save manager.
    /// </summary>
    public string getShapeID()
    {
        if (app.saveManager != null)
        {
            // Identify if is square or circle
            Transform parent = this.gameObject.transform.parent;
            if (parent == app.saveManager.SquareParent)
            {
                return "square";
            }
            else if (parent == app.saveManager.CircleParent)
            {
                return "circle";
            }
        }
        return null;
    }
    /// <summary>
    /// Records the shapes current data as an edit action for - Run this on any mouse up after shape data changes.
    /// </summary>
    public void RecordShapeEditAction(string _customLabel = null)
    {
        if (app.saveManager != null)
        {
            string currData = SaveShapeData();
            string tag = this.gameObject.tag;
            string actionlabel = "[" + tag + "] Style Change";
            if (!String.IsNullOrEmpty(_customLabel)) {
                actionlabel = _customLabel;
            }
            if (String.IsNullOrEmpty(prevShapeData))
            {
                Debug.Log("[Action Manager] Skipped Creating Action - No prev Data!");
                return;
            }
            if (currData != prevShapeData)
            {
                // Store data from last 'saved' on mouse up.
                ActionManager.EditPayload payload = new ActionManager.EditPayload
                {
                    oldData = prevShapeData,
                    newData = currData
                };

                if (ActionManager.Instance != null)
                {
                    // JsonUtility turns the old/new payload into the action's data string.
                    ActionManager.Instance.AddAction(actionlabel, ActionManager.ActionType.Edit, JsonUtility.ToJson(payload), tag);
                }
                prevShapeData = currData;
            }
        }

    }
    /// <summary>
    /// Converts a Shape (parent) + It's styling - Into a saveable format (Shape -> JSON).
    /// The conversion is done by SaveBuildManager.Instance.
    /// </summary>
    public string SaveShapeData()
    {
        if (app == null)
        {
            app = FindFirstObjectByType<UIServiceHub>();
        }
        if (app.saveManager == null)
        {
            app.saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (app.saveManager != null)
        {
            return SaveBuildManager.Instance.SaveShapeToJson(this);
        }

        return null;
    }
    private void OnDestroy()
    {
        // Deselect releases InteractingObj and clears hints if the shape was selected, and
        // unsubscribing stops the pen canvas from calling a destroyed object.
        Deselect();
        if (app != null)
        {
            app.penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }


}
