using UnityEngine;
#pragma warning disable 414

/// <summary>
/// Lets a placed object be selected, dragged with the world cursor, resized from its scale points
/// and deleted with the Delete key.
/// </summary>
public class ObjEditScript : MonoBehaviour
{
    private bool iselected = false;
    private bool isDragging = false;
    private bool isScaling = false;
    public GameObject ScalePoints;
    private GridManager grid;
    private CursorManager cursorManager;
    private PenCanvas pencanvas; // Reference to the Pen Canvas
    private AssetTool assetTool; // Reference to the Asset Tool
    private SelectionManager selectionManager;
    private ObjectSelectManager objectSelectManager;
    private PanScript panScript;
    private Vector3 initialCursorPos;
    private Vector2 initialSizeDelta;
    private Vector2 originalPivot;
    private Vector3 previousPosition;

    void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>(); // Find the Pen Canvas
        assetTool = FindFirstObjectByType<AssetTool>(); // Find the Asset Tool
        selectionManager = FindFirstObjectByType<SelectionManager>(); // Find the Selection Manager
        panScript = FindFirstObjectByType<PanScript>();

        // Subscribe to the event to detect clicks outside
        pencanvas.OnPenCanvasLeftClickEvent += Deselect; // Deselect when the Pen Canvas is clicked

        initialSizeDelta = GetComponent<RectTransform>().sizeDelta;
        originalPivot = GetComponent<RectTransform>().pivot;

        // Start with Scale Points deactivated
        if (ScalePoints != null)
        {
            ScalePoints.SetActive(false);
        }

        iselected = false;
    }
    public void Select()
    {
        // Selection only happens in object-select mode and when the asset tool is not placing new
        // objects.
        if (!assetTool.isInCreateMode && selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            iselected = true;
            objectSelectManager.Selected = this.gameObject;
            if (ScalePoints != null)
            {
                ScalePoints.SetActive(true);
            }
        }
    }
    public void Deselect()
    {
        if (iselected)
        {
            iselected = false;
            if (objectSelectManager.Selected == this.gameObject)
            {
                objectSelectManager.Selected = null;
            }
            if (ScalePoints != null)
            {
                ScalePoints.SetActive(false);
            }
        }
    }
    public void Drag()
    {
        if (selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            // Claiming InteractingObj marks this object as the one the pan script is interacting
            // with for the whole drag.
            panScript.InteractingObj = gameObject;
            isDragging = true;

            // Set the cursor mode to 'move'
            cursorManager.Move();

            // Capture the initial position of the cursor and the element
            initialCursorPos = cursorManager.worldCursor.transform.localPosition;

            // The drag offset is measured from this start point: new position = start position +
            // cursor movement since the press.
            previousPosition = transform.localPosition;
        }
    }


    public void Drop()
    {
        if(panScript.InteractingObj==gameObject)
        {
            panScript.InteractingObj=null;
        }
        isDragging = false;

        // Reset the cursor to default after dropping
        cursorManager.Default();
    }
    public void ScaleDrag()
    {
    isScaling = true;
    initialCursorPos = cursorManager.worldCursor.transform.localPosition;
    }
    public void ScaleDrop()
    {
    isScaling = false;
    }

    public void Hover()
    {
        panScript.InteractingObj = gameObject;
    }

    public void HoverExit()
    {
        // Only clear if THIS object is the one holding the lock AND it's not currently being dragged
        if (panScript.InteractingObj == gameObject && !isDragging)
        {
            panScript.InteractingObj = null;
        }
    }
    public void Update()
    {
        if (iselected && Input.GetKeyDown(KeyCode.Delete))
        {
            // An object named "Button" is a child handle, so its parent is deleted instead.
            if (gameObject.name == "Button")
            {
                Destroy(gameObject.transform.parent.gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        if (isDragging)
        {
            // Calculate the cursor movement since the last update
            Vector3 cursorDelta = cursorManager.worldCursor.transform.localPosition - initialCursorPos;

            // Update the position of THIS object based on cursor movement
            transform.localPosition = (previousPosition + cursorDelta);
            
            // When the parent builds a mesh from its children, moving this point rebuilds that
            // mesh, but only when the position actually changed.
            if(transform.parent.gameObject.GetComponent<LineGenerator>()!=null)
            {
                if(transform.localPosition != previousPosition)
                {
                transform.parent.gameObject.GetComponent<LineGenerator>().GenerateMesh();
                previousPosition = transform.localPosition;
                initialCursorPos = cursorManager.worldCursor.transform.localPosition;
                }
            }
        }
         if (isScaling)
        {
            // Scale the object proportionally based on cursor movement
            Vector3 directionToCursor = cursorManager.worldCursor.transform.position - transform.position;
            float distanceFromCenter = directionToCursor.magnitude;

            // Map the distance from the cursor to a valid scaling factor
            float targetDiagonal = Mathf.Lerp(5f, 1000f, distanceFromCenter / 250f);
            Vector2 currentSize = GetComponent<RectTransform>().sizeDelta;

            // Calculate the scale factor
            float scaleFactor = targetDiagonal / (2f * Mathf.Max(currentSize.x, currentSize.y));
            Vector2 targetSize = currentSize * scaleFactor;

            // Clamp the size
            targetSize = new Vector2(
                Mathf.Clamp(targetSize.x, 5f, 1000f),
                Mathf.Clamp(targetSize.y, 5f, 1000f)
            );

            // Update the sizeDelta for proportional resizing
            GetComponent<RectTransform>().sizeDelta = targetSize;

            // Update the initial cursor position for the next frame
            initialCursorPos = cursorManager.worldCursor.transform.position;
        }
    }

    private void OnDestroy()
    {
        UnsubscribeFromPenCanvasEvent();
    }
    private void UnsubscribeFromPenCanvasEvent()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect; // Deselect when the Pen Canvas is clicked
        }
    }
}
