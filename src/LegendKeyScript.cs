using DrainPlan;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;


// This script is attached to each of the elements/objects in the legend. All draggable parts will contain the script
// Controls the dragging transform and switches draggable items in the list
public class LegendKeyScript : MonoBehaviour
{
    // These are the prompts in the key will pop up and down when an item is dragged above or below it. 
    [Header("")]
    public GameObject AbovePrompt;
    public GameObject BelowPrompt;
    public GameObject actionBar;

    [Header("")]
    public Image Icon;
    public TMP_InputField KeyText;

    [Header("ButtonImage")]
    public Image ButtonImage;

    [Header("Misc")]
    public GameObject dragEffectContainer;

    [Header("Reorder Buttons")]
    public GameObject MoveUpButton;
    public GameObject MoveDownButton;

    public GameObject Area;

    // store bounds of object
    Rect thisBounds;
    Rect areaBounds;

    // store position of mouse
    Vector3 offset; // offset of mouse position from the transform
    Vector3 mousePos;

    RectTransform thisrect;
    public RectTransform areaRectTransform;

    public GameObject ChangeIconButton;

    [HeaderAttribute("Custom Naming")]
    [SerializeField] string defaultLabel;
    [SerializeField] bool hasCustomLabel = false;

    public string DefaultLabel => defaultLabel;
    public bool HasCustomLabel => hasCustomLabel;

    GridLayoutGroup gridlayoutgroup;
    Canvas canvas;
    LegendScript legendscript;
    ExportModeManager exportMngr;

    bool isDragging;
    Color IconCol;

    public void Start()
    {
        // Initialising all the components at the start of the program
        canvas = GetComponent<Canvas>();
        // The key is expected to sit two levels below the LegendScript object; any other nesting
        // leaves legendscript null and the drag loop throws.
        legendscript = transform.parent.transform.parent.GetComponent<LegendScript>();

        if (KeyText != null)
        {
            KeyText.lineType = TMP_InputField.LineType.SingleLine;
            // Removing before adding keeps a second Start call from registering the handler twice.
            KeyText.onValueChanged.RemoveListener(OnLabelChanged);
            KeyText.onValueChanged.AddListener(OnLabelChanged);
        }

        // Initialise the "Area" which determines the area where you can drag the item around
        Area = transform.parent.gameObject;
        areaRectTransform = Area.GetComponent<RectTransform>();

        thisrect = GetComponent<RectTransform>();

        // calculate rect and mousepos
        CalculateBounds();

        // Forcing hasChanged makes the first Update recompute bounds once layout has settled,
        // since bounds taken in Start may predate layout.
        areaRectTransform.hasChanged = true;

        // initiate exportModeManager (in playmode only)
        exportMngr = FindFirstObjectByType<ExportModeManager>();

        // init color variables
        colblock = GetComponent<UnityEngine.UI.Button>().colors;

        if (dragEffectContainer != null)
        {
            dragEffectContainer.SetActive(false);
        }

        RefreshMoveButtons();
        IconCol = Icon.color;

    }

