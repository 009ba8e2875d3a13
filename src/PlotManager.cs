/*
 * Tracks which plot is current and whether it is locked, and drives the lock and delete prompts
 * for it. Locking and unlocking turn the plot's point handles off or on and restyle the lock
 * button. Deletion saves the plot as JSON before destroying it, so the undo step can restore it.
 * IsPointInMesh is the hit test that MeshClickHandler relies on: a point counts as inside a plot
 * only if it lies within that plot's outline and no later sibling plot containing the point
 * overlaps it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SaveBuildManagerNamespace;

public class PlotManager : MonoBehaviour
{
    [Header("Current Plot")]
    public bool islocked;
    /// <summary>
    /// The plot that the lock, unlock, delete and visibility actions act on; MeshClickHandler
    /// assigns it when a plot is selected.
    /// </summary>
    public MeshClickHandler currentplot;

    [Header("Prompts")]
    public Sprite unlocked, locked;
    public TextMeshProUGUI lockprompt;
    public GameObject LockPlotOption;
    public GameObject PlotDeleteCheck;
    [SerializeField] private UIServiceHub app;

    public void Start()
    {
        // Both prompts start hidden; MeshClickHandler shows the lock option near the plot when it
        // is selected.
        LockPlotOption.SetActive(false);
        PlotDeleteCheck.SetActive(false);
    }

    /// <summary>
    /// Can only hide the lock option, never show it: while the option is visible, it is hidden when
    /// there is no current plot or when the grid cursor position is outside the current plot's
    /// mesh.
    /// </summary>
    public void SetLockPlotOptionVisibility()
    {
        if (LockPlotOption.activeSelf)
        {
            PlotManager plotManager = FindFirstObjectByType<PlotManager>();
            if (currentplot != null)
            {
                if(!plotManager.IsPointInMesh(app.gridManager.cursorPos, currentplot.gameObject.GetComponent<LineGenerator>()))
                {
                    LockPlotOption.SetActive(false);
                    return;
                }
                LockPlotOption.SetActive(true);
            }
            else
            {
                LockPlotOption.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Acts as a toggle: a second call on a locked plot unlocks it. In either case the current plot
    /// is then resent to the shape editor so the editor reflects the new state.
    /// </summary>
    public void LockPlot()
    {        
        if (islocked)
        {
            // If the plot is already locked, then unlock it.
            UnlockPlot();
            return;
        }

        // Exit selection if still active
        if (currentplot != null)
        {
            // Ensure selection is cleared
            currentplot.IsSelected = false;

            // Both the manager and the plot carry the flag; the plot's copy makes MeshClick take
            // its locked branch and makes MeshDrag refuse to start a drag.
            islocked = true;
            currentplot.islocked = true;
            currentplot.Deselect(false); // lock, not drag.

            LineGenerator lineGen = currentplot.gameObject.GetComponent<LineGenerator>();
            if (lineGen != null)
            {
                // Hiding each point's Image and disabling its PlotPointScript stops the handles
                // from being seen or dragged while locked; UnlockPlot re-enables both.
                lineGen.RotationButton.SetActive(false);

                // Hide points and disable interaction while locked
                foreach (var pointObj in lineGen.Points)
                {
                    pointObj.GetComponent<Image>().enabled = false;
                    pointObj.GetComponent<PlotPointScript>().enabled = false;
                }
            }

            // Update prompt appearance
            if (LockPlotOption != null)
            {
                Button btn = LockPlotOption.GetComponent<Button>();
                // Locked look is the locked sprite, "Unlock Plot" text and an opaque white normal
                // colour; the unlocked look uses a white with alpha 0.3 instead.
                btn.image.sprite = locked;
                lockprompt.text = "Unlock Plot";
                ColorBlock cb = btn.colors;
                cb.normalColor = Color.white;
                btn.colors = cb;
            }
            // Clears the global selection so the locked plot does not remain the selected object.
            app.objectSelectManager.Selected = null; // Reset the selected object in ObjectSelectManager.

        }
        // Runs only when a plot is current.
        if (currentplot != null)
            currentplot.GetComponent<MeshClickHandler>().shape_editor.SendShape(currentplot.gameObject);
    }

    /// <summary>
    /// Reverses LockPlot for the current plot: clears both lock flags, restores the point handles
    /// and the unlocked button look, then resends the shape to the editor. With no current plot,
    /// only the manager flag is cleared.
    /// </summary>
    public void UnlockPlot()
    {
        islocked = false;

        if (currentplot != null)
        {
            currentplot.islocked = false;

            // Re-enable editing
            LineGenerator lineGen = currentplot.gameObject.GetComponent<LineGenerator>();
            if (lineGen != null)
            {
                foreach (var pointObj in lineGen.Points)
                {
                    pointObj.GetComponent<PlotPointScript>().enabled = true;
                    pointObj.GetComponent<Image>().enabled = true;
                }
            }

            // Update prompt appearance
            if (LockPlotOption != null)
            {
                Button btn = LockPlotOption.GetComponent<Button>();
                btn.image.sprite = unlocked;
                Color pastelWhite = Color.white;
                pastelWhite.a = 0.3f;
                lockprompt.text = "Lock Plot";
                ColorBlock cb = btn.colors;
                cb.normalColor = pastelWhite;
                btn.colors = cb;
            }
            currentplot.GetComponent<MeshClickHandler>().shape_editor.SendShape(currentplot.gameObject);
        }
    }

    /// <summary>
    /// Only restyles the button and clears the manager flag; it leaves the plot's own lock flag and
    /// handles alone. MeshClick calls it when an unlocked plot is selected.
    /// </summary>
    public void SetPromptUnlock()
    {
        if (LockPlotOption != null && islocked)
        {
            islocked = false;
            Button btn = LockPlotOption.GetComponent<Button>();
            btn.image.sprite = unlocked;
            Color pastelWhite = Color.white;
            pastelWhite.a = 0.3f;
            lockprompt.text = "Lock Plot";
            ColorBlock cb = btn.colors;
            cb.normalColor = pastelWhite;
            btn.colors = cb;
        }
    }

    /// <summary>
    /// Besides restyling, releases the shared interaction owner and the selection, so a locked plot
    /// never keeps ownership that would block dragging other objects.
    /// </summary>
    public void SetPromptLock ()
    {
        if (LockPlotOption != null && !islocked)
        {
            islocked = true;
            Button btn = LockPlotOption.GetComponent<Button>();
            btn.image.sprite = locked;
            lockprompt.text = "Unlock Plot";
            ColorBlock cb = btn.colors;
            cb.normalColor = Color.white;
            btn.colors = cb;
            // Flip interaction ownership back to shared state so users can drag shapes again
            app.panScript.InteractingObj = null;
            app.objectSelectManager.Selected = null;
        }
    }

    // Enables delete prompt before deleting.
    public void PlotDeletePrompt()
    {
        // The lock option is hidden while the delete confirmation is up so the two prompts don't
        // overlap.
        PlotDeleteCheck.SetActive(true);
        LockPlotOption.SetActive(false);
    }

    // Confirms deletion of the plot. Prompt is disabled.
    public void PlotConfirmDelete()
    {
        // The plot is serialized before it is destroyed, because the undo step needs its saved
        // state to recreate it. The undo action is only registered when the MeshClickHandler
        // component was found.
        MeshClickHandler MeshHandler = currentplot.gameObject.GetComponent<MeshClickHandler>();
        LineGenerator LineGen = currentplot.gameObject.GetComponent<LineGenerator>();
        string state = "";
        if (MeshHandler != null && LineGen != null)
        {
            state = SaveBuildManager.Instance.SavePlotToJson(currentplot.GetComponent<LineGenerator>(), MeshHandler);
        }
        else
        {
            Debug.LogWarning("Unable to find Component('s)");
        }

            // Turn off delete prompt if it's active.
        if (PlotDeleteCheck != null && PlotDeleteCheck.activeSelf)
        {
            PlotDeleteCheck.SetActive(false);
        }

        // The style editor and menus are closed and the save is marked as having unsaved changes
        // before the plot goes away.
        app.styleEditor.ExitStyleEditor();
        // Mark dirty
        if (app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;

        // Destroy the plot.
        if (currentplot != null)
        {
            // Unity destroys the object at the end of the frame, so the components fetched above
            // stay usable for the rest of this method.
            Destroy(currentplot.gameObject);
        }
        app.interfaceManager.ExitMenu(false);

        // Disable lock prompt
        LockPlotOption.SetActive(false);

        // Register undo step.

        if (ActionManager.Instance != null && MeshHandler != null)
        {
            ActionManager.Instance.AddAction(
                "[Plot] Delete Plot",
                ActionManager.ActionType.Delete,
                state, "Plot"
            );
        }

    }

    /// <summary>
    /// Scans every sibling under the plot's parent, but only the sibling that is linegen itself can
    /// produce true. Its LineRenderer positions form the polygon. A LineRenderer that is null or
    /// has zero positions gives false, as does a null linegen.
    /// </summary>
    public bool IsPointInMesh(Vector3 worldPoint, LineGenerator linegen)
    {
        if (linegen == null)
            return false;

        // Iterate over all siblings in this parent group
        foreach (Transform child in linegen.gameObject.transform.parent)
        {
            // Get all the vertices from the current line
            List<Vector3> points = new List<Vector3>();
            LineGenerator currlinegen = child.gameObject.GetComponent<LineGenerator>();
            if (currlinegen.LR != null && currlinegen.LR.positionCount > 0)
            {
                Vector3[] siblingPoints = new Vector3[currlinegen.LR.positionCount];
                currlinegen.LR.GetPositions(siblingPoints);
                foreach (Vector3 point in siblingPoints)
                {
                    points.Add(point);
                }

                // The point must be inside this plot's own polygon and not covered by a sibling drawn above it
                if (IsPointInPolygon(worldPoint, points) && currlinegen.gameObject == linegen.gameObject && !IsPointInOtherMeshes(worldPoint, linegen))
                {
                    return true;
                }
            }
        }
        return false; // No mesh contained the point.
    }

    /// <summary>
    /// Even-odd ray cast towards +x; z is ignored. Example: square (0,0),(2,0),(2,2),(0,2) with
    /// point (1,1): only the edge (2,0)-(2,2) crosses to the right at x=2, giving one toggle, so
    /// the point is inside. An empty list gives false.
    /// </summary>
    public bool IsPointInPolygon(Vector3 point, List<Vector3> polygon)
    {
        int count = polygon.Count;
        bool inside = false;
        // Starting j at the last index makes the first edge the closing edge from the last vertex
        // back to the first.
        int j = count - 1;  // Index of the last point in the polygon

        // Loop over each polygon edge
        for (int i = 0; i < count; j = i++)
        {
            // Check for intersection with the edge between polygon[i] and polygon[j]
            if ((polygon[i].y > point.y) != (polygon[j].y > point.y))
            {
                // The division cannot be by zero, since this branch runs only when the two y
                // values lie on opposite sides of point.y.
                if (point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
                {
                    inside = !inside;
                }
            }
        }
        return inside;
    }

    /// <summary>
    /// Skips inactive siblings and the plot itself. The first sibling, in hierarchy order, whose
    /// polygon contains the point decides the result: true if that sibling comes after the plot in
    /// sibling order, false otherwise.
    /// </summary>
    private bool IsPointInOtherMeshes(Vector3 worldPoint, LineGenerator linegen)
    {
        foreach (Transform child in linegen.gameObject.transform.parent)
        {
            if (child.gameObject.activeSelf)
            {
                if (child != linegen.transform)
                {
                    LineGenerator currlinegen = child.gameObject.GetComponent<LineGenerator>();
                    List<Vector3> points = new List<Vector3>();
                    if (currlinegen.LR != null && currlinegen.LR.positionCount > 0)
                    {
                        Vector3[] siblingPoints = new Vector3[currlinegen.LR.positionCount];
                        currlinegen.LR.GetPositions(siblingPoints);
                        foreach (Vector3 point in siblingPoints)
                        {
                            points.Add(point);
                        }
                        if (IsPointInPolygon(worldPoint, points))
                        {
                            if (CompareSiblingOrder(linegen.transform, child))
                            {
                                return true;
                            }
                            else
                                return false;
                        }
                    }
                }
            }
        }
        return false;  // No sibling found the point.
    }
    /// <summary>
    /// True when a's sibling index is lower than b's; a null argument gives false.
    /// </summary>
    private bool CompareSiblingOrder(Transform a, Transform b)
    {
        if (a == null || b == null)
            return false;

        Transform parent = FindCommonParent(a, b);

        // Compare their order within the common parent
        return a.GetSiblingIndex() < b.GetSiblingIndex();  // Returns true if 'a' comes before 'b'
    }
    /// <summary>
    /// Builds each transform's ancestor chain, including the transform itself, and returns the
    /// first entry of a's chain that also appears in b's chain. That is the nearest shared
    /// ancestor, or null when there is none.
    /// </summary>
    private Transform FindCommonParent(Transform a, Transform b)
    {
        if (a == null || b == null)
            return null;

        Transform commonParent = null;

        // Use a list or other approach to find the common parent of both plots
        List<Transform> aParents = new List<Transform>();
        List<Transform> bParents = new List<Transform>();

        // Populate parent lists for both plots
        while (a != null)
        {
            aParents.Add(a);
            a = a.parent;
        }

        while (b != null)
        {
            bParents.Add(b);
            b = b.parent;
        }

        // Find the common parent (if any)
        for (int i = 0; i < aParents.Count; i++)
        {
            for (int j = 0; j < bParents.Count; j++)
            {
                if (aParents[i] == bParents[j])
                {
                    commonParent = aParents[i];
                    break;
                }
            }

            if (commonParent != null) break;
        }

        return commonParent;
    }

}
