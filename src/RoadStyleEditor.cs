/*
 * Drives a road-editing panel for one selected road whose RoadScript comes from the style editor's
 * target. Init reads that road's name, style and enclosure state into the panel: preview sprites,
 * which style button is selected, and the enclose toggle. After that, the style buttons ask
 * RoadTool to restyle the road, and the enclose toggle switches its enclosure. Every restyle
 * replaces targetRoad with the component on the object RoadTool returns, so later actions act on
 * that object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoadStyleEditor : MonoBehaviour
{
    [Header("Preview Icons")]
    public Image defaultIcon;
    public Image tarmacIcon;
    public Image brickIcon;

    [Header("StyleButtons")]
    public Button DefaultBttn;
    public Button TarmacButton;
    public Button BrickButton;

    [Header("Indicators")]
    public GameObject DefaultInd;
    public GameObject TarmacInd;
    public GameObject BrickInd;

    [Header("")]
    public Toggle EncloseToggle;

    [Header("Scripts")]

    public StyleEditor styleEditor;
    public RoadToolSelector roadtoolSelector;
    public RoadScript targetRoad;
    RoadTool roadTool;
    ShapeEditorScript shapeEditor;

    /// <summary>
    /// SetPreviewIcons runs before roadTool is looked up. This works only because it calls the
    /// style setters with false, which skips the roadTool call.
    /// </summary>
    public void Init()
    {
        SetPreviewIcons();
        roadTool = FindFirstObjectByType<RoadTool>();
        shapeEditor = styleEditor.gameObject.GetComponent<ShapeEditorScript>();

        shapeEditor.ShowShapeEditor(false);

        shapeEditor.Tab_Text.text = "Edit Road";
        shapeEditor.ResetUI();
    }

    #region Style Selector
    /// <summary>
    /// With Set false, only the buttons and indicators are updated. With Set true, RoadTool also
    /// applies the style to targetRoad. The Tarmac and Brick versions below follow the same steps.
    /// </summary>
    public void SetStyleDefault(bool Set = true)
    {
        if (targetRoad != null)
        {
            SetOptionSelected(DefaultBttn);
            // Must come after SetOptionSelected, which hides every indicator.
            DefaultInd.SetActive(true);

            if(Set == true)
            {
                GameObject roadOBJ = roadTool.ChangeRoadStyle(targetRoad.gameObject, RoadToolSelector.RoadStyle.Default);
                // Retargets to the object RoadTool returns, so later style changes and
                // ToggleEnclose act on it.
                targetRoad = roadOBJ.GetComponent<RoadScript>();
            }
        }
    }

    public void SetStyleTarmac(bool Set = true)
    {
        if (targetRoad != null)
        {
            SetOptionSelected(TarmacButton);
            TarmacInd.SetActive(true);

            if (Set == true)
            {
                GameObject roadOBJ = roadTool.ChangeRoadStyle(targetRoad.gameObject, RoadToolSelector.RoadStyle.Tarmac);
                targetRoad = roadOBJ.GetComponent<RoadScript>();
            }
        }
    }

    public void SetStyleBrick(bool Set = true)
    {
        if (targetRoad != null)
        {
            SetOptionSelected(BrickButton);
            BrickInd.SetActive(true);

            if (Set == true)
            {
                GameObject roadOBJ = roadTool.ChangeRoadStyle(targetRoad.gameObject, RoadToolSelector.RoadStyle.Brick);
                targetRoad = roadOBJ.GetComponent<RoadScript>();
            }
        }
    }


    /// <summary>
    /// Puts the three buttons into a one-selected state: it enables all of them, hides all
    /// indicators, then disables the chosen button. The caller shows the matching indicator
    /// afterwards.
    /// </summary>
    void SetOptionSelected(Button SelectedButton)
    {
        DefaultBttn.interactable = true;
        TarmacButton.interactable = true;
        BrickButton.interactable = true;

        DefaultInd.SetActive(false);
        TarmacInd.SetActive(false);
        BrickInd.SetActive(false);

        SelectedButton.interactable = false;
    }
    #endregion

    /// <summary>
    /// Fills the three preview icons for the road's shape, marks its current style, and syncs the
    /// enclose toggle. It does nothing when styleEditor is unset.
    /// </summary>
    void SetPreviewIcons()
    {
        if (styleEditor != null)
        {
            targetRoad = styleEditor.target.GetComponent<RoadScript>();

            string name = targetRoad.name;

            // Remove any suffix like "_T", "_B", "_D" from the name
            string searchName = name;
            // Strips a two-character style suffix so each shape matches one case. For example,
            // "Road_Straight_T" becomes "Road_Straight", and "Road_T_Junction_B" becomes
            // "Road_T_Junction".
            if (name.EndsWith("_T") || name.EndsWith("_B") || name.EndsWith("_D"))
            {
                searchName = name.Substring(0, name.Length - 2);
            }

            switch (searchName)
            {
                case "Road_Straight":
                    defaultIcon.sprite = roadtoolSelector.straightDefaultIcon;
                    tarmacIcon.sprite = roadtoolSelector.straightTarmacIcon;
                    brickIcon.sprite = roadtoolSelector.straightBrickIcon;
                    break;
                case "Road_T_Junction":
                    defaultIcon.sprite = roadtoolSelector.tJunctionDefaultIcon;
                    tarmacIcon.sprite = roadtoolSelector.tJunctionTarmacIcon;
                    brickIcon.sprite = roadtoolSelector.tJunctionBrickIcon;
                    break;
                case "Road_bend_90":
                    defaultIcon.sprite = roadtoolSelector.bend90DefaultIcon;
                    tarmacIcon.sprite = roadtoolSelector.bend90TarmacIcon;
                    brickIcon.sprite = roadtoolSelector.bend90BrickIcon;
                    break;
                case "Road_bend_45":
                    defaultIcon.sprite = roadtoolSelector.bend45DefaultIcon;
                    tarmacIcon.sprite = roadtoolSelector.bend45TarmacIcon;
                    brickIcon.sprite = roadtoolSelector.bend45BrickIcon;
                    break;
                case "Cross_Intersection_Road":
                    defaultIcon.sprite = roadtoolSelector.crossroadDefaultIcon;
                    tarmacIcon.sprite = roadtoolSelector.crossroadTarmacIcon;
                    brickIcon.sprite = roadtoolSelector.crossroadBrickIcon;
                    break;
                // Unknown shapes keep whatever sprites the icons already had.
                default:
                    Debug.LogWarning($"No icon settings found for road type: {searchName}");
                    break;
            }

            int style = (int)targetRoad.style;

            // Re-enables all buttons first, so a style value outside 0–2 leaves every button
            // enabled and the indicators unchanged.
            DefaultBttn.interactable = true;
            TarmacButton.interactable = true;
            BrickButton.interactable = true;

            switch (style)
            {
                // The numeric style maps as 0 to Tarmac, 1 to Default and 2 to Brick.
                case 0:
                    SetStyleTarmac(false);
                    break;
                case 1:
                    SetStyleDefault(false);
                    break;
                case 2:
                    SetStyleBrick(false);
                    break;
            }

            // Enclosure state is read from whether the road's enclosureParent object is active.
            if (targetRoad.enclosureParent.gameObject.activeSelf)
            {
                // SetIsOnWithoutNotify updates the toggle without invoking its onValueChanged
                // listeners.
                EncloseToggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                EncloseToggle.SetIsOnWithoutNotify(false);
            }
        }
    }

    /// <summary>
    /// Passes the toggle's current state to the road's SetEnclosed. It does nothing when no road is
    /// targeted.
    /// </summary>
    public void ToggleEnclose()
    {
        if (targetRoad != null)
        {
            if (EncloseToggle.isOn)
            {
                targetRoad.SetEnclosed(true);
            }
            else
            {
                targetRoad.SetEnclosed(false);
            }
        }
    }
}