    public void Update()
    {
        // MOUSE POSITION COORDINATES
        mousePos = Input.mousePosition;

        // Keyboard navigation between legend key labels.
        if (KeyText != null && KeyText.isFocused && Input.GetKeyDown(KeyCode.Tab))
        {
            // Shift+Tab walks backwards through the list, plain Tab forwards; both wrap at the
            // ends.
            bool goBackwards = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            FocusAdjacentLegendKey(goBackwards ? -1 : 1);
            // Returning skips the drag handling for this frame so the key that just lost focus is
            // not moved on the same keypress.
            return;
        }

        if (isDragging)
        {
            // MOVE ITEM FOLLOW MOUSE
            Vector3 newPosition = mousePos + offset;
            // Only the vertical axis follows the mouse; x is pinned to the key's current position
            // so keys stay in their column.
            newPosition.x = this.gameObject.transform.position.x;

            // Clamp the item's Y position to be within the area
            newPosition.y = Mathf.Clamp(newPosition.y, areaBounds.yMin, areaBounds.yMax);
            this.gameObject.transform.position = newPosition;

            bool highlighted = false;
            // PROMPT TEXT CHECK IF OVER OTHER ITEM
            // Check if this item overlap with other items in the legend
            for (int i = 0; i < legendscript.LegendList.Count; i++)
            {
                GameObject item = legendscript.LegendList[i];

                if (item != this.gameObject)
                {
                    // Get the RectTransform component of the item
                    RectTransform itemrectTransform = item.GetComponent<RectTransform>();
                    Rect itemRect = GetWorldBounds(itemrectTransform);

                    if (itemRect.Contains(newPosition))
                    {
                        // Access and manage the "AbovePrompt" and "BelowPrompt" CHILD GAME OBJECT in the other legend key
                        LegendKeyScript otherLegendKeyScript = item.GetComponent<LegendKeyScript>();

                        // Special case for the bottom-most key of the list 
                        if (i == legendscript.LegendList.Count - 1) //last key in list
                        {
                            // Calculate the middle of the key to determine whether to show Above or Below prompt
                            float middleY = (itemRect.yMin + itemRect.yMax) / 2;
                            if (newPosition.y < middleY)
                            {
                                otherLegendKeyScript.AbovePrompt.SetActive(false);
                                otherLegendKeyScript.BelowPrompt.SetActive(true);
                            }
                            else
                            {
                                otherLegendKeyScript.AbovePrompt.SetActive(true);
                                otherLegendKeyScript.BelowPrompt.SetActive(false);
                            }
                        }
                        else
                        {
                            // Get the middle of the key cursor is hovering over
                            float cursorPosWithinHoverKey = newPosition.y - itemRect.yMin;

                            // HalfKeyHeight = TotalSize / 2
                            Vector3 halfKeyHeight = itemRect.size / 2;
                            if (cursorPosWithinHoverKey < halfKeyHeight.y)
                            {
                                otherLegendKeyScript.AbovePrompt.SetActive(false);
                                otherLegendKeyScript.BelowPrompt.SetActive(true);
                            }
                            else
                            {
                                otherLegendKeyScript.AbovePrompt.SetActive(true);
                                otherLegendKeyScript.BelowPrompt.SetActive(false);
                            }
                        }
                        highlighted = true;

                    }
                    else
                    {
                        // Get the legend key component of 'item'
                        LegendKeyScript legendKey = item.GetComponent<LegendKeyScript>();

                        // To ensure any key under the mouse is not covered
                        if (legendKey != null)
                        {
                            legendKey.AbovePrompt.SetActive(false);
                            legendKey.BelowPrompt.SetActive(false);
                        }
                    }
                }
            }

            // When the pointer is over no other key, every prompt is cleared, including any left
            // on from the previous frame.
            if (!highlighted)
            {
                foreach (var item in legendscript.LegendList)
                {
                    LegendKeyScript legendKey = item.GetComponent<LegendKeyScript>();
                    if (legendKey != null)
                    {
                        legendKey.AbovePrompt.SetActive(false);
                        legendKey.BelowPrompt.SetActive(false);
                    }
                }
            }
        }

        // update bounds if the areaRectTransform has changed
        if (areaRectTransform.hasChanged || thisrect.hasChanged)
        {
            // update bounds
            CalculateBounds();
            areaRectTransform.hasChanged = false;
            thisrect.hasChanged = false;
        }
    }

    public void MoveKeyUp()
    {
        MoveKeyByVisualList(-1);
    }

    public void MoveKeyDown()
    {
        MoveKeyByVisualList(1);
    }

    void MoveKeyByVisualList(int direction)
    {
        if (legendscript == null || legendscript.LegendList == null)
        {
            return;
        }

        int currentIndex = legendscript.LegendList.IndexOf(this.gameObject);
        // A key that is not in LegendList is ignored rather than inserted.
        if (currentIndex < 0)
        {
            return;
        }

        int newIndex = currentIndex + direction;
        // Out of range means the key is already first or last; the buttons are refreshed so the
        // disabled direction is hidden.
        if (newIndex < 0 || newIndex >= legendscript.LegendList.Count)
        {
            RefreshMoveButtons();
            return;
        }

        // Remove then insert at the target index swaps with the neighbour because the list shrinks
        // by one before insertion.
        legendscript.LegendList.RemoveAt(currentIndex);
        legendscript.LegendList.Insert(newIndex, this.gameObject);

        // The list is the source of order; ApplyLegendOrder must run before the layout pass so the
        // layout sees the new sibling order.
        legendscript.ApplyLegendOrder();
        legendscript.ScheduleLegendLayout();
    }

