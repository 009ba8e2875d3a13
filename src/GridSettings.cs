/*
 * Drives the grid options panel: it keeps its own copies of the grid visibility, snap and guide
 * state, forwards each change to the grid manager, and restyles the matching buttons. A resolution
 * choice maps to a size in meters, turned into a square count that the grid manager rebuilds from
 * and that also scales the shape tool's anchor value. The grid type switches the material, texture
 * offset, line object and overlay opacity between square and dot. Start applies the fine
 * resolution and marks grid, snap and guide as on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GridSettings : MonoBehaviour
{
    public enum GridResolution
    {
        Standard = 0,
        Fine = 1,
        UltraFine = 2,
    }

    [Header("Grid Resolution")]
    public GridResolution currentResolution = GridResolution.Fine;

    /// <summary>
    /// Square count handed to the grid manager; SetGridResolution overwrites it, so this default
    /// matters only before Start.
    /// </summary>
    public float size = 200f;
    /// <summary>
    /// SetGridResolution divides 100 by these values, giving 100, 200 and 400 squares for Standard,
    /// Fine and UltraFine.
    /// </summary>
    static readonly Dictionary<GridResolution, float> ResolutionToMeters = new()
    {
        { GridResolution.Standard, 1f },
        { GridResolution.Fine, 0.5f },
        { GridResolution.UltraFine, 0.25f },
    };

    [SerializeField] UIServiceHub app;
    
    /// <summary>
    /// Local mirrors of the grid manager's state; the toggles read these to decide which way to
    /// switch.
    /// </summary>
    [Header("Status")]
    public bool GridStatus;
    public bool GridSnap;
    public bool GridGuide;
    [Header("")]
    public GameObject GridOptions;

    [Header("Toggles")]
    public GameObject GridsnapToggle;
    public GameObject GridShowToggle;
    public GameObject GridGuideToggle;

    [Header("Buttons")]
    public GameObject NormalSize;
    public GameObject FineSize;
    public GameObject UltraFineSize;
    [Header("")]
    public GameObject SquareType;
    public GameObject DotType;

    [Header("Colors")]
    public Color Selected;
    public Color Disabled;
    [Header("")]
    public TMP_InputField Height;
    public TMP_InputField Width;
    [Header("Materials")]
    public Material SquareGridMat;
    public Material DotGridMat;
    [Header("")]
    public Color Toggleselected;
    public Color ToggleDeselected;

    /// <summary>
    /// Only the local flags are set here; the grid manager is not called for them, so they describe
    /// its state only if it also starts with all three on.
    /// </summary>
    public void Start()
    {
        //setting to fine grid on start
        SetFineGrid();
        GridStatus = true;
        GridSnap = true;
        GridGuide = true;
    }

    //--------------------------------------------
    //toggles

    public void SnapToggle()
    {
        // Flips snap, calling the grid manager and updating the flag in the same branch.
        if (GridSnap)
        {
            app.gridManager.SnapOFF();
            GridSnap = false;

        }
        else
        {
            app.gridManager.SnapOn();
            GridSnap = true;

        }
    }

    public void ToggleGrid()
    {
        // Hiding a square grid also shows the guide icon's off image (child 0), hides child 1 and
        // clears GridGuide, without calling the grid manager's ToggleGuide.
        if (GridStatus)
        {
            app.gridManager.GridState = false;
            GridStatus = false;
            app.gridManager.ToggleGrid();
            if (app.gridManager.isSqaure)
            {
                var trueImg = GridGuideToggle.transform.GetChild(0).gameObject;
                var falseImg = GridGuideToggle.transform.GetChild(1).gameObject;

                //switching the guide icon
                trueImg.SetActive(true);
                falseImg.SetActive(false);
                GridGuide = false;
            }
        }
        else
        {
            app.gridManager.GridState = true;
            GridStatus = true;
            app.gridManager.ToggleGrid();
            // When the grid returns, the guide flag and icon (child 1 shown) come back only if the
            // guide was off, the grid lines are active and the grid is square; on a dot grid the
            // guide stays off.
            if (!GridGuide)
            {
                // Re-enable the guide if the square grid lines are visible again
                if (app.gridManager.GridLines.activeSelf)
                {
                    if (app.gridManager.isSqaure)
                    {
                        GridGuide = true;
                        var falseImg = GridGuideToggle.transform.GetChild(0).gameObject;
                        var trueImg = GridGuideToggle.transform.GetChild(1).gameObject;

                        //switching the guide icon
                        falseImg.SetActive(false);
                        trueImg.SetActive(true);
                    }
                }
            }
        }
    }

    public void ToggleGuide()
    {
        // Keeps this flag and the grid manager's GridGuide equal, then lets the manager apply the
        // change.
        if (GridGuide)
        {
            app.gridManager.GridGuide = false;
            GridGuide = false;
            app.gridManager.ToggleGuide();

        }
        else
        {

            app.gridManager.GridGuide = true;
            GridGuide = true;
            app.gridManager.ToggleGuide();
        }
    }
    //-----------------------------------------------------  
    //Resoultion selection
    public void SetGridResolution(GridResolution resolution)
    {
        // Example: Fine maps to 0.5, so size becomes 100 / 0.5 = 200; the grid is then rebuilt and
        // the size buttons restyled.
        currentResolution = resolution;
        float meters = ResolutionToMeters[resolution];

        size = 100f / meters;
        ChangeGridsize();
        UpdateGridButtons();
    }

    //sizes button
    public void SetStandardGrid() => SetGridResolution(GridResolution.Standard);
    public void SetFineGrid() => SetGridResolution(GridResolution.Fine);
    public void SetUltraFineGrid() => SetGridResolution(GridResolution.UltraFine);

    //------------------------------------------------------
    //grid size manipultion
    public void ChangeGridsize()
    {
        // Skipped entirely without a grid manager; the square count is written first and the
        // squares, grid and points are rebuilt from it in that order.
        if (app.gridManager != null)
        {
            app.gridManager.SquaresY = size;
            app.gridManager.SetGridSquares();
            app.gridManager.UpdateGrid();
            app.gridManager.AddGridPoints();
            // The shape tool's anchor value scales with the square count, e.g. 0.04 × 200 = 8 on
            // Fine.
            app.shapeTool.AnchorFloat = 0.04f * size;
        }
    }

    //--------------------------------------------------------
    // type selection
    public void SetSquareGrid()
    {
        // The chosen type button is disabled and drawn white; the other is re-enabled in black.
        SetGridTypeButtonState(SquareType, true);
        SetGridTypeButtonState(DotType, false);

        // Square grids show the line object, use the square material and offset, and set the
        // overlay opacity to 0.95.
        app.gridManager.GridLines.gameObject.SetActive(true);
        app.gridManager.mshrenderer.material = SquareGridMat;
        app.gridManager.ApplyTextureOffset(GridManager.Offset_SquareGrid);

        if (app.overlayManager != null)
        {

            // The overlay is optional; its slider value is written before UpdateGridOpacity so the
            // new opacity is applied.
            app.overlayManager.GridSlider.value = 0.95f;
            app.overlayManager.UpdateGridOpacity();
            app.overlayManager.gridType = "Square";

        }

        // The type flags change after UpdateGrid, so during that call they still describe the
        // previous type.
        app.gridManager.UpdateGrid();
        app.gridManager.isSqaure = true;
        app.gridManager.isDot = false;
    }

    public void SetDotGrid()
    {
        SetGridTypeButtonState(SquareType, false);
        SetGridTypeButtonState(DotType, true);
        var sqTxt = SquareType.GetComponentInChildren<TextMeshProUGUI>();
        var dotTxt = DotType.GetComponentInChildren<TextMeshProUGUI>();
        sqTxt.color = Color.black;
        dotTxt.color = Color.white;

        // Dot grids hide the line object and set the overlay opacity to 0.
        app.gridManager.GridLines.gameObject.SetActive(false);
        app.gridManager.mshrenderer.material = DotGridMat;
        app.gridManager.ApplyTextureOffset(GridManager.Offset_DotGrid);

        if (app.overlayManager != null)
        {
            app.overlayManager.GridSlider.value = 0f;
            app.overlayManager.UpdateGridOpacity();
            app.overlayManager.gridType = "Dot";

        }


        app.gridManager.UpdateGrid();
        app.gridManager.isSqaure = false;
        app.gridManager.isDot = true;
    }

    /// <summary>
    /// Reapplies the type the grid manager reports; anything not marked square, including neither
    /// flag set, is treated as dot.
    /// </summary>
    public void RetreiveGridData()
    {
        if (app.gridManager != null)
        {

            if (app.gridManager.isSqaure)
            {
                SetSquareGrid();
            }
            else
                SetDotGrid();
        }

    }
    //-----------------------------------------------------------
    //Grid UI
    public void UpdateGridButtons()
    {
        SetButtonState(NormalSize, currentResolution == GridResolution.Standard);
        SetButtonState(FineSize, currentResolution == GridResolution.Fine);
        SetButtonState(UltraFineSize, currentResolution == GridResolution.UltraFine);
    }

    /// <summary>
    /// The current size button is disabled with a white label; this expects both a Button and a
    /// label on the object.
    /// </summary>
    void SetButtonState(GameObject buttonObj, bool selected)
    {
        var button = buttonObj.GetComponent<Button>();
        var text = buttonObj.GetComponentInChildren<TextMeshProUGUI>();

        button.interactable = !selected;
        text.color = selected ? Color.white : Color.black;
    }

    /// <summary>
    /// Unlike SetButtonState, every part is optional: a null object, a missing Button, a missing
    /// "Icon" child or a missing label is skipped.
    /// </summary>
    void SetGridTypeButtonState(GameObject buttonObj, bool selected)
    {
        if (buttonObj == null) return;

        // Toggle button interactability
        var button = buttonObj.GetComponent<Button>();
        if (button != null)
            button.interactable = !selected;

        // Try to find and color the "Icon" child
        var iconTransform = buttonObj.transform.Find("Icon");
        if (iconTransform != null)
        {
            var iconImg = iconTransform.GetComponent<Image>();
            if (iconImg != null)
                iconImg.color = selected ? Color.white : Color.black;
        }

        // Try to find and color the TextMeshProUGUI (even if inactive)
        var text = buttonObj.GetComponentInChildren<TextMeshProUGUI>(true);
        if (text != null)
            text.color = selected ? Color.white : Color.black;
    }

}
