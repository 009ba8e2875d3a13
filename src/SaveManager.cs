using UnityEngine;

/// <summary>
/// Saves and loads the drawing as a .drainage file. Sits on the canvas root beside
/// SaveBuildManager, which reads the prefabs and parents held here.
/// </summary>
public class SaveManager : MonoBehaviour
{
    [Header("State")]
    public bool hasUnsavedChanges;
    /// <summary>
    /// The saveVersion of the file being loaded; empty or "1.*" means a legacy file.
    /// </summary>
    public string loadedFileVersion;

    /// <summary>
    /// Set when there are changes the auto-save has not yet written.
    /// </summary>
    private bool autoSavePending;

    [Header("Prefabs")]
    public GameObject DotPrefab;
    public GameObject AcoPrefab;
    public GameObject LinePrefab;
    public GameObject PlotBasePrefab;
    public GameObject PointPrefab;
    public GameObject LineBasePrefab;
    public GameObject LinePointPrefab;
    public GameObject CirclePrefab;
    public GameObject SquarePrefab;
    public GameObject AssetPrefab;
    public GameObject TextBoxPrefab;
    public GameObject DefectPrefab;
    public GameObject BracketPrefab;
    public GameObject TextPrefab_Dim;

    [Header("Sprites")]
    public Sprite BushSprite;
    public Sprite TreeSprite;

    [Header("Parents")]
    public Transform DotParent;
    public Transform LineParent;
    public Transform PlotParent;
    public Transform LineShapeParent;
    public Transform CircleParent;
    public Transform SquareParent;
    public Transform FoliageParent;
    public Transform RoadParent;
    public Transform TextBoxParent;
    public Transform DefectParent;
    public Transform DimensionParent;

    public void ClearAutoSaveFlag()
    {
        autoSavePending = false;
    }

    public void SaveDrawing(bool saveAs)
    {
        throw new System.NotImplementedException("#9");
    }

    public void LoadDrawing(string path, bool addToRecent)
    {
        throw new System.NotImplementedException("#9");
    }
}