    public void RefreshMoveButtons()
    {
        if (legendscript == null || legendscript.LegendList == null)
        {
            return;
        }

        int currentIndex = legendscript.LegendList.IndexOf(this.gameObject);
        int lastIndex = legendscript.LegendList.Count - 1;

        bool canMoveUp = currentIndex > 0;
        // A key missing from the list (index -1) shows neither button.
        bool canMoveDown = currentIndex >= 0 && currentIndex < lastIndex;

        if (MoveUpButton != null)
        {
            MoveUpButton.SetActive(canMoveUp);
        }

        if (MoveDownButton != null)
        {
            MoveDownButton.SetActive(canMoveDown);
        }
    }



    // If mouse hovers over the item, make the action bar visible
    public void Hover()
    {
        if (isDragging) return;

        // The icon can be changed only on keys whose label is exactly "Custom".
        if (KeyText.text == "Custom")
        {
            ChangeIconButton.SetActive(true);
        }

        // isHovering is set false while over a key and true on exit, the inverse of what the name
        // suggests.
        exportMngr.isHovering = false;
        actionBar.gameObject.SetActive(true);
    }

    public void HoverExit()
    {
        if (isDragging) return;

        if (ChangeIconButton.activeSelf)
        {
            ChangeIconButton.SetActive(false);
        }

        // isDragging is already known false from the early return, so this branch always runs.
        if (!isDragging)
        {
            exportMngr.isHovering = true;
        }

        actionBar.gameObject.SetActive(false);

    }


    private void CalculateBounds()
    {
        // Calculate the bounds of the area to determine where keys can be dragged on screen
        thisBounds = GetWorldBounds(thisrect);
        areaBounds = GetWorldBounds(areaRectTransform);

        // Mouse offset is set to OBJECTPOS - MOUSEPOS
        offset = this.gameObject.transform.position - mousePos;
    }

