using UnityEngine;

/// <summary>
/// The list of recently opened drawings; each entry is an RDFieldBttn below this object.
/// </summary>
public class RecentDrawingScript : MonoBehaviour
{
    public void UpdateList(string filePath)
    {
        throw new System.NotImplementedException("#9");
    }
}
