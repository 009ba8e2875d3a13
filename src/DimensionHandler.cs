/*
 * Passes select, deselect and hover events from this object to the DimensionScript on its parent.
 * While selected, it registers itself as PanScript's interacting object and sets PlotTool's
 * override. Start must run before these calls.
 */
using System.Linq;
using UnityEngine;

public class DimensionHandler : MonoBehaviour
{
    private DimensionScript dimensionScript;
    private PanScript panScript;
    private PlotTool plotTool;

    public void Start()
    {
        // A missing parent makes this throw.
        dimensionScript = transform.parent.GetComponent<DimensionScript>();

        panScript = FindFirstObjectByType<PanScript>();
        plotTool = FindFirstObjectByType<PlotTool>();
    }

    public void Select()
    {
        panScript.InteractingObj = this.gameObject;
        plotTool.PlotInteractOverride = true;
        dimensionScript.Select();
    }

    public void Deselect()
    {
        // The claim is cleared only if this object still holds it, so another object's claim
        // stays.
        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }

        // The override is cleared even when another object holds the claim.
        plotTool.PlotInteractOverride = false;
        dimensionScript.Deselect();
    }

    public void Hover()
    {
        dimensionScript.Hover();
    }

    public void HoverExit()
    {
        dimensionScript.HoverExit();
    }
}