    // Function to get the world boundaries of a RectTransform
    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        // Get the world corners of the RectTransform
        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners);

        // Calculate the minimum and maximum points in world space
        Vector2 worldMin = RectTransformUtility.WorldToScreenPoint(null, worldCorners[0]);
        Vector2 worldMax = RectTransformUtility.WorldToScreenPoint(null, worldCorners[2]);

        // Construct a Rect representing the world boundaries
        return new Rect(worldMin.x, worldMin.y, worldMax.x - worldMin.x, worldMax.y - worldMin.y);
    }

    public void RemoveKey(GameObject key)
    {
        LegendKeyScript script = key.GetComponent<LegendKeyScript>();
        if (script == null) return;

        Image icon = script.Icon;
        // A missing sprite yields an empty name, which falls through to the Styles and Assets
        // removal.
        string k = icon.sprite != null ? icon.sprite.name : "";
        Color col = icon.color;

        // The sprite named "Icon" is stored under the key "AddBranchCircle", so removal maps it
        // back.
        if (k == "Icon")
        {
            k = "AddBranchCircle";
        }

        if (k == "DefaultLine" || k == "DashedLine" || k == "DottedLine" || k == "DashDottedLine")
        {
            // Line styles are keyed by type and colour together, so two lines of one type but
            // different colours are separate entries.
            LineType type = k switch
            {
                "DefaultLine" => LineType.Default,
                "DashedLine" => LineType.Dashed,
                "DottedLine" => LineType.Dotted,
                "DashDottedLine" => LineType.Hybrid,
                _ => LineType.Default
            };

            // A removed key's entry stays, empty, so configuring the legend again leaves it out.
            string uniqueKey = legendscript.GetKeyForLineStyle(type, col);
            legendscript.LineTypes[uniqueKey] = null;
        }
        else if (legendscript.Styles.ContainsKey(k))
        {
            legendscript.Styles[k] = null;
        }
        else if (legendscript.Assets.ContainsKey(k))
        {
            legendscript.Assets[k] = null;
        }

        // The key leaves the list before layout runs and is destroyed last, so no layout pass sees
        // a destroyed object.
        legendscript.LegendList.Remove(key);

        legendscript.ApplyLegendOrder();
        legendscript.ScheduleLegendLayout();

        Destroy(key);
    }

    ColorBlock colblock;

    public void InitialiseLabel(string generatedLabel)
    {
        // A null label becomes empty so later comparisons against defaultLabel never meet null.
        defaultLabel = generatedLabel ?? "";
        hasCustomLabel = false;

        if (KeyText != null)
        {
            // SetTextWithoutNotify avoids OnLabelChanged, which would otherwise recompute
            // hasCustomLabel.
            KeyText.SetTextWithoutNotify(defaultLabel);
        }
    }

    public void SetImportedLabel(string generatedLabel, string savedLabel, bool savedHasCustomLabel)
    {
        defaultLabel = generatedLabel ?? "";

        // A blank saved label falls back to the generated one.
        string displayedLabel = string.IsNullOrWhiteSpace(savedLabel)
            ? defaultLabel
            : savedLabel;

        // A label counts as custom if it was saved that way or if it differs from the current
        // generated label, for example after the generated name changed.
        hasCustomLabel = savedHasCustomLabel || displayedLabel != defaultLabel;

        if (KeyText != null)
        {
            KeyText.SetTextWithoutNotify(displayedLabel);
        }
    }

    public void OnLabelChanged(string value)
    {
        // Typing text identical to the generated label clears the custom flag again.
        hasCustomLabel = value != defaultLabel;
    }

    public void ResetLabel()
    {
        hasCustomLabel = false;

        if (KeyText != null)
        {
            KeyText.SetTextWithoutNotify(defaultLabel);
        }
    }

    void FocusNextLegendKey()
    {
        if (legendscript == null || legendscript.LegendList == null || legendscript.LegendList.Count == 0)
        {
            return;
        }

        int currentIndex = legendscript.LegendList.IndexOf(this.gameObject);
        if (currentIndex < 0)
        {
            return;
        }

        int nextIndex = currentIndex + 1;
        if (nextIndex >= legendscript.LegendList.Count)
        {
            nextIndex = 0;
        }

        GameObject nextKeyObject = legendscript.LegendList[nextIndex];
        if (nextKeyObject == null)
        {
            return;
        }

        LegendKeyScript nextKeyScript = nextKeyObject.GetComponent<LegendKeyScript>();
        if (nextKeyScript == null || nextKeyScript.KeyText == null)
        {
            return;
        }

        KeyText.DeactivateInputField();

        UnityEngine.EventSystems.EventSystem currentEventSystem =
            UnityEngine.EventSystems.EventSystem.current;

        currentEventSystem?.SetSelectedGameObject(nextKeyScript.KeyText.gameObject);
        nextKeyScript.KeyText.Select();
        nextKeyScript.KeyText.ActivateInputField();
        // The caret and selection are set to the text end so typing appends instead of replacing a
        // selected label.
        nextKeyScript.KeyText.caretPosition = nextKeyScript.KeyText.text.Length;
        nextKeyScript.KeyText.selectionAnchorPosition = nextKeyScript.KeyText.text.Length;
        nextKeyScript.KeyText.selectionFocusPosition = nextKeyScript.KeyText.text.Length;
    }

    void FocusAdjacentLegendKey(int direction)
    {
        if (legendscript == null || legendscript.LegendList == null || legendscript.LegendList.Count == 0)
        {
            return;
        }

        int currentIndex = legendscript.LegendList.IndexOf(this.gameObject);
        if (currentIndex < 0)
        {
            return;
        }

        // Wraps around: forward from the last key goes to index 0, backward from the first goes to
        // Count - 1.
        int targetIndex = currentIndex + direction;

        if (targetIndex >= legendscript.LegendList.Count)
        {
            targetIndex = 0;
        }
        else if (targetIndex < 0)
        {
            targetIndex = legendscript.LegendList.Count - 1;
        }

        GameObject targetKeyObject = legendscript.LegendList[targetIndex];

        if (targetKeyObject == null)
        {
            return;
        }

        LegendKeyScript targetKeyScript = targetKeyObject.GetComponent<LegendKeyScript>();

        if (targetKeyScript == null || targetKeyScript.KeyText == null)
        {
            return;
        }

        // The current field is deactivated first so two input fields are never active at once.
        KeyText.DeactivateInputField();

        UnityEngine.EventSystems.EventSystem currentEventSystem =
            UnityEngine.EventSystems.EventSystem.current;

        currentEventSystem?.SetSelectedGameObject(targetKeyScript.KeyText.gameObject);
        targetKeyScript.KeyText.Select();
        targetKeyScript.KeyText.ActivateInputField();

        int newCaretPosition = targetKeyScript.KeyText.text.Length;

        targetKeyScript.KeyText.caretPosition = newCaretPosition;
        targetKeyScript.KeyText.selectionAnchorPosition = newCaretPosition;
        targetKeyScript.KeyText.selectionFocusPosition = newCaretPosition;
    }
}
