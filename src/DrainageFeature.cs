/*
 * Lets the user place drain pieces on a grid. SelectAco turns on placement, and LateUpdate then
 * spawns a semi-transparent ghost copy that follows the world cursor each frame. A left click
 * fixes the ghost at full opacity, and a new ghost is spawned on the next frame. Q and E rotate
 * the ghost, and Return ends placement and destroys any leftover ghost. Start must have cached the
 * scene managers before SelectAco runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DrainageFeature : MonoBehaviour
{
   
    public GameObject AcoPrefab;
    public Transform DrainsParent;


    private bool isAcoSelected;
    public bool isPlacingObject;
    /// <summary>
    /// Set when a ghost is spawned and cleared on placement or stop, so LateUpdate spawns only one
    /// ghost while Obj is set.
    /// </summary>
    private bool iscreated;

    [Header("CurrentOBJ")]
    public GameObject Obj; 

    private GridManager grid;
    private CursorManager cursorManager;
    private Toolbar tb;
    HelperTextScript helpPrompt;
    InterfaceManager interfaceManager;
    private void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        tb = FindFirstObjectByType<Toolbar>();
        helpPrompt = FindFirstObjectByType<HelperTextScript>();
        interfaceManager = FindFirstObjectByType<InterfaceManager>();
    }

    #region AddingItems
    //Aco
    public void SelectAco()
    {
        isAcoSelected = true;
        isPlacingObject = true;
        iscreated = false;
        StartCoroutine(EditMode());
    }
    IEnumerator EditMode()
    {
        // isAcoSelected is already true during this delay, so LateUpdate can spawn the ghost
        // before edit mode and square snapping begin.
        yield return new WaitForSeconds(.2f);
        grid.SnapToSquareMode();
        interfaceManager.EnterEditMode("Placing Aco", false, false, false);
        helpPrompt.AddHelpText(
                new KeyValuePair<Sprite, string>(helpPrompt.LeftMouseButton, "[Place Aco]"),
                new KeyValuePair<Sprite, string>(helpPrompt.RotateKey, "[Rotate Aco]"),
                new KeyValuePair<Sprite, string>(helpPrompt.EnterKey, "[Cancel Aco]"));
        // Reset to true in StopPlacing.
        helpPrompt.active = false;
    }

    public void LateUpdate()
    {
        if (isAcoSelected)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                StopPlacing();
            }

            // After a placement Obj is null and iscreated is false, so the next frame spawns a
            // fresh ghost while placement mode lasts.
            if (Obj == null && !iscreated)
            {
                CreateGhostOBJ(AcoPrefab);
            }
            else if (Obj != null)
            {
                Obj.transform.localPosition = cursorManager.worldCursor.transform.localPosition;

                if (Input.GetMouseButtonDown(0))
                {
                    PlaceGameObject();
                    helpPrompt.HighlightPrompt(helpPrompt.LeftMouseButton, true);
                }
            }
        }
        if (isPlacingObject && Obj != null)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                // Each press turns the ghost 45 degrees about the view axis; eight presses make a
                // full turn.
                RotateObject(45f);
                helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                RotateObject(-45f);
                helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
            }
        }
    }

    private void StopPlacing()
    {
        isAcoSelected = false;
        iscreated = false;
        isPlacingObject = false;

        helpPrompt.active = true;
        helpPrompt.ClearHelpTexts(true);
        interfaceManager.ExitEditMode();
        grid.DefaultSnapMode();

        if (Obj != null)
        {
            Destroy(Obj);
        }
    }

    private void CreateGhostOBJ(GameObject prefab)
    {
        iscreated = true;
        Obj = Instantiate(prefab, cursorManager.worldCursor.transform.localPosition, Quaternion.identity, DrainsParent.transform);
        Obj.gameObject.name = prefab.name + "(ghost)";

        // 0.4 alpha marks the unplaced ghost; PlaceGameObject restores 1.0.
        SetAcoAlpha(.4f);
    }

    public void PlaceGameObject()
    {
        // SetAcoAlpha reads Obj, so it must run before Obj is cleared; this local keeps the placed
        // piece reachable afterwards.
        GameObject placedObject = Obj;

        SetAcoAlpha(1.0f);
        Obj = null;

        placedObject.gameObject.name = "Aco";
        iscreated = false;
        // Lets the placed piece receive UI pointer events.
        placedObject.GetComponent<Image>().raycastTarget = true;

        AcoScript script = placedObject.GetComponent<AcoScript>();

        if (script != null)
        {
            script.Point.gameObject.SetActive(true);
            // Default snapping is restored here only when the piece has an AcoScript.
            grid.DefaultSnapMode();
        }
    }

    private void RotateObject(float amount)
    {
        if (Obj != null)
            Obj.transform.Rotate(Vector3.forward, amount);
    }
    void SetAcoAlpha(float alpha)
    {
        if (Obj != null)
        {
            // Opacity is changed on the Button's target graphic, which must be an Image.
            Image image = Obj.GetComponent<Button>().targetGraphic as Image;
            Color color = image.color;
            color.a = alpha;
            image.color = color;
        }
    }
    #endregion
}
